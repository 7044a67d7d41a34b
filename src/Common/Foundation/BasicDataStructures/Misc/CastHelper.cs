/*
 * Decides whether a value may be treated as exactly a given type: first by type identity, then by
 * a functor looked up by target and source type, and for down-casts also by enum range. Initialize
 * must run before either Try method, since the two tables are null until then. Functors receive
 * the value by ref, so they can replace it.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using Containers;
  using torneTec.Common.Foundation.BasicDataStructureInterfaces;

  using System;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class CastHelper
  {
    static ExtendedDictionary<Type, ExtendedDictionary<Type, FunctorR<object, Type, bool>>> s_ExactUpCastFunctorDictionary;
    static ExtendedDictionary<Type, ExtendedDictionary<Type, FunctorR<object, Type, bool>>> s_ExactDownCastFunctorDictionary;

    private static ExtendedDictionary<Type, ExtendedDictionary<Type, FunctorR<object, Type, bool>>> CreateCastFunctorDictionary2()
    {
      ExtendedDictionary<Type, ExtendedDictionary<Type, FunctorR<object, Type, bool>>> res =
        new ExtendedDictionary<Type, ExtendedDictionary<Type, FunctorR<object, Type, bool>>>();
      // The default function supplies an empty inner table per target type, which the Try methods
      // then index by source type.
      res.SetDefaultFunction(
        delegate(Type type)
        {
          return new ExtendedDictionary<Type, FunctorR<object, Type, bool>>();
        }
      );
      res.CacheCaculatedValue = true;
      return res;
    }
    
    public static void Initialize()
    {
      s_ExactUpCastFunctorDictionary = CreateCastFunctorDictionary2();
      s_ExactDownCastFunctorDictionary = CreateCastFunctorDictionary2();
    }

    static bool TryExactUpCastToArray(ref object v, Type toType)
    {
      return false;
    }

    public static bool TryExactUpCast(ref object v, Type toType)
    {
      // A null value counts only for class targets; Type.IsClass is false for interfaces and
      // Nullable types, so null fails for those.
      if(v == null)
        return toType.IsClass;

      Type fromType = v.GetType();
      if(fromType == toType)
        return true;

      FunctorR<object, Type, bool> functor = s_ExactUpCastFunctorDictionary[toType][fromType];
      if(functor != null)
        return functor.Invoke(ref v, toType);
     
      if (toType.IsArray && TryExactUpCastToArray(ref v, toType))
        return true;
      
      return false;
    }

    static bool TryExactDownCastToArray(ref object v, Type toType)
    {
      if (!toType.IsArray)
        return false;

      if (v == null)
        return false;

      return false;
    }

    public static bool TryExactDownCast(ref object v, Type toType)
    {
      if (v == null)
        return toType.IsClass;

      Type fromType = v.GetType();
      if (fromType == toType)
        return true;

      FunctorR<object, Type, bool> functor = s_ExactDownCastFunctorDictionary[toType][fromType];
      if (functor != null)
        return functor.Invoke(ref v, toType);

      if (toType.IsArray && TryExactDownCastToArray(ref v, toType))
        return true;

      // A value of the enum's underlying type is accepted only if it names a defined member; for
      // an enum with members 0 and 1, a boxed int 2 fails. The value itself stays the integer.
      if (toType.BaseType == typeof(Enum))
      {
        Type baseType = Enum.GetUnderlyingType(toType);
        if (fromType == baseType)
          return Enum.IsDefined(toType, v);
      }

      return false;
    }
  }
}
