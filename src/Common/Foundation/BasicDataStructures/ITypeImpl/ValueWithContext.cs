/*
 * Builds display strings for a value together with the chain of items reached by repeatedly taking
 * the first item the context functor returns. DepthFirstEnumerable walks that chain from the owner
 * until it meets default(T). In the "Edit" and "BusinessLogic" static environments, Apply joins
 * the whole chain root-first. Otherwise it puts prependLevel nearest chain items before the owner
 * and the rest in a wrapped suffix.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;

  using torneTec.Common.Foundation.BasicDataStructureInterfaces;

  [ComVisible(false)]
  public static class ValueWithContext
  {
    /// <summary>
    /// Matched with string.Equals, so the comparison is ordinal and case-sensitive.
    /// </summary>
    static readonly string[] staticEnvironments = new[] { "Edit", "BusinessLogic" };


    internal static IValueWithContext<T> Create<T>(Functor<T, string> valueGetter,
      Functor<T, IEnumerable<T>> context, string separator, int prependLevel, string appendPrefix, string appendSuffix)
    {
      return new Implementation<T>(valueGetter, context, separator, prependLevel, appendPrefix, appendSuffix);
    }

    public static IValueWithContext<T> Create<T>(Functor<T, string> displayStringGetter, Functor<T, IEnumerable<T>> context, int prependLevel = 0)
    {
      // Uses the separator configured in ITypeServicePoint and wraps suffix items in " [" and "]".
      return new Implementation<T>(displayStringGetter, context, ITypeServicePoint.HierarchyToStringSeparator, prependLevel, " [", "]");
    }

    private sealed class Implementation<T> : IValueWithContext<T>
    {
      internal Implementation(Functor<T, string> valueGetter, Functor<T, IEnumerable<T>> context, string separator,
        int prependLevel, string appendPrefix, string appendSuffix)
      {
        this.valueGetter = valueGetter;
        this.context = context;
        this.separator = separator;
        this.prependLevel = prependLevel;
        this.appendPrefix = appendPrefix;
        this.appendSuffix = appendSuffix;
      }

      public string Apply(T valueOwner, string staticEnv, string dynEnv)
      {
        // Without a context or an owner, no chain is built and only the owner's own text is
        // returned. For a value-type T the null test never matches.
        if (context == null || valueOwner == null)
        {
          return valueGetter(valueOwner);
        }
        // The chain runs from the owner outward, so reversing it puts the farthest item first.
        // Example: owner C with chain C, B, A gives "A{sep}B{sep}C".
        if (staticEnvironments.Any(env => string.Equals(env, staticEnv)))
        {
          return string.Join(separator, DepthFirstEnumerable(context, valueOwner).Reverse().Select(valueGetter.Invoke));
        }

        var sbPre = new StringBuilder();
        var sbPost = new StringBuilder();
        // Skip(1) drops the owner itself. If nothing remains, the owner's plain text is returned.
        using (var currentAsEnumerator = DepthFirstEnumerable(context, valueOwner).Skip(1).GetEnumerator())
        {
          if (!currentAsEnumerator.MoveNext())
          {
            return valueGetter(valueOwner);
          }

          // The first prependLevel chain items go into sbPre and the rest into sbPost, each
          // inserted at the front with a separator, so farther items end up leftmost. Example:
          // separator "/" and chain C, B, A gives "B/C [A]" with prependLevel 1 and "C [A/B]" with
          // prependLevel 0.
          int pr = prependLevel;
          if (!Equals(currentAsEnumerator.Current, default(T)))
          {
            (pr-- > 0 ? sbPre : sbPost).Insert(0, valueGetter(currentAsEnumerator.Current));
          }

          while (currentAsEnumerator.MoveNext())
          {
            var sb = pr-- > 0 ? sbPre : sbPost;
            if (sb.Length != 0)
            {
              sb.Insert(0, separator);
            }
            if (!Equals(currentAsEnumerator.Current, default(T)))
            {
              sb.Insert(0, valueGetter(currentAsEnumerator.Current));
            }
          }
          if (sbPre.Length != 0)
          {
            sbPre.Append(separator);
          }
          sbPre.Append(valueGetter(valueOwner));
          // A suffix appears only when some chain items fell past prependLevel.
          var suffix = sbPost.Length != 0
            ? string.Format("{0}{1}{2}", appendPrefix, sbPost, appendSuffix)
            : string.Empty;

          return string.Format("{0}{1}", sbPre, suffix);
        }
      }

      /// <summary>
      /// An empty static environment matches neither listed name, so the prefix-and-suffix form is
      /// used.
      /// </summary>
      public string Apply(T valueOwner)
      {
        return Apply(valueOwner, string.Empty, null);
      }

      public Functor<T, string> ValueGetter
      {
        get
        {
          return valueGetter;
        }
      }

      public Functor<T, IEnumerable<T>> Context
      {
        get
        {
          return context;
        }
      }

      public string Separator
      {
        get
        {
          return separator;
        }
      }

      public int PrependLevel
      {
        get
        {
          return prependLevel;
        }
      }

      public string AppendPrefix
      {
        get
        {
          return appendPrefix;
        }
      }

      public string AppendSuffix
      {
        get
        {
          return appendSuffix;
        }
      }

      /// <summary>
      /// Yields root, then the first item of path(current) until that is default(T); an empty
      /// sequence ends the walk through FirstOrDefault. The context must not form a cycle, or the
      /// walk never ends.
      /// </summary>
      static IEnumerable<T> DepthFirstEnumerable(Functor<T, IEnumerable<T>> path, T root)
      {
        T current = root;
        yield return current;
        while (!Equals(current = path(current).FirstOrDefault(), default(T)))
        {
          yield return current;
        }
      }

      readonly Functor<T, string> valueGetter;
      readonly Functor<T, IEnumerable<T>> context;
      readonly string separator;
      readonly int prependLevel;
      readonly string appendPrefix;
      readonly string appendSuffix;
    }
  }
}
