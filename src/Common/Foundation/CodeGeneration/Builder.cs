/*
 * Generates property-bag classes at run time with Reflection.Emit. Each builder defines one public
 * type in a single shared dynamic module, and every emitted property accessor forwards to a
 * per-instance dictionary of IPropertyValue entries whose Getter and Setter delegates do the
 * actual work. The constructor must run first: it emits the instance constructor, the
 * IPropertyObject map accessor and, when asked, INotifyPropertyChanged support and
 * exception-handler hooks, and later property code calls the method builders those steps create.
 * Properties are then added one at a time or taken from interfaces, and their attributes can be
 * copied, filtered or extended through caller-supplied delegates. CreateType bakes the type once
 * and records it in a static, lock-guarded cache keyed by full name, which also blocks reuse of a
 * type name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen;

namespace torneTec.Common.Foundation.CodeGeneration
{
  internal sealed class Builder : IPropertyBuilder
  {
    // dynamic type cache
    private static IDictionary<string, Type> typeCache = new PropertyTypeCache();
    private static AssemblyBuilder asmBuilder;
    private static readonly AssemblyName DynamicProperty = new AssemblyName("_torneTec.PropertyBuilder._DynamicProperty_");
    /// <summary>
    /// Created once during static initialization, after DynamicProperty above has been set, which
    /// InitModuleBuilder reads; all builders define their types in this one module.
    /// </summary>
    private static readonly ModuleBuilder modBuilder = InitModuleBuilder(); 

    // constructor params
    private readonly bool throwEx = true;
    private readonly bool supportNotifyChanged;
    /// <summary>
    /// When set, setters neither compare old and new values nor raise the change event; callers
    /// raise it themselves through IPropertyEventRaiser.
    /// </summary>
    private readonly bool customNotifyInvoke;
    /// <summary>
    /// Safe mode cleans the type name, makes type and property names unique with numeric suffixes,
    /// and installs default Getter delegates so a fresh object can be read before any value is
    /// supplied.
    /// </summary>
    private readonly bool safeMode;

    // internal helper
    private TypeBuilder typeBuilder;
    /// <summary>
    /// The private "map" field of the generated type; the generated constructor stores its first
    /// argument here and every accessor reads it.
    /// </summary>
    private FieldBuilder fieldBuilder;
    private FieldBuilder fbGetterExHandler;
    private FieldBuilder fbSetterExHandler;
    /// <summary>
    /// Set by ImplementNotifyChanged and ImplementPropertyExceptionHandler; EmitProperty emits
    /// calls to these builders, so the constructor creates them before any property is added.
    /// </summary>
    private MethodBuilder mbOnPropertyChanged;
    private MethodBuilder mbOnGetterException;
    private MethodBuilder mbOnSetterException;
    /// <summary>
    /// Names already used on the generated type; in safe mode it also holds the base class's
    /// property names so that new properties are renamed around them.
    /// </summary>
    private Dictionary<string, Type> propNames = new Dictionary<string,Type>();
    private readonly string propObjName;
    private readonly bool implExHandler;
    /// <summary>
    /// Set after the first successful CreateType, so later calls return the cached Type instead of
    /// baking again.
    /// </summary>
    private bool created = false;

    // object model
    private IDictionary<string, IPropertyValue> map;
    private Functor<Type, IList<string>> attrInitializer;
    private Functor<string, IEnumerable<AttributeInfo>> attrExtender;
    private AttributeFilter attrFilter;
     
    #region * ctor's *
    /// <summary>
    /// Builds the type skeleton in a fixed order: name checks, type and map field, constructor,
    /// base-class names, IPropertyObject, then the optional notification and exception-handler
    /// members; throws ArgumentException when the final name is already cached.
    /// </summary>
    public Builder(string typeName, bool throwEx, bool supportNotifyChanged, bool safeMode, bool customNotifyInvoke, bool implExHandler, 
      Type baseClass, params Type[] baseClassCtorArgs)
    {
      this.supportNotifyChanged = supportNotifyChanged;
      this.safeMode = safeMode;
      this.customNotifyInvoke = customNotifyInvoke;
      this.throwEx = throwEx;
      this.implExHandler = implExHandler;

      // check for illegal type characters
      if (safeMode)
      {
        // Each illegal character is replaced by the character at the same position in the
        // replacement table, e.g. "My Type" becomes "My_Type".
        typeName = CheckAndReplaceIllegalCharacters(typeName);
      }

      // make transversal type name
      propObjName = typeName;

      // check against unique name
      if (safeMode)
      {
        // A name is free only if neither the cache nor the module holds it; when "Person" is taken
        // this yields "Person_2", then "Person_3" and so on.
        propObjName = GetUniqueName(typeName, n => !TypeCache.ContainsKey(n) && modBuilder.GetType(n) == null);
      }

      // if object name in type cache stop creation
      if (TypeCache.ContainsKey(propObjName))
      {
        // Only reachable outside safe mode, since GetUniqueName already skips cached names.
        throw new ArgumentException("Property type already defined", "typeName");
      }

      // define type, map and ctor
      map = new Dictionary<string, IPropertyValue>();
      // The base class may be null; DefineType then uses object as the parent, and EmitCtor calls
      // object's constructor.
      typeBuilder = modBuilder.DefineType(propObjName, TypeAttributes.Public, baseClass);
      fieldBuilder = typeBuilder.DefineField("map",
        typeof(IDictionary<string, IPropertyValue>),
        FieldAttributes.Private);

      // ctor and inheritance
      EmitCtor(baseClass, baseClassCtorArgs, DynamicProperty.Name); 
      AddPropertyNames(baseClass);

      // implement interface for serialization / information access
      ImplementDefaultInterface();

      // implement changed notification
      if (supportNotifyChanged)
      {
        ImplementNotifyChanged();
      }
      
      // implement property exception handling
      if (implExHandler)
      {
        ImplementPropertyExceptionHandler();
      }
    }

    #endregion

    #region * api methods *
    /// <summary>
    /// Each of these three adds a property not tied to an interface member, so safe-mode renaming
    /// applies; the returned name may differ from the one requested, or be null when a duplicate is
    /// skipped with throwEx off.
    /// </summary>
    public string AddGetterProperty(string name, Type type, params AttributeInfo[] attributes)
    {
      return EmitProperty(name, type, PropertyAccess.ReadOnly, null, attributes);
    }
    public string AddSetterProperty(string name, Type type, params AttributeInfo[] attributes)
    {
      return EmitProperty(name, type, PropertyAccess.WriteOnly, null, attributes);
    }
    public string AddGetterSetterProperty(string name, Type type, params AttributeInfo[] attributes)
    {
      return EmitProperty(name, type, PropertyAccess.ReadWrite, null, attributes);
    }

    /// <summary>
    /// Adds each interface to the type and emits one forwarding property per interface property,
    /// binding its accessors to the interface accessors. Access follows CanRead and CanWrite; a
    /// property name repeated across the given interfaces makes propNames.Add throw
    /// ArgumentException.
    /// </summary>
    public IEnumerable<KeyValuePair<string, Type>> ImplementInterfaces(params Type[] interfaces)
    {
      Dictionary<string, Type> ret = new Dictionary<string, Type>();
      foreach (Type itfs in interfaces)
      {
        typeBuilder.AddInterfaceImplementation(itfs);
        foreach (PropertyInfo pi in itfs.GetProperties())
        {
          PropertyAccess pa = PropertyAccess.ReadOnly;
          if (pi.CanRead && pi.CanWrite)
            pa = PropertyAccess.ReadWrite;
          else if (pi.CanWrite)
            pa = PropertyAccess.WriteOnly;
					
          // Interface attributes are translated first, so the filter, resolver and extender can
          // shape what the generated property carries.
          AttributeInfo[] attrs = ExtractAttributeInfos(pi);
          EmitProperty(pi.Name, pi.PropertyType, pa, pi, attrs);
          ret.Add(pi.Name, pi.PropertyType);
        }
      }
      return ret;
    }

    /// <summary>
    /// Applies attributes to the generated type itself, with the same constructor matching used for
    /// property attributes.
    /// </summary>
    public void AddAttributes(params AttributeInfo[] attributes)
    {
      EmitAttributes(attributes, typeBuilder.SetCustomAttribute);
    }

    /// <summary>
    /// Live template map; entries appear as properties are emitted, so callers can replace Getter
    /// and Setter delegates before creating instances.
    /// </summary>
    public IDictionary<string, IPropertyValue> Properties
    {
      get { return map; }
    }

    /// <summary>
    /// Consulted only for interface attributes that have no property named after the attribute;
    /// returns the property names whose values become constructor arguments, in order.
    /// </summary>
    public Functor<Type, IList<string>> InterfaceAttributeResolver
    {
      get { return attrInitializer; }
      set { attrInitializer = value; }
    }

    /// <summary>
    /// Called per interface attribute with the property name and attribute type; returning false
    /// drops the attribute, and a non-null replacement passed back takes its place.
    /// </summary>
    public AttributeFilter AttributeFilter
    {
      get { return attrFilter; }
      set { attrFilter = value; }
    }
    /// <summary>
    /// Given a property name, supplies extra attributes appended after the translated interface
    /// attributes.
    /// </summary>
    public Functor<string, IEnumerable<AttributeInfo>> AttributeExtender
    {
      get { return attrExtender; }
      set { attrExtender = value; }
    }
    #endregion

    #region * factory methods *
    /// <summary>
    /// Bakes the type at most once on success; after a failure with throwEx off it returns null,
    /// and a later call tries again.
    /// </summary>
    public Type CreateType()
    {
      if (created)
      {
        // The builder's full name equals the baked type's FullName, which is the cache key used
        // below.
        return TypeCache[typeBuilder.FullName];
      }
      Type t = null;
      try
      {
        t = typeBuilder.CreateType();
        TypeCache.Add(t.FullName, t);
        created = true;
      }
      catch (Exception)
      {
        if (throwEx) throw;
      }
      return t;
    }

    /// <summary>
    /// With no arguments the builder's own map is passed, which matches the generated constructor
    /// only when no base constructor arguments were declared, or when the base is another generated
    /// type taking just the map; an explicit list must start with the map, followed by the base
    /// arguments.
    /// </summary>
    public IPropertyObject CreateInstance(params object[] args)
    {
      if (args.Length == 0)
      {
        args = new object[] { map };
      }
      Type t = CreateType();
      try
      {
        // A null type means CreateType failed with throwEx off, so null is returned.
        if (t != null)
          return (IPropertyObject)Activator.CreateInstance(t, args);
      }
      catch (Exception)
      {
        if (throwEx) throw;
      }
      return null;
    }

    public string TypeName
    {
      get { return propObjName; }
    }
    #endregion

    #region * ctor generation *
    /// <summary>
    /// Run-only access: the assembly lives in memory for the process.
    /// </summary>
    private static ModuleBuilder InitModuleBuilder()
    {
      asmBuilder = AssemblyBuilder.DefineDynamicAssembly(DynamicProperty, AssemblyBuilderAccess.Run);
      ModuleBuilder mb = asmBuilder.DefineDynamicModule(DynamicProperty.Name);
      return mb;
    }

    #region * ~ctor~ *
    /// <summary>
    /// Emits a public constructor whose first parameter is the map, followed by the base
    /// constructor's parameter types. For base types [int, string], offs is 1 and the signature is
    /// (map, int, string): argument 0 is this, the map is argument 1, and the loop pushes arguments
    /// 2 and 3 before calling the base. When the base is a generated type whose constructor takes
    /// only the map, offs is 0 and the single map argument goes both to the base and into the
    /// field.
    /// </summary>
    private void EmitCtor(Type baseClass, Type[] baseClassCtorArgs, string baseModuleQualifiedName)
    {
      // get ctor's
      int offs = 1;
      ConstructorInfo baseClassCtor = null;
      if (baseClass != null)
      {
        baseClassCtor = baseClass.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
          null, baseClassCtorArgs, null);
        if (
          (baseClass.Module.FullyQualifiedName == baseModuleQualifiedName) && 
          baseClassCtorArgs.Length == 1 && 
          baseClassCtorArgs[0] == typeof(IDictionary<string, IPropertyValue>))
          offs = 0;
      }

      // build parameters for new ctor
      Type[] newCtorTypes = new Type[baseClassCtorArgs.Length + offs];
      // Slot 0 is the map in both cases; with offs 0 the copy below writes the same type into it.
      newCtorTypes[0] = typeof(IDictionary<string, IPropertyValue>);
      Array.Copy(baseClassCtorArgs, 0, newCtorTypes, offs, baseClassCtorArgs.Length);

      // define ctor
      ILGenerator ilGenerator = typeBuilder.DefineConstructor(MethodAttributes.Public,
        CallingConventions.Standard,
        newCtorTypes).GetILGenerator();

      // invoke base ctor if exists
      if (baseClassCtor != null)
      {
        ilGenerator.Emit(OpCodes.Ldarg_0);
        // Pushes the base arguments in order; indexes below 4 use the short Ldarg forms and higher
        // ones use Ldarg_S.
        for (int index = 1 + offs; index <= baseClassCtorArgs.Length + offs; index++)
        {
          if (index < 4)
          {
            switch (index)
            {
              case 1:
                ilGenerator.Emit(OpCodes.Ldarg_1);
                break;
              case 2:
                ilGenerator.Emit(OpCodes.Ldarg_2);
                break;
              case 3:
                ilGenerator.Emit(OpCodes.Ldarg_3);
                break;
            }
          }
          else
          {
            ilGenerator.Emit(OpCodes.Ldarg_S, index);
          }
        }
        ilGenerator.Emit(OpCodes.Call, baseClassCtor);
      }
      else
      {
        // With no base class or no matching base constructor, object's parameterless constructor
        // is called instead.
        ilGenerator.Emit(OpCodes.Ldarg_0);
        ilGenerator.Emit(OpCodes.Call, ciObj);
      }

      // set map and return
      ilGenerator.Emit(OpCodes.Ldarg_0);
      ilGenerator.Emit(OpCodes.Ldarg_1);
      ilGenerator.Emit(OpCodes.Stfld, fieldBuilder);
      ilGenerator.Emit(OpCodes.Ret);
    }
    #endregion // ~ctor~
    #endregion

    #region * property generation *
    /// <summary>
    /// Emits one property whose accessors go through this.map[name]: the getter calls Getter(this)
    /// and converts the result to the property type, and the setter calls Setter(this, value), with
    /// an optional equality check, change notification and try/catch around each body. Only
    /// non-interface properties can be renamed in safe mode; the final name is returned, or null
    /// when a duplicate is skipped.
    /// </summary>
    private string EmitProperty(string name, Type type, PropertyAccess propAccess, PropertyInfo pi, params AttributeInfo[] attributes)
    {
      string propName = name;

      // discard based on safe mode and exception throw
      if (pi == null)
      {
        if (safeMode)
        {
          propName = GetUniqueName(name, n => !propNames.ContainsKey(n));
        }

        // Outside safe mode a duplicate either returns null (throwEx off) or falls through so that
        // the Add below throws ArgumentException.
        if (propNames.ContainsKey(propName) && !throwEx)
        {
          return null;
        }
      }
      propNames.Add(propName, type);

      // define property
      PropertyBuilder pb = typeBuilder.DefineProperty(propName, PropertyAttributes.None, type, Type.EmptyTypes);
      // FamANDAssem together with Family forms the Public access value, so interface accessors are
      // public virtual; other properties get plain public, non-virtual accessors.
      MethodAttributes mAttr = (pi != null) ? itfsPropImp : propImp;
      bool readable = ((propAccess == PropertyAccess.ReadWrite) ||
        (propAccess == PropertyAccess.ReadOnly));

      // define getter code
      MethodBuilder mbGetter = null;
      // Every property starts with an entry whose delegates are null; safe mode and the setter
      // branch below fill in defaults, and callers may replace them later.
      map[propName] = new PropertyValue(null, null);
      if (readable)
      {
        // define getter
        mbGetter = typeBuilder.DefineMethod("get_" + propName, mAttr, type, Type.EmptyTypes);
        
        ILGenerator il = mbGetter.GetILGenerator();
        // The result goes through a local so it can be returned after the try/catch; if the catch
        // path runs, the local still holds the type's default.
        LocalBuilder res = il.DeclareLocal(type);
        if (implExHandler)
        {
          il.BeginExceptionBlock();
        }

        // emit code for getter funct
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, fieldBuilder);
        il.Emit(OpCodes.Ldstr, propName);
        il.EmitCall(OpCodes.Callvirt, miMapItem, null);
        MethodInfo miPropValueGetter = piPropValGetter.GetGetMethod();
        il.Emit(OpCodes.Callvirt, miPropValueGetter);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Callvirt, miPVGetterInvoke);

        // check if it is a value type like int etc. and convert it
        if (type.IsValueType)
        {
          // Unbox.Any cannot take null, so in safe mode the default Getter returns a boxed default
          // instance, e.g. 0 for int.
          il.Emit(OpCodes.Unbox_Any, type);
          // it has to be ensured, especially for skeleton purposes
          // that default keeps a valid value (i.e.: default constructed value)
          if (safeMode)
          {
            map[propName].Getter = delegate(object arg) { try { return Activator.CreateInstance(type); } catch (Exception) {} return null; };
          }
        }
        else
        {
          // Castclass lets null through, so for reference types the safe-mode Getter can simply
          // return null.
          il.Emit(OpCodes.Castclass, type);
          // it has to be ensured, especially for skeleton purposes
          // that no NullReferenceException is thrown when trying to invoke
          if (safeMode)
          {
            map[propName].Getter = delegate(object arg) { return null; };
          }
        }
        il.Emit(OpCodes.Stloc, res);
        if (implExHandler)
        {
          // The exception goes to OnGetterException(this, name, ex); this is loaded twice, once as
          // the call target and once as the object argument.
          il.BeginCatchBlock(typeof(Exception));
          LocalBuilder exLb = il.DeclareLocal(typeof(Exception));
          il.Emit(OpCodes.Stloc, exLb);

          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldstr, propName);
          il.Emit(OpCodes.Ldloc, exLb);
          il.Emit(OpCodes.Call, mbOnGetterException);
          il.EndExceptionBlock();
        }
        il.Emit(OpCodes.Ldloc, res);
        il.Emit(OpCodes.Ret);
        pb.SetGetMethod(mbGetter);
        if (pi != null)
        {
          // Binds the getter to the interface's get accessor.
          typeBuilder.DefineMethodOverride(mbGetter, pi.GetGetMethod());
        }
      }

      // define setter code
      if (
        (propAccess == PropertyAccess.ReadWrite) ||
        (propAccess == PropertyAccess.WriteOnly))
      {
        // define setter
        MethodBuilder mbSetter = typeBuilder.DefineMethod("set_" + propName, mAttr, null, new Type[] { type });
        ILGenerator il = mbSetter.GetILGenerator();
        // Marked at the end of the try body, so an unchanged value skips both the store and the
        // notification.
        Label retL = il.DefineLabel();

        if (implExHandler)
        {
          il.BeginExceptionBlock();
        }

        // emit test if old val != new value if such emmitting is wanted
        // by users (no notfication on same value setting).
        if ((supportNotifyChanged && !customNotifyInvoke) &&
          readable)
        {
          // The first local declared in this generator, so it is local 0 for the Stloc_0 and
          // Ldloc_0 below.
          il.DeclareLocal(typeof(bool));
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Callvirt, mbGetter);
          if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
          {
            il.Emit(OpCodes.Box, type);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Box, type);
            il.Emit(OpCodes.Call, typeof(object).GetMethod("Equals", new Type[] { typeof(object), typeof(object) }));
          }
          else
          {
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ceq);
          }
          il.Emit(OpCodes.Stloc_0);
          il.Emit(OpCodes.Ldloc_0);
          il.Emit(OpCodes.Brtrue_S, retL);
        }

        // emit code for setting & invoking
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, fieldBuilder);
        il.Emit(OpCodes.Ldstr, propName);
        il.EmitCall(OpCodes.Callvirt, miMapItem, null);
        MethodInfo miPropValueSetter = piPropValSetter.GetGetMethod();
        il.Emit(OpCodes.Callvirt, miPropValueSetter);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        if (type.IsValueType)
        {
          il.Emit(OpCodes.Box, type);
        }
        // Default no-op Setter, so a setter called before any real delegate is assigned does
        // nothing rather than invoking a null delegate.
        map[propName].Setter = delegate(object a, object b) { };
        il.Emit(OpCodes.Callvirt, miPVSetterInvoke);

        // Emit change notification code
        if (supportNotifyChanged && !customNotifyInvoke)
        {
          // Raised after Setter returns; with an exception handler, a throwing Setter skips the
          // notification.
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldstr, propName);
          il.Emit(OpCodes.Call, mbOnPropertyChanged);
        }

        // mark label
        il.MarkLabel(retL);

        if (implExHandler)
        {
          // The catch calls OnSetterException(this, name, value, ex), with the value boxed for
          // value types.
          il.BeginCatchBlock(typeof(Exception));
          LocalBuilder exLb = il.DeclareLocal(typeof(Exception));
          il.Emit(OpCodes.Stloc, exLb);

          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldstr, propName);
          il.Emit(OpCodes.Ldarg_1);
          if (type.IsValueType)
          {
            il.Emit(OpCodes.Box, type);
          }
          il.Emit(OpCodes.Ldloc, exLb);
          il.Emit(OpCodes.Callvirt, mbOnSetterException);
          il.EndExceptionBlock();
        }

        il.Emit(OpCodes.Ret);
        pb.SetSetMethod(mbSetter);
        if (pi != null)
        {
          typeBuilder.DefineMethodOverride(mbSetter, pi.GetSetMethod());
        }
      }

      // Attributes are placed on the property, not on its accessors.
      EmitAttributes(attributes, pb.SetCustomAttribute);

      return propName;
    }
    #endregion // property generation

    #region * attribute generation *
    /// <summary>
    /// Chooses each attribute's constructor from the runtime types of its CtorArgs; attrSetter
    /// decides whether the result lands on the type or on a property.
    /// </summary>
    private static void EmitAttributes(AttributeInfo[] attributes, VoidFunctor<CustomAttributeBuilder> attrSetter)
    {
      foreach (AttributeInfo attr in attributes)
      {
        // extract ctor types
        Type[] ctorTypes = new Type[attr.CtorArgs.Length];
        for (int i = 0; i < attr.CtorArgs.Length; i++)
        {
          ctorTypes[i] = attr.CtorArgs[i].GetType();
        }

        // emit attribute code
        CustomAttributeBuilder cab = new CustomAttributeBuilder(
          attr.AttributeType.GetConstructor(ctorTypes), attr.CtorArgs);
        attrSetter(cab);
      }
    }

    /// <summary>
    /// Converts an interface property's attributes into AttributeInfo records through a chain where
    /// the first matching rule wins: the filter (drop or replace), then a property named after the
    /// attribute, then the resolver; an attribute matched by none of these is left out.
    /// </summary>
    private AttributeInfo[] ExtractAttributeInfos(PropertyInfo pi)
    {
      object[] attrs = pi.GetCustomAttributes(true);

      // extract information
      List<AttributeInfo> tmpList = new List<AttributeInfo>();
      for (int index = 0; index < attrs.Length; index++)
      {
        object attrObj = attrs[index];
        Type attrType = attrObj.GetType();

        // check if new AttributeInfo has to be used instead of the current one
        AttributeInfo cusAttrInfo = null;
        // A filter that returns false drops the attribute, even if it also set a replacement.
        if (attrFilter != null && !attrFilter(pi.Name, attrType, ref cusAttrInfo))
        {
          continue;
        }

        // if attr info given, this has now some priority
        if (cusAttrInfo != null)
        {
          // A replacement must have exactly the original attribute type; otherwise
          // ArgumentException.
          if (cusAttrInfo.AttributeType != attrType)
          {
            throw new ArgumentException("Attribute type differs from original type", "attrInfo");
          }
          tmpList.Add(cusAttrInfo);
          continue;
        }

        // check if type contain simple properties that can be converted into attributes
        string propName = attrType.Name.Replace("Attribute", string.Empty);
        PropertyInfo prop = attrType.GetProperty(propName);
        if (prop != null)
        {
          MethodInfo getter = prop.GetGetMethod();
          if (getter != null)
          {
            object o = getter.Invoke(attrObj, null);
            AttributeInfo ci = new AttributeInfo(attrType, new object[] { o });
            tmpList.Add(ci);
          }
          // A same-named property without a public getter still ends processing of this attribute,
          // so the attribute is dropped.
          continue;
        }

        // custom mapping
        if (InterfaceAttributeResolver != null)
        {
          // This local map is the list of property names, not the builder's map; the list order
          // gives the constructor argument order, and names with no readable property leave null
          // in their slot.
          IList<string> map = InterfaceAttributeResolver(attrType);
          object[] customObj = new object[map.Count];
          for (int jndex = 0; jndex < map.Count; jndex++)
          {
            string propMap = map[jndex];
            PropertyInfo pMap = attrType.GetProperty(propMap);
            if (pMap != null)
            {
              MethodInfo getter = pMap.GetGetMethod();
              if (getter != null)
              {
                customObj[jndex] = getter.Invoke(attrObj, null);
              }
            }
          }
          tmpList.Add(new AttributeInfo(attrType, customObj));
        }
      }

      // extend by simulated attributes, if given
      if (attrExtender != null)
      {
        // Extender results are appended after all translated attributes and do not pass through
        // the filter.
        tmpList.AddRange(attrExtender(pi.Name));
      }

      return tmpList.ToArray();
    }
    #endregion // attribute generation

    #region * Exception Handling impl *
    /// <summary>
    /// Implements IPropertyExceptionHandler with two private delegate fields exposed through
    /// explicit interface properties, plus protected virtual OnGetterException and
    /// OnSetterException. Each forwards to its delegate when one is set and otherwise just returns,
    /// so the caught exception is swallowed and a getter returns its local default.
    /// </summary>
    private void ImplementPropertyExceptionHandler()
    {
      // define interface
      typeBuilder.AddInterfaceImplementation(typeof(IPropertyExceptionHandler));

      // define fields
      this.fbGetterExHandler = typeBuilder.DefineField("getterExHandler",
        typeof(VoidFunctor<object, string, Exception>),
        FieldAttributes.Private);
      this.fbSetterExHandler = typeBuilder.DefineField("setterExHandler",
        typeof(VoidFunctor<object, string, object, Exception>),
        FieldAttributes.Private);

      // define methods
      EmitPrivateInterfacePropertyImpl(typeof(IPropertyExceptionHandler), piPropGetterExHandler, this.fbGetterExHandler);
      EmitPrivateInterfacePropertyImpl(typeof(IPropertyExceptionHandler), piPropSetterExHandler, this.fbSetterExHandler);

      this.mbOnGetterException = typeBuilder.DefineMethod("OnGetterException",
        MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
        null,
        new Type[] { typeof(object), typeof(string), typeof(Exception) });

      ILGenerator il = mbOnGetterException.GetILGenerator();
      Label retL = il.DefineLabel();
      LocalBuilder lb = il.DeclareLocal(typeof(bool));
      // Returns early when no getter handler is assigned; otherwise invokes it with the object,
      // the property name and the exception.
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fbGetterExHandler);
      il.Emit(OpCodes.Ldnull);
      il.Emit(OpCodes.Ceq);
      il.Emit(OpCodes.Stloc, lb);
      il.Emit(OpCodes.Ldloc, lb);
      il.Emit(OpCodes.Brtrue_S, retL);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fbGetterExHandler);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Ldarg_2);
      il.Emit(OpCodes.Ldarg_3);
      il.Emit(OpCodes.Callvirt, miPGetterExInvoke);
      il.MarkLabel(retL);
      il.Emit(OpCodes.Ret);

      this.mbOnSetterException = typeBuilder.DefineMethod("OnSetterException",
        MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig,
        null,
        new Type[] { typeof(object), typeof(string), typeof(object), typeof(Exception) });

      il = mbOnSetterException.GetILGenerator();
      retL = il.DefineLabel();
      lb = il.DeclareLocal(typeof(bool));
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fbSetterExHandler);
      il.Emit(OpCodes.Ldnull);
      il.Emit(OpCodes.Ceq);
      il.Emit(OpCodes.Stloc, lb);
      il.Emit(OpCodes.Ldloc, lb);
      il.Emit(OpCodes.Brtrue_S, retL);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fbSetterExHandler);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Ldarg_2);
      il.Emit(OpCodes.Ldarg_3);
      // The exception is the fourth parameter, beyond the short Ldarg forms.
      il.Emit(OpCodes.Ldarg_S, 4);
      il.Emit(OpCodes.Callvirt, miPSetterExInvoke);
      il.MarkLabel(retL);
      il.Emit(OpCodes.Ret);
    }
    #endregion

    #region * IPropertyObject Impl *
    /// <summary>
    /// Exposes the private map field through an explicit IPropertyObject.Properties implementation.
    /// </summary>
    private void ImplementDefaultInterface()
    {
      // define interface
      typeBuilder.AddInterfaceImplementation(typeof(IPropertyObject));
      EmitPrivateInterfacePropertyImpl(typeof(IPropertyObject), piIPOProperties, fieldBuilder);
    }
    #endregion

    /// <summary>
    /// Defines an explicit interface property whose accessors are named like Interface.get_Name
    /// over a backing field: the getter returns the field through local 0 and the setter overwrites
    /// it; only the accessors the interface declares are emitted.
    /// </summary>
    private void EmitPrivateInterfacePropertyImpl(Type @interface, PropertyInfo pi, FieldBuilder @field)
    {
      PropertyBuilder pb = typeBuilder.DefineProperty(pi.Name, pi.Attributes, pi.PropertyType, null);
      MethodBuilder mb = null;

      if (pi.CanRead)
      {
        mb = typeBuilder.DefineMethod(@interface.Name + ".get_" + pi.Name,
          expItfsImpl, pi.PropertyType, Type.EmptyTypes);

        ILGenerator il = mb.GetILGenerator();
        il.DeclareLocal(pi.PropertyType);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, field);
        il.Emit(OpCodes.Stloc_0);
        il.Emit(OpCodes.Ldloc_0);
        il.Emit(OpCodes.Ret);
        pb.SetGetMethod(mb);
        typeBuilder.DefineMethodOverride(mb, pi.GetGetMethod());
      }

      if (pi.CanWrite)
      {
        mb = typeBuilder.DefineMethod(@interface.Name + ".set_" + pi.Name,
          expItfsImpl, null, new Type[] { pi.PropertyType });

        ILGenerator il = mb.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Stfld, field);
        il.Emit(OpCodes.Ret);
        pb.SetSetMethod(mb);
        typeBuilder.DefineMethodOverride(mb, pi.GetSetMethod());
      }
    }

    #region * NotifyChanged Impl *
    /// <summary>
    /// Implements INotifyPropertyChanged with a private delegate field, synchronized add and remove
    /// accessors built on Delegate.Combine and Delegate.Remove, and a protected virtual
    /// OnPropertyChanged(string) that setters call.
    /// </summary>
    private void ImplementNotifyChanged()
    {
      // define visibility
      MethodAttributes interfaceMethodVisibilityAttributes =
        MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | 
        MethodAttributes.VtableLayoutMask | MethodAttributes.SpecialName;

      // define interface
      typeBuilder.AddInterfaceImplementation(typeof(INotifyPropertyChanged));

      // define event field
      FieldInfo fEvent = typeBuilder.DefineField("PropertyChanged", typeof(PropertyChangedEventHandler), FieldAttributes.Private);

      // add event
      EventBuilder eventBuilder = typeBuilder.DefineEvent(eiNotifyChanged.Name,
        eiNotifyChanged.Attributes, eiNotifyChanged.EventHandlerType);

      // get add notify property changed
      MethodInfo m = eiNotifyChanged.GetAddMethod();
      MethodBuilder mb = typeBuilder.DefineMethod(m.Name,
        interfaceMethodVisibilityAttributes, m.CallingConvention,
        m.ReturnType, new Type[] { typeof(PropertyChangedEventHandler) });

      // add method impl attribute
      mb.SetCustomAttribute(new CustomAttributeBuilder(ctorMethodImplAttr, new object[] { MethodImplOptions.Synchronized }));

      ILGenerator il = mb.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fEvent);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Call, miCombineDelegate);
      il.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
      il.Emit(OpCodes.Stfld, fEvent);
      il.Emit(OpCodes.Ret);
      eventBuilder.SetAddOnMethod(mb);

      m = eiNotifyChanged.GetRemoveMethod();
      mb = typeBuilder.DefineMethod(m.Name,
        interfaceMethodVisibilityAttributes, m.CallingConvention,
        m.ReturnType, new Type[] { typeof(PropertyChangedEventHandler) });
      mb.SetCustomAttribute(new CustomAttributeBuilder(ctorMethodImplAttr, new object[] { MethodImplOptions.Synchronized }));

      il = mb.GetILGenerator();
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fEvent);
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Call, miRemoveDelegate);
      il.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
      il.Emit(OpCodes.Stfld, fEvent);
      il.Emit(OpCodes.Ret);
      eventBuilder.SetRemoveOnMethod(mb);

      // emit OnPropertyChanged(string)
      mb = typeBuilder.DefineMethod("OnPropertyChanged",
        MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, null, new Type[] { typeof(string) });
      mbOnPropertyChanged = mb;
      il = mb.GetILGenerator();

      // local vars
      LocalBuilder pcEvent = il.DeclareLocal(typeof(PropertyChangedEventHandler));
			LocalBuilder resEvent = il.DeclareLocal(typeof(bool));

      // method body
      Label retLabel = il.DefineLabel();
      
      // The field is copied to a local before the null test, so the delegate invoked is the one
      // that was checked even if a handler unsubscribes in between.
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldfld, fEvent);
      il.Emit(OpCodes.Stloc, pcEvent);
      il.Emit(OpCodes.Ldloc, pcEvent);
      il.Emit(OpCodes.Ldnull);
      il.Emit(OpCodes.Ceq);
			il.Emit(OpCodes.Stloc, resEvent);
      il.Emit(OpCodes.Ldloc, resEvent);
      il.Emit(OpCodes.Brtrue_S, retLabel);
      il.Emit(OpCodes.Ldloc, pcEvent);
      il.Emit(OpCodes.Ldarg_0);
      il.Emit(OpCodes.Ldarg_1);
      // Raises PropertyChanged with this as the sender and a new PropertyChangedEventArgs carrying
      // the name.
      il.Emit(OpCodes.Newobj, ctorPropChangedEvtArgs);
      il.Emit(OpCodes.Callvirt, miPropChangedInvoke);
      il.MarkLabel(retLabel);
      il.Emit(OpCodes.Ret);

      // if desired by the user, implement the specialized event raise interface
      if (customNotifyInvoke)
      {
        // With customNotifyInvoke, setters do not notify on their own, so
        // IPropertyEventRaiser.RaisePropertyChanged is implemented explicitly to forward a name to
        // OnPropertyChanged.
        typeBuilder.AddInterfaceImplementation(typeof(IPropertyEventRaiser));

        mb = typeBuilder.DefineMethod(miRaisePropChanged.Name,
          expItfsImpl, null, new Type[] { typeof(string) });
        il = mb.GetILGenerator();

        if (supportNotifyChanged)
        {
          il.Emit(OpCodes.Ldarg_0);
          il.Emit(OpCodes.Ldarg_1);
          il.Emit(OpCodes.Call, mbOnPropertyChanged);
        }
        il.Emit(OpCodes.Ret);

        typeBuilder.DefineMethodOverride(mb, miRaisePropChanged);
      }
    }
    #endregion

    /// <summary>
    /// The static cache shared by every builder; the constructor also checks it to reject or rename
    /// duplicate type names.
    /// </summary>
    internal static IDictionary<string, Type> TypeCache
    {
      get { return typeCache; }
    }

    /// <summary>
    /// In safe mode only, records the base class's public properties so EmitProperty renames
    /// clashing names; the stored value is the base class, not the property type.
    /// </summary>
    private void AddPropertyNames(Type type)
    {
      if (!safeMode)
        return;

      if (type == null)
        return;

      foreach (PropertyInfo pi in type.GetProperties())
      {
        propNames.Add(pi.Name, type);
      }
    }

    #region * Helpers *
    /// <summary>
    /// Tries the name itself first, then name_2, name_3 and so on, until checkUnique accepts one.
    /// </summary>
    internal static string GetUniqueName(string name, Predicate<string> checkUnique)
    {
      int suffix = 2;
      string tmpName = name;
      while (!checkUnique(tmpName))
      {
        tmpName = name + "_" + suffix;
        ++suffix;
      }
      return tmpName;
    }

    /// <summary>
    /// Parallel arrays: the character at each position is replaced by the one at the same position
    /// in illegalTypeCharsRepl, so both arrays must keep equal length.
    /// </summary>
    private static readonly char[] illegalTypeChars = new char[] { ' ', '[', ']', '*', '&', '+', ',', '\\' };
    private static readonly char[] illegalTypeCharsRepl = new char[] { '_', 'A', 'B', 'C', 'D', 'E', 'F', 'G' };

    internal static string CheckAndReplaceIllegalCharacters(string typeName)
    {
      // A null name is returned as it is.
      if (typeName == null)
      {
        return null;
      }
      StringBuilder propObjNameSB = new StringBuilder(typeName);
      for (int index = 0; index < illegalTypeChars.Length; index++)
      {
        propObjNameSB.Replace(illegalTypeChars[index], illegalTypeCharsRepl[index]);
      }
      return propObjNameSB.ToString();
    }
    #endregion

    internal static string SaveDynamicAssembly()
    {
      return null;
    }

    #region * reflection cache *

    // types
    private sealed class PropertyTypeCache : IDictionary<string, Type>
    {
      /// <summary>
      /// The inner dictionary; the wrapper only adds a lock on syncRoot around calls to it.
      /// </summary>
      private System.Collections.Generic.Dictionary<string, Type> cache = new System.Collections.Generic.Dictionary<string, System.Type>();

      readonly object syncRoot = new object();

      #region IDictionary<string,Type> Members

      public void Add(string key, Type value)
      {
        lock (syncRoot)
        {
          cache.Add(key, value);
        }
      }

      public bool ContainsKey(string key)
      {
        lock (syncRoot)
        {
          return cache.ContainsKey(key);
        }
      }

      public ICollection<string> Keys
      {
        get
        {
          lock (syncRoot)
          {
            return cache.Keys;
          }
        }
      }

      public bool Remove(string key)
      {
        lock (syncRoot)
        {
          return cache.Remove(key);
        }
      }

      public bool TryGetValue(string key, out Type value)
      {
        lock (syncRoot)
        {
          return cache.TryGetValue(key, out value);
        }
      }

      public ICollection<Type> Values
      {
        get
        {
          lock (syncRoot)
          {
            return cache.Values;
          }
        }
      }

      public Type this[string key]
      {
        get
        {
          lock (syncRoot)
          {
            return cache[key];
          }
        }
        set
        {
          lock (syncRoot)
          {
            cache[key] = value;
          }
        }
      }

      #endregion

      #region ICollection<KeyValuePair<string,Type>> Members

      public void Add(KeyValuePair<string, Type> item)
      {
        Add(item.Key, item.Value);
      }

      public void Clear()
      {
        lock (syncRoot)
        {
          cache.Clear();
        }
      }

      /// <summary>
      /// Matches on the key alone; the Type in the pair is not compared.
      /// </summary>
      public bool Contains(KeyValuePair<string, Type> item)
      {
        return ContainsKey(item.Key);
      }

      public void CopyTo(KeyValuePair<string, Type>[] array, int arrayIndex)
      {
        lock (syncRoot)
        {
          ((ICollection<KeyValuePair<string, Type>>)cache).CopyTo(array, arrayIndex);
        }
      }

      public int Count
      {
        get
        {
          return cache.Count;
        }
      }

      public bool IsReadOnly
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// Removes by key, whatever Type the pair holds.
      /// </summary>
      public bool Remove(KeyValuePair<string, Type> item)
      {
        return Remove(item.Key);
      }

      #endregion

      #region IEnumerable<KeyValuePair<string,Type>> Members

      public IEnumerator<KeyValuePair<string, Type>> GetEnumerator()
      {
        return ((IEnumerable<KeyValuePair<string, Type>>)cache).GetEnumerator();
      }

      #endregion

      #region IEnumerable Members

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }
      #endregion
    }

    #region * reflection regs. *
    /// <summary>
    /// Looked up once per process; the emitted accessors call the Getter and Setter properties of
    /// IPropertyValue and the Invoke methods of the delegate types below.
    /// </summary>
    private static readonly PropertyInfo piPropValGetter = typeof(IPropertyValue).GetProperty("Getter", BindingFlags.Instance|BindingFlags.Public|BindingFlags.GetProperty);
    private static readonly PropertyInfo piPropValSetter = typeof(IPropertyValue).GetProperty("Setter", BindingFlags.Instance|BindingFlags.Public|BindingFlags.GetProperty);
    /// <summary>
    /// Invoke of the Getter delegate type: takes the object and returns object, which the getter
    /// then unboxes or casts.
    /// </summary>
    private static readonly MethodInfo miPVGetterInvoke = typeof(Functor<object, object>).GetMethod("Invoke");
    private static readonly MethodInfo miPVSetterInvoke = typeof(VoidFunctor<object, object>).GetMethod("Invoke");
    private static readonly MethodInfo miPropChangedInvoke = typeof(PropertyChangedEventHandler).GetMethod("Invoke",
      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
      null,
      new Type[] { typeof(object), typeof(PropertyChangedEventArgs) }, null);
    private static readonly MethodInfo miRaisePropChanged = typeof(IPropertyEventRaiser).GetMethod("RaisePropertyChanged");
    private static readonly MethodInfo miCombineDelegate = typeof(Delegate).GetMethod("Combine",
      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
      null,
      new Type[] { typeof(Delegate), typeof(Delegate) }, null);
    private static readonly MethodInfo miRemoveDelegate = typeof(Delegate).GetMethod("Remove",
      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
      null,
      new Type[] { typeof(Delegate), typeof(Delegate) }, null);
    /// <summary>
    /// The indexer getter of the map, used for this.map[propName] in every accessor.
    /// </summary>
    private static readonly MethodInfo miMapItem = typeof(IDictionary<string, IPropertyValue>).GetMethod("get_Item");
    private static readonly PropertyInfo piIPOProperties = typeof(IPropertyObject).GetProperty("Properties");
    private static readonly EventInfo eiNotifyChanged = typeof(INotifyPropertyChanged).GetEvent("PropertyChanged");
    private static readonly PropertyInfo piPropGetterExHandler = typeof(IPropertyExceptionHandler).GetProperty("GetterExceptionHandler", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
    private static readonly PropertyInfo piPropSetterExHandler = typeof(IPropertyExceptionHandler).GetProperty("SetterExceptionHandler", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
    private static readonly MethodInfo miPGetterExInvoke = typeof(VoidFunctor<object, string, Exception>).GetMethod("Invoke");
    private static readonly MethodInfo miPSetterExInvoke = typeof(VoidFunctor<object, string, object, Exception>).GetMethod("Invoke");
    /// <summary>
    /// The fallback base constructor for types without a base class or without a matching base
    /// constructor.
    /// </summary>
    private static readonly ConstructorInfo ciObj = typeof(object).GetConstructor(Type.EmptyTypes);
    private static readonly ConstructorInfo ctorPropChangedEvtArgs = typeof(PropertyChangedEventArgs).GetConstructor(
      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
      null,
      new Type[] { typeof(string) },
      null);
    private static readonly ConstructorInfo ctorMethodImplAttr = typeof(MethodImplAttribute).GetConstructor(
      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
      null,
      new Type[] { typeof(MethodImplOptions) },
      null);
    /// <summary>
    /// Private, final, virtual and new-slot: the attribute set used for explicit interface
    /// implementations.
    /// </summary>
    private static readonly MethodAttributes expItfsImpl = MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual |
      MethodAttributes.VtableLayoutMask | MethodAttributes.HideBySig;
    private static readonly MethodAttributes propImp = MethodAttributes.Public;
    private static readonly MethodAttributes itfsPropImp = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;
    #endregion
    #endregion
  }
}
