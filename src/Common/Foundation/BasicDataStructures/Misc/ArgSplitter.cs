/*
 * Pulls typed values by position from an untyped argument list. The Separate forms accept an
 * element only if it is already of the target type, so null always fails, while the AllowNull
 * forms also accept null for reference types. Each reports true only when the list holds enough
 * elements and every element converts; extra elements are ignored, failed outputs are set to
 * default, and the tuple overloads return the flag first and then the values.
 */
using System.Collections;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using FundamentalTypes;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class ArgSplitter
  {
    public static bool Separate<T>(IList args, out T arg)
    {
      bool res = true;

      // With no elements the call fails and the output is defaulted; elements beyond the first are
      // not checked.
      if (args.Count >= 1)
      {
        res = GetAs<T>(args[0], out arg) && res; ;
      }
      else
      {
        arg = default(T);
        res = false;
      }
      return res;
    }
    /// <summary>
    /// Unlike the two- to four-value AllowNull overloads, this one restricts T to classes; those
    /// rely on the runtime value-type check in GetAsAllowNull instead.
    /// </summary>
    public static bool SeparateAllowNull<T>(IList args, out T arg) where T : class
    {
      bool res = true;

      if (args.Count >= 1)
      {
        res = GetAsAllowNull<T>(args[0], out arg) && res; ;
      }
      else
      {
        arg = default(T);
        res = false;
      }
      return res;
    }
    public static bool Separate<T1, T2>(IList args, out T1 arg1, out T2 arg2)
    {
      bool res = true;

      if (args.Count >= 2)
      {
        // The conversion sits left of && so it always runs and assigns its out value even after an
        // earlier failure; with res first, short-circuiting would skip the call and leave the out
        // parameter unassigned, which does not compile.
        res = GetAs<T1>(args[0], out arg1) && res;
        res = GetAs<T2>(args[1], out arg2) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        res = false;
      }
      return res;
    }
    public static bool SeparateAllowNull<T1, T2>(IList args, out T1 arg1, out T2 arg2)
    {
      bool res = true;

      if (args.Count >= 2)
      {
        res = GetAsAllowNull<T1>(args[0], out arg1) && res;
        res = GetAsAllowNull<T2>(args[1], out arg2) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        res = false;
      }
      return res;
    }
    public static bool Separate<T1, T2, T3>(IList args, out T1 arg1, out T2 arg2, out T3 arg3)
    {
      bool res = true;

      if (args.Count >= 3)
      {
        res = GetAs<T1>(args[0], out arg1) && res;
        res = GetAs<T2>(args[1], out arg2) && res;
        res = GetAs<T3>(args[2], out arg3) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        arg3 = default(T3);
        res = false;
      }
      return res;
    }
    public static bool SeparateAllowNull<T1, T2, T3>(IList args, out T1 arg1, out T2 arg2, out T3 arg3)
    {
      bool res = true;

      if (args.Count >= 3)
      {
        res = GetAsAllowNull<T1>(args[0], out arg1) && res;
        res = GetAsAllowNull<T2>(args[1], out arg2) && res;
        res = GetAsAllowNull<T3>(args[2], out arg3) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        arg3 = default(T3);
        res = false;
      }
      return res;
    }
    public static bool Separate<T1, T2, T3, T4>(IList args, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4)
    {
      bool res = true;

      if (args.Count >= 4)
      {
        res = GetAs<T1>(args[0], out arg1) && res;
        res = GetAs<T2>(args[1], out arg2) && res;
        res = GetAs<T3>(args[2], out arg3) && res;
        res = GetAs<T4>(args[3], out arg4) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        arg3 = default(T3);
        arg4 = default(T4);
        res = false;
      }
      return res;
    }
    public static bool SeparateAllowNull<T1, T2, T3, T4>(IList args, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4)
    {
      bool res = true;

      if (args.Count >= 4)
      {
        res = GetAsAllowNull<T1>(args[0], out arg1) && res;
        res = GetAsAllowNull<T2>(args[1], out arg2) && res;
        res = GetAsAllowNull<T3>(args[2], out arg3) && res;
        res = GetAsAllowNull<T4>(args[3], out arg4) && res;
      }
      else
      {
        arg1 = default(T1);
        arg2 = default(T2);
        arg3 = default(T3);
        arg4 = default(T4);
        res = false;
      }
      return res;
    }

    /// <summary>
    /// Same checks as the out-parameter form, with the success flag and the value returned
    /// together.
    /// </summary>
    public static Pair<bool, T> Separate<T>(IList args)
    {
      T a1;

      var b = Separate(args, out a1);

      return FTuple.Get(b, a1);
    }
    public static Triple<bool, T1, T2> Separate<T1, T2>(IList args)
    {
      T1 a1;
      T2 a2;

      var b = Separate(args, out a1, out a2);

      return FTuple.Get(b, a1, a2);
    }
    public static Quadruple<bool, T1, T2, T3> Separate<T1, T2, T3>(IList args)
    {
      T1 a1;
      T2 a2;
      T3 a3;

      var b = Separate(args, out a1, out a2, out a3);

      return FTuple.Get(b, a1, a2, a3);
    }
    
    public static bool GetAt<T>(IList args, int index, out T arg)
    {
      // index + 1 must not exceed Count, so index 2 needs at least three elements.
      if (args.Count >= index + 1)
      {
        return GetAs(args[index], out arg);
      }
      else
      {
        arg = default(T);
        return false;
      }
    }
    public static bool GetAtAllowNull<T>(IList args, int index, out T arg) where T : class
    {
      if (args.Count >= index + 1)
      {
        return GetAsAllowNull(args[index], out arg);
      }
      else
      {
        arg = default(T);
        return false;
      }
    }

    private static bool GetAs<T>(object obj, out T value)
    {
      // The is test does no numeric conversion: a boxed long fails for T int, and a null element
      // fails for every T.
      if (obj is T)
      {
        value = (T)obj;
        return true;
      }
      else
      {
        value = default(T);
        return false;
      }
    }
    private static bool GetAsAllowNull<T>(object obj, out T value)
    {
      // Null is accepted only when T is not a value type, so T int? still rejects null, because
      // Nullable types are value types and null is not an int?.
      if (obj is T || (!typeof(T).IsValueType && obj == null))
      {
        value = (T)obj;
        return true;
      }
      else
      {
        value = default(T);
        return false;
      }
    }
  }
}
