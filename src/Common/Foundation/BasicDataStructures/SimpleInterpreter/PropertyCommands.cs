/*
 * Builds and registers interpreter commands that let XML scripts create, combine, query and update
 * IProperty objects. Each AddCommands overload maps command names, passed through the caller's
 * name converter, to DocumentedCommand instances for one set of type arguments, so each type
 * combination is registered separately. Every factory declares its documented arguments and roles,
 * then installs a functor that the interpreter runs with the XML node. That functor reads
 * attributes as defaults, interprets each child, switches on the child's role to override or
 * collect values, and builds the property or result, usually returning null when required input is
 * missing.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ValidationBaseFunctor = torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<
    torneTec.Common.Foundation.BasicDataStructureInterfaces.IType,
    bool>;
using ValidationFunctor = torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<object,
    torneTec.Common.Foundation.BasicDataStructureInterfaces.IType, bool>;


namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Stateless holder of command factories; each factory call builds a new DocumentedCommand and
    /// a new parsing lambda, so commands registered from separate calls share no state.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PropertyCommands
    {
        #region Interface
        #region Generic
        /// <summary>
        /// Registers the commands that need no type arguments; the string returned by the name
        /// converter, not the base name, is the key handed to AddInterpreterFunctor.
        /// </summary>
        public static void AddCommands(SimpleInterpreter sI, Functor<string, string> nC)
        {
            // Localization builds a LocalizeProperty whose element and value types are fixed to
            // object.
            sI.AddInterpreterFunctor(nC.Invoke("LocalizationProperty"), GetLocalizePropertyInterpreterFunction());
            // The untyped apply command is the object/object instance of the typed apply factory,
            // registered under a different base name than the typed 'ApplyProperty' from the
            // two-type overload.
            sI.AddInterpreterFunctor(nC.Invoke("ApplyPropertyObjectToObject"),
                GetApplyPropertyInterpreterFunction<object, object>());
        }
        #endregion Generic
        #region Type
        /// <summary>
        /// Registers commands parameterized only by the element type T; most of them build
        /// bool-valued or Bool3-valued properties over T.
        /// </summary>
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
        {
            // The bool inheritance command fixes M and R to bool and supplies default functors:
            // validity is the base bool itself, and both the new-value and new-invalid functors
            // return the base bool unchanged. Example: a base value of false makes the validity
            // functor return false and the value functor return false; script children can still
            // replace any of the three.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateInheritBoolProperty"),
                GetInheritPropertyInterpreterFunction<T, bool, bool>(
                    new Functor<T, bool, bool>((v1, b1) => b1),
                    new Functor<T, bool, bool>((v1, valid1) => valid1),
                    new Functor<T, bool, bool>((v1, invalid1) => invalid1)));
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateIsLeafProperty"),
                GetIsLeafPropertyInterpreterFunction<T>());
            // This set test checks the element itself, whereas CreateValueIsInSetProperty in the
            // two-type overload checks the value a base property computes for the element.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateIsInSetProperty"),
                GetIsInPropertyDocumentedCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("ConcatBoolToBool3ConversionToIProperty"),
                ConvertBoolToBool3DocumentedCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateBoolOperatorProperty"),
                GetBoolOperatorPropertyDocumentedCommand<T>());
        }
        #endregion Type
        #region Types
        /// <summary>
        /// Registers the commands over element type T and value type R: wrappers around an existing
        /// property, property builders, and the batch commands that read or write values directly.
        /// </summary>
        public static void AddCommands<T, R>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
        {
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("SetAdditionalInformationOnProperty"),
                SetAdditionalInformationInterpreterFunction<T, R>());

            // The cache, delayed, debug and decorator commands each take an existing
            // IProperty<T,R> and return a property of the same type wrapping it.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateCacheProperty"),
                GetCachePropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateDelayedProperty"),
                GetDelayedPropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateDebugProperty"),
                GetDebugPropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateDecoratorProperty"),
                GetDecoratorPropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateDispatchProperty"),
                GetDispatchPropertyInterpreterFunction<T, R>());
            // This command returns a Functor<T, IProperty<T,R>> rather than a property; that type
            // matches the DispatcherFunctor role of CreateDispatchProperty.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateStaticIPropertyDispatcher"),
                GetStaticIPropertyDispaterDocumentedCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateGenericProperty"),
                GetGenericPropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateAdditionalInformationWrapperProperty"),
                GetCreateAdditionalInformationWrapperPropertyCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateSimpleProperty"),
                GetCreateSimplePropertyCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateWithDispatchedValueFunctionProperty"),
                GetCreateWithDispatchedValueFunctionPropertyDocumentedCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateConcatTypeToStringProperty"),
                GetConcatTypeToStringPropertyDocumentedCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateConstantProperty"),
                GetCreateConstantPropertyDocumentedCommand<T, R>());
            // The factory behind this name is private, so this registration is the only way the
            // shown code exposes it.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateIsPropertySettableProperty"),
                GetCreateIsPropertySettablePropertyDocumentedCommand<T, R>());

            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateForestProperty"),
                GetCreateForestProperty1DocumentedCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("ConcatPropertyAndForest"),
                GetConcatPropertyAndForestDocumentedCommand<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateValueIsInSetProperty"),
                GetValueIsInPropertyDocumentedCommand<T, R>());
            // IsPropertySettable, SetProperty and ApplyProperty execute immediately when
            // interpreted and return values or lists, not new IProperty objects.
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("IsPropertySettable"),
                GetIsPropertySettableInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("SetProperty"),
                GetSetPropertyInterpreterFunction<T, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("ApplyProperty"),
                GetApplyPropertyInterpreterFunction<T, R>());
        }
        #endregion Types
        #region Types2
        /// <summary>
        /// Registers commands that need an intermediate type M between element type T and result
        /// type R, such as composition, tuple, format, set-based and inheritance properties.
        /// </summary>
        public static void AddCommands<T, M, R>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
        {
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateNTupleProperty"),
                GetNTuplePropInterpreterFunction<T, M, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("ConcatProperties"),
                GetConcatPropertiesInterpreterFunction<T, M, R>());

            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateFormatProperty"),
                GetFormatPropertyInterpreterFunction<T, M, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateExtendedSetBasedProperty"),
                GetExtendedSetBasedPropertyInterpreterFunction<T, M, R>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateInheritProperty"),
                GetInheritPropertyInterpreterFunction<T, M, R>());
        }
        #endregion Types2
        #region Types4
        /// <summary>
        /// Registers the fold commands; the type arguments reach the factories in the order element
        /// type, folded element type, result type, folded value type.
        /// </summary>
        public static void AddCommands<T1, T2, T3, T4>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
        {
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateFoldProperty"),
                GetCreateFoldPropertyDocumentedCommand<T1, T2, T3, T4>());
            sI.AddInterpreterFunctor(nameConverterFunctor.Invoke("CreateFoldInternallyProperty"),
                GetCreateFoldInternallyPropertyDocumentedCommand<T1, T2, T3, T4>());
        }
        #endregion Types4
        #endregion Interface

        public static DocumentedCommand GetBoolOperatorPropertyDocumentedCommand<T>()
        {
            // The parsing lambda below reads roles and attributes by its own string literals, so
            // renaming a documented argument or role requires changing the matching literal in the
            // lambda as well.
            DocumentedCommand result = new DocumentedCommand("Create IProperty that combines several IProperty returning bool using a bool operation");
            result.AddArgument<string>("Operation", "Bool operation to be carried out ('or', 'and')", null);
            result.AddArgument<bool>("Invert", "Invert the original value to be returned", null);
            result.AddPositionalArgument<IProperty<T, bool>>("IProperty to be combined by bool oepration", null);
            result.SetReturn<IProperty<T, bool>>("IProperty representing the bool operation of the combined IProperty instances", null);
            result.AddIndex("IProperty", "Creation", "bool operation");

            // Operation and Invert attributes are read first as defaults, and a child with either
            // role overrides them; every other child, whatever its role, is converted to
            // IProperty<T,bool> and added in document order.
            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    string operation = sI.GetStringAttribute(node, "Operation", null);
                    bool invert = sI.GetBoolAttribute(node, "Invert", false);
                    List<IProperty<T, bool>> props = new List<IProperty<T, bool>>();
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Each child is interpreted before its role is examined, so every child is
                        // evaluated even when its value ends up unused.
                        object obj = sI.Interpret(child);
                        switch(sI.GetRoleAttribute(child))
                        {
                            case "Operation":
                                operation = sI.ConvertToString(obj);
                                break;
                            case "Invert":
                                invert = sI.ConvertToBool(obj);
                                break;
                            default:
                                props.Add(sI.ConvertToIPropertyToBool<T>(child, obj));
                                break;
                        }
                    }
                    // Only the exact lowercase strings 'and' and 'or' are accepted; a missing
                    // Operation or another spelling such as 'AND' makes the command return null
                    // without reporting an error.
                    switch(operation)
                    {
                        case "and":
                            // Both branches hand the collected list and the invert flag to
                            // PropertyCreator, which builds the combined property.
                            return PropertyCreator.CombineLazyAnd(props, invert);
                        case "or":
                            return PropertyCreator.CombineLazyOr(props, invert);
                        default:
                            return null;
                    }
                });
            return result;            
        }

        public static DocumentedCommand GetValueIsInPropertyDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that returns true/false based on containment of IProperty value in an IReadSet");

            // BaseProperty and ReadSet are given as child roles, while SetElement may come either
            // as one attribute or as any number of child nodes.
            result.AddRole<IProperty<T, R>>("BaseProperty", "IProperty used to determine the value that is checked for containment in set", null);
            result.AddRole<IReadSet<R>>("ReadSet", "IReadSet used to determine if element is contained", null);
            result.AddMultiArgument<R>("SetElement", "Element of IReadSet to check for containment", "Element to add to IReadSet to check for containment. This can only be used if role 'ReadSet' is not specified");
            result.AddArgument<bool>("Invert", "Invert the original value to be returned", null);

            result.SetReturn<IProperty<T, bool>>("True if value is in IReadSet, false otherwise (can be inversed)", null);
            result.AddIndex("IProperty", "Creation");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
               {
                   IProperty<T, R> baseProperty = null;
                   IReadSet<R> readSet = null;
                   // Fallback set filled from SetElement values; it is consulted only if no
                   // ReadSet child supplies a set.
                   SetSupportingNull<R> elements = SetSupportingNull<R>.Create(null);
                   string elementString = sI.GetStringAttribute(node, "SetElement", null);

                   // The attribute form yields a string, which is cast to R through object; this
                   // works only when R is string or a type a string can be assigned to, otherwise
                   // the cast throws InvalidCastException.
                   if (elementString != null)
                   {
                       elements.Add((R)(object)elementString);
                   }

                   bool invert = sI.GetBoolAttribute(node, "Invert", false);

                   foreach (XmlNode child in node.ChildNodes)
                   {
                       object obj = sI.Interpret(child);
                       switch (sI.GetRoleAttribute(child))
                       {
                           case "BaseProperty":
                               baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                               break;
                           case "ReadSet":
                               // `as` leaves readSet null when the child is not an IReadSet<R>,
                               // which makes the command fall back to the SetElement values below
                               // without an error.
                               readSet = obj as IReadSet<R>;
                               break;
                           case "SetElement":
                               // Child SetElement values are cast straight to R, so each must
                               // already evaluate to an R.
                               elements.Add((R)obj);
                               break;
                           case "Invert":
                               invert = sI.ConvertToBool(obj);
                               break;
                           default:
                               sI.Steerer.Error("GetValueIsInPropertyDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                               break;
                       }
                   }
                   // Without a base property or its getter there is no value to test, so the
                   // command yields null.
                   if (baseProperty == null || baseProperty.GetterFunction == null)
                   {
                       return null;
                   }

                   // The getter reference is captured here; the getter lambda keeps using this
                   // reference even if the base property's GetterFunction is reassigned later.
                   IFunction<T, R> getterFunctor = baseProperty.GetterFunction;
                       
                   // An explicit ReadSet wins: SetElement values collected above are ignored
                   // whenever a usable ReadSet child was given.
                   if (readSet == null)
                   {
                       readSet = elements;
                   }

                   var result1 = new SimpleProperty<T, bool>();
                   // The XOR with invert flips the containment result only when Invert is true.
                   // Example: a value of 3 with set {1, 3} gives IsIn true; Invert false returns
                   // true and Invert true returns false.
                   var sf = new Functor<T, bool>(
                       (t) =>
                           {
                               R val = getterFunctor.Apply(t);
                               return readSet.IsIn(val) ^ invert;
                           });
                   result1.SetGetterFunction(sf);

                   // Change notifications are forwarded: any change of the base property raises
                   // the new property's event with null arguments. The handler is attached and
                   // detached through the ChangedWrapper's connect and unconnect functors, and the
                   // same delegate instance is used in both so the -= removes exactly what +=
                   // added.
                   var sh = new VoidFunctor<object, PropertyChangedEventArgs<T, R>>((sender, eA) => result1.RaiseEvent(null));
                   result1.ChangedWrapper.ConnectFunctor = (a) => baseProperty.Changed += sh;
                   result1.ChangedWrapper.UnConnectFunctor = (a) => baseProperty.Changed -= sh;

                   return result1;
               });
            return result;
        }

        /// <summary>
        /// Builds a property that tests each element itself for membership, unlike the value-based
        /// variant that first applies a base property.
        /// </summary>
        public static DocumentedCommand GetIsInPropertyDocumentedCommand<T>()
        {
            var result = new DocumentedCommand("Create IProperty that returns true/false based on containment in an IReadSet");

            result.AddRole<IReadSet<T>>("ReadSet", "IReadSet used to determine if element is contained", null);
            result.AddMultiArgument<T>("SetElement", "Element of IReadSet to check for containment", "Element to add to IReadSet to check for containment. This can only be used if role 'ReadSet' is not specified");
            result.AddArgument<bool>("Invert", "Invert the original value to be returned", null);

            result.SetReturn<bool>("True if value is in IReadSet, false otherwise (can be inversed)", null);
            result.AddIndex("IProperty", "Creation");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IReadSet<T> readSet = null;
                    SetSupportingNull<T> elements = SetSupportingNull<T>.Create(null);
                    // As in the value-based variant, the attribute string is cast to T through
                    // object, so the attribute form fits only when T accepts a string.
                    string elementString = sI.GetStringAttribute(node, "SetElement", null);
                    if (elementString != null)
                    {
                        elements.Add((T)(object)elementString);
                    }

                    bool invert = sI.GetBoolAttribute(node, "Invert", false);

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "ReadSet":
                                // A child that is not an IReadSet<T> leaves readSet null, so the
                                // SetElement values are used instead.
                                readSet = obj as IReadSet<T>;
                                break;
                            case "SetElement":
                                elements.Add((T)obj);
                                break;
                            case "Invert":
                                invert = sI.ConvertToBool(obj);
                                break;
                            default:
                                sI.Steerer.Error("GetIsInPropertyDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    // An explicit ReadSet replaces the collected elements entirely; they are not
                    // merged.
                    if (readSet == null)
                    {
                        readSet = elements;
                    }

                    var result1 = new SimpleProperty<T, bool>();

                    // The invert decision is made once here by picking one of two getter lambdas,
                    // instead of testing the flag on every call. Example: with set {a} and Invert
                    // true, element a yields false and element b yields true.
                    if (!invert)
                    {
                        result1.SetGetterFunction(
                            (t) => readSet.IsIn(t)
                            );
                    }
                    else
                    {
                        result1.SetGetterFunction(
                            (t) => !readSet.IsIn(t)
                            );
                    }                        

                    return result1;
                });
            return result;
        }

        /// <summary>
        /// Builds a Bool3-valued property from a bool-valued one by mapping each bool through a
        /// fixed table chosen from MappingType and Invert.
        /// </summary>
        public static DocumentedCommand ConvertBoolToBool3DocumentedCommand<T>()
        {
            var result = new DocumentedCommand("Create IProperty returning Bool3 based on IProperty returning bool");
            result.AddArgument<string>("MappingType", "Determines how a bool is mapped to a Bool3", "If 'default' true is mapped to Bool3.True and false to Bool3.False. If 'trueCentric' true is mapped to Bool3.True and false to Bool3.Unknown. If 'falseCentric' true is mapped to Bool3.Unknown and false to Bool3.False");
            result.AddArgument<bool>("Invert", "Invert the original IProperty", null);
            result.AddRole<IProperty<T, bool>>("Property", "IProperty to change", null);

            result.SetReturn<IProperty<T, Bool3>>("IProperty behaving like 'Property' but returning Bool3", null);
            result.AddIndex("Creation", "IProperty", "bool", "Bool3", "Invert");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IProperty<T, bool> baseProperty = null;
                    // MappingType defaults to 'default'; any unrecognized string behaves like
                    // 'default' too, because only the two named variants alter the mapping below.
                    string mappingType = sI.GetStringAttribute(node, "MappingType", "default");
                    bool invert = sI.GetBoolAttribute(node, "Invert", false);
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "Property":
                                baseProperty = sI.ConvertToIPropertyToBool<T>(child, obj);
                                break;
                            case "MappingType":
                                mappingType = sI.ConvertToString(obj);
                                break;
                            case "Invert":
                                invert = sI.ConvertToBool(obj);
                                break;
                            default:
                                sI.Steerer.Error("ConvertBoolToBool3DocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    // A missing or unconvertible Property child yields null.
                    if (baseProperty == null)
                    {
                        return null;
                    }
                    // Mapping table: default maps true to True and false to False; trueCentric
                    // replaces only the false result with Unknown; falseCentric replaces only the
                    // true result with Unknown.
                    Bool3 trueValue = Bool3.True;
                    Bool3 falseValue = Bool3.False;
                    if ("trueCentric" == mappingType)
                    {
                        falseValue = Bool3.Unknown;
                    }
                    else if ("falseCentric" == mappingType)
                    {
                        trueValue = Bool3.Unknown;
                    }
                    // Invert negates both mapped outputs with Bool3's ! operator rather than
                    // negating the input. Example: trueCentric with Invert maps true to !True and
                    // false to !Unknown.
                    if (invert)
                    {
                        trueValue = !trueValue;
                        falseValue = !falseValue;
                    }
                    
                    // The result composes the base property with a functor that picks the
                    // precomputed Bool3 for each bool, so the mapping costs one comparison per
                    // call.
                    return ConcatPropertyFunction<T, bool, Bool3>.Create(
                                   new Functor<bool, Bool3>(
                                       (b) => (b) ? trueValue : falseValue
                                       ),
                                   baseProperty);
                });
            return result;
        }

        /// <summary>
        /// Attaches name/value pairs as additional information to an existing property and returns
        /// that same property, enabling chained use in scripts.
        /// </summary>
        public static DocumentedCommand SetAdditionalInformationInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Set AdditionalInformation on an IProperty");

            result.AddRole<IProperty<T, R>>("Property", "IProperty to set AdditionalInformation for", null);
            result.AddMultiArgument<string>("Name", "Use pair of name and last specified value to set in additional information", null);
            result.AddMultiArgument<string>("DefineName", "Define name to be used by some later argument", null);
            result.AddMultiArgument<object>("Value", "Must be followed by name, together specify a name/value pair", null);
            result.AddMultiRole<object>("ValueSet", "Must be preceded by a Name argument, use the name/value pair to set", null);
            result.AddMultiRole<Pair<string, object>>("NameValuePair", "Name/Value pair to set in AdditionalInformation", null);

            result.SetReturn<IProperty<T, R>>("IProperty for which the AdditionalInformation was changed", null);
            result.AddIndex("IProperty", "AdditionalInformation");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IProperty<T, R> prop = null;
                    // Pairs are collected first and applied only after all children are read, so
                    // the Property child may appear before or after the name and value children.
                    IList<Pair<string, object>> additionalInformation = new List<Pair<string, object>>();
                    string name = sI.GetStringAttribute(node, "Name", null);
                    // The Value attribute stays a string; the Name attribute, if present, is
                    // paired with it immediately.
                    object value = sI.GetStringAttribute(node, "Value", null);
                    if (name != null)
                    {
                        additionalInformation.Add(new Pair<string, object>(name, value));
                    }

                    // Children act as a small state machine over the remembered name and value.
                    // Example: Value=5 then Name='a' adds ('a', 5); DefineName='b' then ValueSet=7
                    // adds ('b', 7); a Value child placed after a Name only affects later Name
                    // children.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "NameValuePair":
                                // A NameValuePair child that is not a Pair<string, object> is
                                // dropped without any error report.
                                Pair<string, object> pair = obj as Pair<string, object>;
                                if (pair != null)
                                    additionalInformation.Add(pair);
                                break;
                            // Name pairs the new name with the most recently remembered value,
                            // which may still be null or the Value attribute string.
                            case "Name":
                                name = sI.ConvertToString(obj);
                                if (name != null)
                                    additionalInformation.Add(new Pair<string, object>(name, value));
                                break;
                            // DefineName only remembers a name for a later ValueSet child; it adds
                            // no pair by itself.
                            case "DefineName":
                                name = sI.ConvertToString(obj);
                                break;
                            case "Value":
                                value = obj;
                                break;
                            // ValueSet both updates the remembered value and, when a name is
                            // known, adds the pair; without an earlier name the value is only
                            // remembered.
                            case "ValueSet":
                                value = obj;
                                if (name != null)
                                    additionalInformation.Add(new Pair<string, object>(name, obj));
                                break;
                            // Any unrecognized role is treated as the target property as well, so
                            // a stray child replaces the property rather than being reported.
                            case "Property":
                            default:
                                prop = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                        }
                    }

                    // Pairs are applied in collection order, so a name set twice is passed to
                    // SetAdditionalInformation twice in that order; without a property the pairs
                    // are discarded and null is returned.
                    if (prop != null)
                    {
                        foreach (Pair<string, object> pair in additionalInformation)
                            prop.SetAdditionalInformation(pair.First, pair.Second);
                    }

                    return prop;

                }
            );
            return result;
        }

        /// <summary>
        /// Wraps a property in a CacheProperty, optionally with a parent forest and a key comparer.
        /// </summary>
        public static DocumentedCommand GetCachePropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that caches another IProperty");

            result.AddRole<IProperty<T, R>>("CachedProperty", "IProperty that is cached by the created IProperty", null);
            result.AddRole<IForest<T>>("ParentForest", "IForest that is used to limit the set of invalidated elements when the cached IProperty changes (not required)", null);
            result.AddRole<IEqualityComparer<T>>("EqualityComparer", "IEqualityComparer used to compare keys", null);
            result.SetReturn<IProperty<T, R>>("IProperty that caches a given IProperty", null);
            result.AddIndex("Creation", "IProperty", "Caching");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IProperty<T, R> cachedProperty = null;
                    IForest<T> parentForest = null;
                    IEqualityComparer<T> comparer = null;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch(sI.GetRoleAttribute(child))
                        {
                            case "CachedProperty":
                                cachedProperty = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "ParentForest":
                                parentForest = sI.ConvertToIForest<T>(child, obj);
                                break;
                            case "EqualityComparer":
                                comparer = sI.ConvertToIEqualityComparer<T>(child, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetCachePropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }

                    // Only CachedProperty is required; a missing EqualityComparer is passed to the
                    // CacheProperty constructor as null.
                    if (cachedProperty == null)
                    {
                        return null;
                    }
                    var prop = new CacheProperty<T, R>(cachedProperty, comparer);
                    // Parents is assigned after construction and may be null, since ParentForest
                    // is optional.
                    prop.Parents = parentForest;
                    return prop;
                });
            return result;
        }

        /// <summary>
        /// Composes two properties given positionally: for an element t the result is
        /// outer(inner(t)).
        /// </summary>
        public static DocumentedCommand GetConcatPropertiesInterpreterFunction<T, M, R>()
        {
            var result = new DocumentedCommand("Create an IProperty that concatenates 2 IProperties");
            result.AddPositionalArgument<IProperty<M, R>>("Outer IProperty in the concatenation", null);
            result.AddPositionalArgument<IProperty<T, M>>("Inner IProperty in the concatenation", null);
            result.SetReturn<IProperty<T, R>>("Concatenation of the second and the first IProperty", null);
            result.AddIndex("Creation", "IProperty", "Concatenation");
            result.SetFullCommandFunctor((sI, node) => 
            {
                // All children are interpreted up front; any count other than exactly two yields
                // null without an error report.
                object[] children = sI.GetInterpretAllChildren(node);
                if (children.Length != 2)
                {
                    return null;
                }
                object outer = children[0];
                object inner = children[1];

                ConcatProperties<T, M, R> result1 = null;

                // Position alone decides the role: the first child must convert to IProperty<M,R>
                // and the second to IProperty<T,M>.
                var op = sI.ConvertToIProperty<M, R>(node.ChildNodes[0], outer);

                var ip = sI.ConvertToIProperty<T, M>(node.ChildNodes[1], inner);

                // If either conversion fails the result stays null and is returned as such.
                if (op != null && ip != null)
                {
                    result1 = new ConcatProperties<T, M, R>();
                    result1.SetOuterProperty(op);
                    result1.SetInnerProperty(ip);
                }
                
                return result1;
            });
            return result;
        }

        /// <summary>
        /// Composes a property with a forest: the forest is evaluated first and the outer property
        /// afterwards, as built by PropertyCreator.
        /// </summary>
        public static DocumentedCommand GetConcatPropertyAndForestDocumentedCommand<T, R>()
        {
            var result = new DocumentedCommand("Create IProperty that first evaluates an IForest and the an IProperty");
            result.AddArgument<IProperty<T, R>>("Outer", "Outer IProperty in the concatenation", null);
            result.AddArgument<IForest<T>>("Inner", "Inner IForest in the concatenation", null);

            result.SetReturn<IProperty<T, R>>("Concatenation of the second IForest and the first IProperty", null);
            result.AddIndex("Creation", "IProperty", "IForest", "Concatenation");
            result.SetFullCommandFunctor((sI, node) =>
            {
                IProperty<T, R> outerProperty = null;
                IForest<T> inner = null;
                // Only child roles are read here; Outer and Inner have no attribute form in the
                // parsing code.
                foreach (XmlNode child in node.ChildNodes)
                {
                    object obj = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "Outer":
                            outerProperty = sI.ConvertToIProperty<T, R>(child, obj);
                            break;
                        case "Inner":
                            inner = sI.ConvertToIForest<T>(child, obj);
                            break;
                        default:
                            sI.Steerer.Error("GetConcatPropertyAndForestDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }

                IProperty<T, R> result1 = null;

                // Both parts are required; if either is missing the command returns null.
                if (outerProperty != null && inner != null)
                {   
                    result1 =  PropertyCreator.ConcatIPropertyAndIForest(outerProperty, inner);
                }

                return result1;
            });
            return result;
        }

        /// <summary>
        /// Wraps a property in a DelayedProperty whose calls are slowed by a fixed delay and
        /// optionally by a per-object data delay.
        /// </summary>
        public static DocumentedCommand GetDelayedPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that behaves exactly like another IProperty but inserts some delay");

            result.AddAttribute<int>("DelayTicks", "Number of ticks each operation is delayed", null);
            result.AddRole<IProperty<T, R>>("DelayedProperty", "IProperty to delay", null);
            result.AddRole<TimeSpan>("CallDelay", "Time every call is delayed (overrides DelayTicks)", null);
            result.AddRole<Functor<object, TimeSpan>>("DataDelayFunctor", "Functor used to calculate the delay incurred by passing objects", null);

            result.SetReturn<IProperty<T, R>>("Delayed IProperty", null);
            result.AddIndex("Creation", "IProperty", "Delay");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    // DelayTicks counts TimeSpan ticks of 100 ns, so 10000 means one millisecond;
                    // the default 0 means no fixed delay unless a CallDelay child supplies one.
                    TimeSpan callDelay = new TimeSpan(sI.GetIntAttribute(node, "DelayTicks", 0));
                    Functor<object, TimeSpan> dataDelayFunctor = null;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "DelayedProperty":
                                baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "CallDelay":
                                // callDelay is passed by ref so the converter can replace the
                                // tick-based value with the child's TimeSpan.
                                sI.ConvertToTimeSpan(child, obj, ref callDelay);
                                break;
                            case "DataDelayFunctor":
                                dataDelayFunctor = sI.ConvertToFunctor<object, TimeSpan>(child, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetDelayedPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }

                    if (baseProperty == null)
                    {
                        return null;
                    }
                    // DataDelayFunctor may remain null and is assigned as is next to CallDelay.
                    return new DelayedProperty<T, R>(baseProperty) 
                        {CallDelay = callDelay, DataDelayFunctor = dataDelayFunctor};
                });
            return result;
        }

        /// <summary>
        /// Wraps a property in a DebugProperty with an optional Name; only the Decorated role is
        /// accepted.
        /// </summary>
        public static DocumentedCommand GetDebugPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that behaves exactly like another IProperty");
            result.AddArgument<string>("Name", "Name of created instance", null);
            result.AddRole<IProperty<T, R>>("Decorated", "IProperty to represent", null);

            result.SetReturn<IProperty<T, R>>("Decorating IProperty", null);
            result.AddIndex("Creation", "IProperty", "Decorator", "Debug");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    string name = sI.GetStringAttribute(node, "Name", null);

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        if ("Decorated" == sI.GetRoleAttribute(child))
                        {
                            baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetDebugPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                        }
                    }

                    // A missing or unconvertible Decorated child makes this command return null.
                    if (baseProperty == null)
                    {
                        return null;
                    }
                    return new DebugProperty<T, R>(baseProperty) { Name = name };
                });
            return result;
        }

        /// <summary>
        /// Parses exactly like the debug command and also builds a DebugProperty.
        /// </summary>
        public static DocumentedCommand GetDecoratorPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that behaves exactly like another IProperty");
            result.AddArgument<string>("Name", "Name of created instance", null);
            result.AddRole<IProperty<T, R>>("Decorated", "IProperty to represent", null);

            result.SetReturn<IProperty<T, R>>("Decorating IProperty", null);
            result.AddIndex("Creation", "IProperty", "Decorator", "Debug");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
            {
                IProperty<T, R> baseProperty = null;
                string name = sI.GetStringAttribute(node, "Name", null);

                foreach (XmlNode child in node.ChildNodes)
                {
                    object obj = sI.Interpret(child);
                    if ("Decorated" == sI.GetRoleAttribute(child))
                    {
                        baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                    }
                    else
                    {
                        sI.Steerer.Error("GetDecoratorPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                    }
                }

                // No null check precedes construction here, so a missing Decorated child reaches
                // the DebugProperty constructor as null.
                return new DebugProperty<T, R>(baseProperty) { Name = name };
            });
            return result;
        }

        /// <summary>
        /// Builds a DispatchProperty that chooses, per element, which IProperty computes the value.
        /// </summary>
        public static DocumentedCommand GetDispatchPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that dispatches to other IProperty");

            result.AddRole<Functor<T, IProperty<T, R>>>("DispatcherFunctor", "Functor used to determine which IProperty has to be called for an argument", null);

            result.SetReturn<IProperty<T, R>>("IProperty that dispatches every calculation to an IProperty determined by DispatcherFunctor", null);
            result.AddIndex("Creation", "IProperty", "Dispatch");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    Functor<T, IProperty<T, R>> dispatcherFunctor = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        if ("DispatcherFunctor" == sI.GetRoleAttribute(child))
                        {
                            dispatcherFunctor = sI.ConvertToFunctor<T, IProperty<T, R>>(child, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetDispatchPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                        }
                    }

                    // Without a dispatcher functor there is no way to route calls, so null is
                    // returned.
                    if (dispatcherFunctor == null)
                    {
                        return null;
                    }
                    return new DispatchProperty<T, R>(dispatcherFunctor);
                });
            return result;
        }

        /// <summary>
        /// Builds a dispatcher functor from fixed value/property pairs, suitable for the
        /// DispatcherFunctor role of the dispatch command.
        /// </summary>
        public static DocumentedCommand GetStaticIPropertyDispaterDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create dispatcher based on static values");

            result.AddArgument<T>("Value", "Value used for dispatching", null);
            result.AddArgument<IProperty<T, R>>("Property", "IProperty to dispatch to for the previously specified value", null);

            result.AddArgument<IProperty<T, R>>("DefaultProperty", "IProperty to dispatch to if none of the static values fit", null);
            result.AddArgument<IEqualityComparer<T>>("EqualityComparer", "IEqualityComparer used to test against the specified values", null);

            result.SetReturn<Functor<T, IProperty<T, R>>>("IDispater based on static values", null);
            result.AddIndex("Creation", "Dispatcher", "IProperty");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    // dispatchValue holds the most recent Value child and each Property child
                    // pairs with it, so order matters. Example: Value=1, Property=A, Value=2,
                    // Property=B, Property=C gives pairs (1,A), (2,B), (2,C); a Property before
                    // any Value pairs with default(T).
                    T dispatchValue = default(T);
                    Pair<T, IProperty<T, R>> pair;
                    IProperty<T, R> defaultProperty = null;

                    List<Pair<T, IProperty<T, R>>> innerDictionary = new List<Pair<T, IProperty<T, R>>>();

                    // The default comparer is EqualityComparer<T>.Default; an EqualityComparer
                    // child replaces it.
                    IEqualityComparer<T> comparer = EqualityComparer<T>.Default;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "Value":
                                // The cast throws InvalidCastException if the interpreted object
                                // is not a T.
                                dispatchValue = (T)obj;
                                break;
                            case "Property":
                                IProperty<T, R> prop = sI.ConvertToIProperty<T, R>(child, obj);
                                pair = FTuple.Get(dispatchValue, prop);
                                innerDictionary.Add(pair);
                                break;
                            case "DefaultProperty":
                                defaultProperty = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "EqualityComparer":
                                comparer = sI.ConvertToIEqualityComparer<T>(child, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetStaticIPropertyDispaterDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }

                    // Lookup is a linear scan in document order, so the first pair whose value the
                    // comparer deems equal wins and later duplicates are never reached; with no
                    // match defaultProperty is returned, which is null when no DefaultProperty was
                    // given.
                    return new Functor<T, IProperty<T, R>>(
                        (t) =>
                            {
                                foreach (Pair<T, IProperty<T, R>> pair1 in innerDictionary)
                                {
                                    if (comparer.Equals(pair1.First, t))
                                    {
                                        return pair1.Second;
                                    }
                                }
                                return defaultProperty;
                            });
                });
            return result;
        }

        /// <summary>
        /// Builds a property that converts each element with Functor, checks the result against
        /// Set, and returns one of two fixed values.
        /// </summary>
        public static DocumentedCommand GetExtendedSetBasedPropertyInterpreterFunction<T, M, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create an ExtendedSetBasedProperty");

            result.AddRole<Functor<T, M>>("Functor", "Functor used to convert value before checking if it is in set", null);
            result.AddRole<IReadSet<M>>("Set", "IReadSet used to check if the value returned by Functor is in it", null);

            result.AddRole<R>("InSetValue", "Value to be returned if the argument converted by Functor is in Set", null);
            result.AddRole<R>("NotInSetValue", "Value to be returned if the argument convertd by Functor is not in Set", null);

            result.SetReturn<IProperty<T, R>>("IProperty returning one of 2 values based on containment in a set", null);
            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    Functor<T, M> functor = null;
                    IReadSet<M> set = null;

                    R inSetValue = default(R);
                    R notInSetValue = default(R);

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        // Roles are read through the plain 'Role' attribute, and unknown roles
                        // fall through the switch without any error report.
                        switch (sI.GetStringAttribute(child, "Role", null))
                        {
                            case "Functor":
                                functor = sI.ConvertToFunctor<T, M>(child, obj);
                                break;
                            case "Set":
                                set = obj as IReadSet<M>;
                                break;
                            case "InSetValue":
                                // InSetValue and NotInSetValue remain default(R) when not given;
                                // the direct casts throw if the objects are not of type R.
                                inSetValue = (R)obj;
                                break;
                            case "NotInSetValue":
                                notInSetValue = (R)obj;
                                break;
                        }
                    }

                    // Without a Functor the element itself is used, cast from T to M through
                    // object, which succeeds only when each element is an M at run time.
                    if (functor == null)
                    {
                        functor = new Functor<T, M>((o) => (M)(object)o);
                    }

                    // Set is the only mandatory input; everything else has a fallback.
                    if (set == null)
                    {
                        return null;
                    }

                    return new ExtendedSetBasedProperty<T, M, R>(functor, set, inSetValue, notInSetValue);
                });
            return result;
        }

        /// <summary>
        /// Builds a FormatProperty that fills a format string with values from the given
        /// properties.
        /// </summary>
        public static DocumentedCommand GetFormatPropertyInterpreterFunction<T, M, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that converts an argument into a String using a format string");
            result.AddAttribute<string>("Format", "Format string used to convert value", null);
            result.AddAttribute<string>("LineBreakString", "String representing a line break in the format string", null);

            result.AddPositionalArgument<IProperty<T, M>>("IProperty used to calculate the value to replace on unkowns in the format string", null);

            result.SetReturn<IProperty<T, R>>("IProperty converting values to strings based on Format", null);
            result.AddIndex("Creation", "IProperty", "Format");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    string formatString;
                    // Format can only come from the attribute; without it the command returns null
                    // before any child is interpreted.
                    if (!sI.HasAttribute(node, "Format", out formatString))
                    {
                        return null;
                    }

                    var result1 = new FormatProperty<T, M, R>(formatString);
                    string lineBreakString;
                    // LineBreakString is set only when the attribute exists, otherwise
                    // FormatProperty keeps its own default.
                    if (sI.HasAttribute(node, "LineBreakString", out lineBreakString))
                    {
                        result1.LineBreakString = lineBreakString;
                    }
                    // Every child must convert to IProperty<T,M>; the first that does not aborts
                    // the whole command with null. Successful ones are added in document order.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object o = sI.Interpret(child);
                        IProperty<T, M> prop = sI.ConvertToIProperty<T, M>(child, o);
                        if (prop == null)
                        {
                            return null;
                        }
                        result1.AddProperty(prop);
                    }
                    return result1;
                });
            return result;
        }

        /// <summary>
        /// Builds a GenericObjectProperty from a property name plus extra arguments.
        /// </summary>
        public static DocumentedCommand GetGenericPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create a GenericObjectProperty");
            result.AddArgument<string>("PropertyName", "Name of the IProperty to be used in GenericObjectProperty", null);
            result.AddMultiRole<object>("AddArg", "Additional argument the GenericObjectProperty", null);

            result.SetReturn<GenericObjectProperty<T, R>>("Instance of GenericObjectProperty", null);
            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    string propName = sI.GetStringAttribute(node, "PropertyName", null);
                    List<object> additionalArguments = new List<object>();
                    // A PropertyName child overrides the attribute and AddArg children accumulate
                    // in order; other roles are ignored without error. propName is passed on even
                    // when null.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch(sI.GetRoleAttribute(child))
                        {
                            case "PropertyName":
                                propName = sI.ConvertToString(obj);
                                break;
                            case "AddArg":
                                additionalArguments.Add(obj);
                                break;
                        }
                    }
                    return new GenericObjectProperty<T, R>(propName, additionalArguments);
                });
            return result;
        }

        /// <summary>
        /// Wraps a property so that additional information can be stored on the wrapper, via
        /// SimpleProperty.CreateWithDictionary.
        /// </summary>
        public static DocumentedCommand GetCreateAdditionalInformationWrapperPropertyCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty behaving as given IProperty but allows to set AdditionalInformation");

            result.AddRole<IProperty<T, R>>("BaseProperty", "IProperty used a basis for created IProperty", null);

            result.SetReturn<IProperty<T, R>>("IProperty ", null);

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        if ("BaseProperty" == sI.GetRoleAttribute(child))
                        {
                            baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetCreateAdditionalInformationWrapperPropertyCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                        }
                    }

                    // A missing or unconvertible BaseProperty child yields null.
                    if (baseProperty == null)
                    {
                        return null;
                    }

                    return SimpleProperty<T, R>.CreateWithDictionary(baseProperty);

                });
            return result;
        }

        /// <summary>
        /// Builds a SimpleProperty from a base property and individually supplied functions.
        /// </summary>
        public static DocumentedCommand GetCreateSimplePropertyCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create SimpleProperty instance");

            result.AddRole<IProperty<T, R>>("BaseProperty", "IProperty used a basis for created IProperty", null);
            result.AddRole<IFunction<T, R>>("GetterFunction", "IFunction used as GetterFunction", null);
            result.AddRole<IFunction<Pair<T, R>, bool>>("SetterFunction", "IFunction used as SetterFunction", null);
            result.AddRole<IFunction<T, Bool3>>("SettableFunction", "IFunction used as SettableFunction", null);
            result.AddRole<IFunction<T, IType>>("ValueTypeFunction", "IFunction used as ValueTypeFunction", null);

            result.SetReturn<SimpleProperty<T, R>>("New SimpleProperty instance", null);

            result.AddArgument<bool>("AdditionalInformationWithDictionary", "Specify if additional information should use a dictionary", null);
            result.AddRole<Functor<string, object>>("AdditionalInformationFunctor", "Functor used to calculate additional information", null);
            result.AddRole<Functor<string, object, bool>>("SetAdditionalInformationFunctor", "Functor used to set additional information", null);

            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    IFunction<T, R> getterFunction = null;
                    IFunction<Pair<T, R>, bool> setterFunction = null;
                    IFunction<T, Bool3> settableFunction = null;
                    IFunction<T, IType> valueTypeFunction = null;

                    // AdditionalInformationWithDictionary defaults to false; a child with that
                    // role overrides the attribute.
                    bool additionalInformationWithDictionary = sI.GetBoolAttribute(node, "AdditionalInformationWithDictionary", false);
                    Functor<string, object> additonalInformationFunctorT = null;
                    Functor<string, object, bool> setAdditionalInformationFunctorT = null;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "BaseProperty":
                                baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "GetterFunction":
                                getterFunction = sI.ConvertToIFunction<T, R>(child, obj);
                                break;
                            case "SetterFunction":
                                setterFunction = sI.ConvertToIFunction<Pair<T, R>, bool>(child, obj);
                                break;
                            case "SettableFunction":
                                settableFunction = sI.ConvertToIFunction<T, Bool3>(child, obj);
                                break;
                            case "ValueTypeFunction":
                                valueTypeFunction = sI.ConvertToIFunction<T, IType>(child, obj);
                                break;
                            case "AdditionalInformationWithDictionary":
                                additionalInformationWithDictionary = sI.ConvertToBool(obj);
                                break;
                            case "AdditionalInformationFunctor":
                                additonalInformationFunctorT = sI.ConvertToFunctor<string, object>(child, obj);
                                break;
                            case "SetAdditionalInformationFunctor":
                                // The setter functor for additional information is cast directly
                                // instead of converted, so the child must already evaluate to
                                // exactly that functor type or the cast throws.
                                setAdditionalInformationFunctorT = (Functor<string, object, bool>)obj;
                                break;
                            default:
                                sI.Steerer.Error("GetCreateSimplePropertyCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    var result1 = new SimpleProperty<T, R>();
                    // With the dictionary option only AdditionalInformationFunctor is passed on
                    // and a SetAdditionalInformationFunctor child is not used; without it both
                    // functors are assigned directly, nulls included.
                    if (additionalInformationWithDictionary)
                    {
                        result1.SetAdditionalInformationFunctorsWithDictionary(additonalInformationFunctorT);
                    }
                    else
                    {
                        result1.AdditionalInformationFunctor = additonalInformationFunctorT;
                        result1.SetAdditionalInformationFunctor = setAdditionalInformationFunctorT;
                    }
                    // Order matters: the base property's functions are copied first and each
                    // explicitly given function afterwards replaces its copy. Example:
                    // BaseProperty plus GetterFunction keeps the base setter, settable and
                    // value-type functions but uses the given getter.
                    if (baseProperty != null)
                    {
                        result1.SetFunctionsFromProperty(baseProperty);
                    }
                    if (getterFunction != null)
                    {
                        result1.GetterFunction = getterFunction;
                    }
                    if (setterFunction != null)
                    {
                        result1.SetterFunction = setterFunction;
                    }
                    if (settableFunction != null)
                    {
                        result1.SettableFunction = settableFunction;
                    }
                    if (valueTypeFunction != null)
                    {
                        result1.ValueTypeFunction = valueTypeFunction;
                    }
                    return result1;
                });
            return result;
        }

        /// <summary>
        /// Builds a property that behaves like BaseProperty but computes its value type through a
        /// dispatcher.
        /// </summary>
        public static DocumentedCommand GetCreateWithDispatchedValueFunctionPropertyDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty based IProperty 'BaseProperty' that uses dispatching for its IType");

            result.LongDescription = "Create IProperty that behaves exactly like 'BaseProperty' except for the ValueTypeFunction. The ValueTypeFunction is based on a dispatcher.";

            result.AddRole<IProperty<T, R>>("BaseProperty", "IProperty specifying most of the behavior of the created IProperty", null);
            result.AddRole<Functor<T, Functor<T, IType>, IType>>("DispatchFunctor", "Dispatch functor used to calculate IType", null);
            result.AddArgument<string>("DispatcherName", "Name used to get the DispatchFunctor", null);
            result.AddRole<IFunction<string, object>>("DispatcherArgs", "Args used together with name to determine the DispatcherFunctor", null);

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    Functor<T, Functor<T, IType>, IType> dispatchFunctor = null;
                    string dispatcherName = sI.GetStringAttribute(node, "DispatcherName", null);
                    IFunction<string, object> dispatcherArgs = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        // Unknown roles are ignored without an error report.
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "BaseProperty":
                                baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "DispatchFunctor":
                                // DispatchFunctor is cast directly and throws InvalidCastException
                                // for any other type.
                                dispatchFunctor = (Functor<T, Functor<T, IType>, IType>)obj;
                                break;
                            case "DispatcherName":
                                dispatcherName = sI.ConvertToString(obj);
                                break;
                            case "DispatcherArgs":
                                dispatcherArgs = sI.ConvertToIFunction<string, object>(child, obj);
                                break;
                        }
                    }
                    if (baseProperty == null)
                    {
                        return null;
                    }
                    // An explicit DispatchFunctor takes precedence; otherwise DispatcherName is
                    // required and the dispatcher is generated from it and the optional
                    // DispatcherArgs by ITypeServicePoint.
                    if (dispatchFunctor == null)
                    {
                        if (dispatcherName == null)
                        {
                            return null;
                        }
                        dispatchFunctor = ITypeServicePoint.GenerateRoleBasedDispatcher<T>(dispatcherName, dispatcherArgs);
                    }
                    // Generation can still yield null, and then no property is created.
                    if (dispatchFunctor == null)
                    {
                        return null;
                    }
                    return PropertyCreator.CreateWithDispatchedValueFunction<T, R>(baseProperty, dispatchFunctor);
                });
            return result;
        }

        /// <summary>
        /// Overload without defaults: every functor starts as null unless a child supplies it.
        /// </summary>
        public static DocumentedCommand GetInheritPropertyInterpreterFunction<T, M, R>()
        {
            return GetInheritPropertyInterpreterFunction<T, M, R>(null, null, null);
        }

        /// <summary>
        /// The three default functors seed the parsed values, so a script only needs to name the
        /// ones it wants to replace.
        /// </summary>
        public static DocumentedCommand GetInheritPropertyInterpreterFunction<T, M, R>(
            Functor<T, M, bool> defaultIsValidFunctor,
            Functor<T, M, R> defaultNewValueFunctor,
            Functor<T, M, R> defaultNewInvalidFunctor
            )
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that represents information inherited from a hierarchy");

            result.AddRole<IProperty<T, M>>("BaseProperty", "IProperty that represents the basic information from which is inherited", null);
            result.AddRole<Functor<T, M, bool>>("IsValidFunctor", "Functor used to determine if a value is valid or if the real value has to be inherited", null);
            result.AddRole<IForest<T>>("InheritanceForest", "IForest along which the inheritance takes place", null);
            result.AddRole<Functor<T, M, R>>("NewValueFunctor", "Functor used to calculate a new value based on the value returned by BaseProperty", null);
            result.AddRole<Functor<T, M, R>>("NewInvalidFunctor", "Functor used to ???", null);
            result.AddRole<IEqualityComparer<T>>("EqualityComparer", "IEqualityComparer used to compare elements of " + typeof(T).ToString(), null);

            result.SetReturn<IProperty<T, R>>("IProperty that represents inherited information based on BaseProperty and InheritanceForest", null);
            result.AddIndex("Creation", "IProperty", "Inherit");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, M> baseProperty = null;
                    Functor<T, M, bool> isValidFunctor = defaultIsValidFunctor;
                    IForest<T> parent = null;
                    Functor<T, M, R> newValueFunctor = defaultNewValueFunctor;
                    Functor<T, M, R> newInvalidFunctor = defaultNewInvalidFunctor;
                    IEqualityComparer<T> comparer = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "BaseProperty":
                                baseProperty = sI.ConvertToIProperty<T, M>(child, obj);
                                break;
                            case "IsValidFunctor":
                                // IsValidFunctor accepts either a functor over element and base
                                // value, or anything convertible to a bool functor over M alone,
                                // which is wrapped to ignore the element.
                                isValidFunctor = obj as Functor<T, M, bool>;
                                if (isValidFunctor == null && obj != null)
                                {
                                    Functor<M, bool> isValidFunctor1 = sI.ConvertToFunctorToBool<M>(node, obj);
                                    if (isValidFunctor1 != null)
                                        isValidFunctor = (t, m) => isValidFunctor1(m);
                                }
                                break;
                            case "InheritanceForest":
                                parent = sI.ConvertToIForest<T>(child, obj);
                                break;
                            case "NewValueFunctor":
                                // Both value functors go through ConvertComplex1, which accepts
                                // the same two forms as IsValidFunctor.
                                newValueFunctor = ConvertComplex1<T, M, R>(sI, child, obj);
                                break;
                            case "NewInvalidFunctor":
                                newInvalidFunctor = ConvertComplex1<T, M, R>(sI, child, obj);
                                break;
                            case "EqualityComparer":
                                // `as` leaves comparer null when the child is not an
                                // IEqualityComparer<T>.
                                comparer = obj as IEqualityComparer<T>;
                                break;
                            default:
                                sI.Steerer.Error("GetInheritPropertyInterpreterFunction<T, M, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    // Inputs are not checked here; nulls, including a missing BaseProperty or
                    // InheritanceForest, are passed straight to InheritProperty.
                    return new InheritProperty<T, M, R>(baseProperty, isValidFunctor,
                        parent, newValueFunctor, newInvalidFunctor, comparer);
                });
            return result;
        }

        /// <summary>
        /// Builds an IsLeafProperty that reports whether an element is a leaf of the given forest,
        /// optionally inverted.
        /// </summary>
        public static DocumentedCommand GetIsLeafPropertyInterpreterFunction<T>()
        {
            DocumentedCommand result = new DocumentedCommand("Return IProperty that determines if an element is a leaf element in an IForest");

            result.AddArgument<bool>("Invert", "Invert the created IProperty", null);
            result.AddRole<IForest<T>>("Forest", "Forest used to determine if an element is leaf element", null);

            result.SetReturn<IProperty<T, bool>>("IProperty calculating if an element of Forest is a leaf element", null);
            result.AddIndex("Creation", "IProperty", "IForest", "Leaf");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    bool invert = sI.GetBoolAttribute(node, "Invert", false);
                    IForest<T> forest = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            // An Invert child overrides the attribute.
                            case "Invert":                                
                                invert = sI.ConvertToBool(obj);
                                break;
                            case "Forest":
                                forest = sI.ConvertToIForest<T>(child, obj);
                                break;
                            default:
                                // Any child without a recognized role is also taken as the forest,
                                // so the forest can be given positionally; the last forest-like
                                // child wins.
                                forest = sI.ConvertToIForest<T>(child, obj);
                                break;
                        }
                    }

                    // Without a forest there is nothing to test, so null is returned.
                    if (forest == null)
                    {
                        return null;
                    }

                    return new IsLeafProperty<T>(forest) { Invert = invert };
                });
            return result;
        }

        /// <summary>
        /// Builds a LocalizeProperty from static and dynamic environment names, a localization
        /// property name and extra arguments.
        /// </summary>
        public static DocumentedCommand GetLocalizePropertyInterpreterFunction()
        {
            DocumentedCommand result = new DocumentedCommand("IProperty representing localization of other IProperty");
            result.AddArgument<string>("StaticEnv", "StaticEnv used for localization", null);
            result.AddArgument<string>("DynamicEnv", "DynamicEnv used for localization", null);
            result.AddArgument<string>("LocalizationProp", "Name of localization prop", null);
            result.AddMultiRole<object>("AddArg", "Additional argument for localization", null);

            result.SetReturn<IProperty<object, object>>("IProperty that returns the localized value", null);
            result.AddIndex("Creation", "IProperty", "Localization");

            result.SetFullCommandFunctor((SimpleInterpreter sI, XmlNode node) =>
                {
                    // Defaults are 'LocalizeProperty' for both environments and 'Text' for the
                    // localization property; children with those roles override them.
                    string staticEnv = sI.GetStringAttribute(node, "StaticEnv", "LocalizeProperty");
                    string dynamicEnv = sI.GetStringAttribute(node, "DynamicEnv", "LocalizeProperty");
                    string locProp = sI.GetStringAttribute(node, "LocalizationProp", "Text");

                    // AddArg values are kept in document order in a non-generic list handed to
                    // LocalizeProperty.
                    IList additionalObjects = new List<object>();
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "StaticEnv":
                                staticEnv = sI.ConvertToString(obj);
                                break;
                            case "DynamicEnv":
                                dynamicEnv = sI.ConvertToString(obj);
                                break;
                            case "LocalizationProp":
                                locProp = sI.ConvertToString(obj);
                                break;
                            case "AddArg":
                                additionalObjects.Add(obj);
                                break;
                            default:
                                sI.Steerer.Error("GetLocalizePropertyInterpreterFunction: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }

                    return new LocalizeProperty(staticEnv, dynamicEnv, locProp, additionalObjects);
                });
            return result;
        }

        /// <summary>
        /// Builds an NTupleProperty whose value combines the values of several component
        /// properties.
        /// </summary>
        public static DocumentedCommand GetNTuplePropInterpreterFunction<T, M, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create an NTuple IProperty prop combining many single IProperty");

            result.LongDescription = "Create an IProperty from " + typeof(T).ToString() + " to " + typeof(R).ToString() + "that combines many IProperty from " + typeof(T).ToString() + " to " + typeof(M).ToString() + ". prop actually returns an NTuple over " + typeof(M).ToString() + " where each entry has been calculated by one of the provided IProperty.";

            result.AddPositionalArgument<IProperty<T, M>>("IProperty combined into NTuple", null);

            result.SetReturn<IProperty<T, R>>("IProperty combining the specified IProperty into an NTuple", null);
            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    // Each child, whatever its role, is converted and added in document order;
                    // conversion results are added without a null check.
                    NTupleProperty<T, M, R> result1 = new NTupleProperty<T, M, R>();
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        result1.AddProperty(sI.ConvertToIProperty<T, M>(child, obj));
                    }
                    // Additional information is backed by a new ExtendedDictionary per created
                    // property, whose Apply and Set serve as getter and setter.
                    var dictionary = new ExtendedDictionary<string, object>();
                    result1.AdditionalInformationFunctor = dictionary.Apply;
                    result1.SetAdditionalInformationFunctor = dictionary.Set;
                    return result1;
                });
            return result;
        }

        /// <summary>
        /// Checks immediately whether a property can be set for given elements and reports
        /// any/all/count/per-element results.
        /// </summary>
        public static DocumentedCommand GetIsPropertySettableInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Check if IProperty can be set for some elements");
            result.LongDescription = "";

            result.AddArgument<string>("CheckType", "Type of check to apply ('Any', 'All', 'Count', 'Results')", null);
            result.AddRole<IProperty<T, R>>("Property", "IProperty to set the values for", null);
            result.AddMultiRole<IEnumerable<T>>("Elements", "Add sequence of elements for which to set the value",null);
            result.AddMultiRole<T>("Element", "Add an element for which to set the value", null);
            result.AddArgument<Functor<R, bool>>("CheckValueFunctor", "Functor used to check the value", null);

            result.SetReturn<object>("Return if any/all elements can be set or the number of elements that can be set", null);

            result.AddIndex("IProperty", "Set");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> prop = null;
                    // CheckType defaults to 'Any'.
                    string checkType = sI.GetStringAttribute(node, "CheckType", "Any");

                    // The single-element list is placed into outerElements before any child is
                    // read, so Element children are always visited first, ahead of every Elements
                    // sequence regardless of their position in the XML.
                    List<T> elements = new List<T>();
                    var outerElements = new List<IEnumerable<T>>();
                    outerElements.Add(elements);

                    Functor<R, bool> checkValueF = null;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "CheckType":
                                checkType = sI.ConvertToString(obj);
                                break;
                            case "Property":
                                prop = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "Elements":
                                outerElements.Add(sI.ConvertToIEnumerable<T>(child, obj));
                                break;
                            case "Element":
                                elements.Add((T)obj);
                                break;
                            case "CheckValueFunctor":
                                checkValueF = sI.ConvertToFunctorToBool<R>(child, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetIsPropertySettableInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    // Without a property the command returns false, whatever CheckType asks for.
                    if (prop == null)
                    {
                        return false;
                    }

                    long count = 0;

                    List<bool> settableResults = new List<bool>();

                    // An element counts as settable only when its SettableFunction result reports
                    // IsTrue.
                    Functor<T, bool> settableF = 
                        (t) => prop.SettableFunction.Apply(t).IsTrue;
                    // With CheckValueFunctor the current value must also pass the check; &&
                    // short-circuits, so the getter is not called for elements that are not
                    // settable.
                    if (checkValueF != null)
                    {
                        // settableF1 keeps the previous functor so the new lambda calls it instead
                        // of itself.
                        var settableF1 = settableF;
                        var getValueF = new Functor<T, R>(prop.GetterFunction.Apply);
                        settableF = (t) => settableF1(t) && checkValueF(getValueF(t));
                    }

                    foreach (IEnumerable<T> eN in outerElements)
                    {
                        // Null sequences, such as a failed Elements conversion, are skipped.
                        if (eN != null)
                        {
                            foreach (T t in eN)
                            {
                                // Any and All return as soon as the answer is known, skipping the
                                // remaining elements; Results and Count visit every element.
                                bool isSettable = settableF(t);
                                switch (checkType)
                                {
                                    case "Results":
                                        settableResults.Add(isSettable);
                                        break;
                                    case "Count":
                                        if (isSettable)
                                            ++count;
                                        break;
                                    case "Any":
                                        if (isSettable)
                                            return true;
                                        break;
                                    case "All":
                                        if (!isSettable)
                                            return false;
                                        break;
                                }
                            }
                        }
                    }

                    // Example with elements a, b, c settable as true, false, true: Any returns
                    // true at a, All returns false at b, Count returns 2 and Results returns
                    // [true, false, true]. With no elements Any gives false and All true. Count
                    // and any unrecognized CheckType fall through to the long count, which stays 0
                    // for an unrecognized type.
                    switch (checkType)
                    {
                        case "All":
                            return true;
                        case "Any":
                            return false;
                        case "Results":
                            return settableResults;
                    }

                    return count;
                });

            return result;
        }

        /// <summary>
        /// Writes values for many elements at once inside a single write transaction and returns
        /// one success flag per element.
        /// </summary>
        public static DocumentedCommand GetSetPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Set an arbitrary number of values for an IProperty in one go");

            result.LongDescription = "This commands gets an IProperty Property, a functor Functor from which specifies the intended assignment of values and elements for which the value that Property associates with them has to be changed. The command then changes the association defined by Property in one write transaction.";

            result.AddAttribute<R>("ConstantValue", "Constant value used to specify Functor", null);
            result.AddRole<Functor<T, R>>("Functor", "Functor to calculate value to be associated with an element", null);
            result.AddRole<IProperty<T, R>>("Property", "IProperty to set the values for", null);
            result.AddMultiRole<IEnumerable<T>>("Elements", "Add sequence of elements for which to set the value", null);
            result.AddMultiRole<T>("Element", "Add an element for which to set the value", null);
            result.AddArgument<bool>("CheckSettable", "Check if IProperty is settable for element before setting it", null);

            result.SetReturn<IEnumerable<bool>>("Sequence of bool values indicating the success of setting the values", null);

            result.AddIndex("IProperty", "Transaction");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> prop = null;
                    List<T> elements = new List<T>();
                    var outerElements = new List<IEnumerable<T>>();
                    outerElements.Add(elements);
                    Functor<T, R> functor = null;
                    bool checkSettable = sI.GetBoolAttribute(node, "CheckSettable", false);

                    string constantValueStr;
                    // ConstantValue is parsed through the IType registered for R; if no type is
                    // found or parsing fails, no functor comes from it. A Functor child, read
                    // later, replaces the constant functor.
                    if (sI.HasAttribute(node, "ConstantValue", out constantValueStr))
                    {
                        IType type = ITypeServicePoint.TypeForType(typeof(R));
                        if (type != null)
                        {
                            object valueObj;
                            if (type.TryStringToValue(constantValueStr, out valueObj))
                            {
                                R value = (R)valueObj;
                                functor = (v) => value;
                            }
                        }
                    }

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "Functor":
                                functor = sI.ConvertToFunctor<T, R>(child, obj);
                                break;
                            case "Property":
                                prop = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "Elements":
                                outerElements.Add(sI.ConvertToIEnumerable<T>(child, obj));
                                break;
                            case "Element":
                                elements.Add((T)obj);
                                break;
                            case "CheckSettable":
                                checkSettable = sI.ConvertToBool(obj);
                                break;
                            default:
                                sI.Steerer.Error("GetSetPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    // Both a property and a value functor are required, and the property must
                    // expose a setter; otherwise null is returned.
                    if (prop == null || functor == null)
                    {
                        return null;
                    }
                    var setter = prop.SetterFunction;
                    if (setter == null)
                    {
                        return null;
                    }

                    // By default every element is attempted; CheckSettable adds a per-element test
                    // so elements that are not settable are skipped and reported as false.
                    Functor<T, bool> checkFunctor = (t) => true;

                    if (checkSettable)
                    {
                        checkFunctor = (t) => prop.SettableFunction.Apply(t).IsTrue;
                    }

                    // The property must implement ITransaction, else the cast throws before any
                    // element is set. All sets run inside one write transaction, and finally ends
                    // it even when a setter or functor throws.
                    var ti = ((ITransaction)prop).BeginWriteTransaction();
                    try
                    {
                        List<bool> result1 = new List<bool>();
                        foreach (IEnumerable<T> eN in outerElements)
                        {
                            if (eN != null)
                            {
                                // Results line up one-to-one with the visited elements, Element
                                // children first and then each non-null Elements sequence; each
                                // entry is false from the check or the setter's own bool result.
                                foreach (T t in eN)
                                {
                                    if (!checkFunctor(t))
                                    {
                                        result1.Add(false);
                                    }
                                    else
                                    {
                                        result1.Add(setter.Apply(new Pair<T, R>(t, functor(t))));
                                    }                                    
                                }
                            }
                        }
                        return result1;
                    }
                    finally
                    {
                        prop.EndWriteTransaction(ti);
                    }
                });
            return result;
        }

        /// <summary>
        /// Reads values for many elements at once inside a single read transaction.
        /// </summary>
        public static DocumentedCommand GetApplyPropertyInterpreterFunction<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Get an arbitrary number of values for an IProperty in one go");

            result.LongDescription = "This commands gets an IProperty Property and elements for which the corresponding Property values have to be queried.The command queries all Property values in a single read transaction.";

            result.AddRole<IProperty<T, R>>("Property", "IProperty to get the values for", null);
            result.AddMultiRole<IEnumerable<T>>("Elements", "Add sequence of elements for which to get the values", null);
            result.AddMultiRole<T>("Element", "Add an element for which to get the value", null);
            result.AddArgument<bool>("ReturnFirst", "If true only 1 element, the first is returned", null);

            result.SetReturn<IEnumerable<R>>("Sequence of values or the first value if parameter 'ReturnFirst' is true", null);

            result.AddIndex("IProperty", "Transaction");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> prop = null;
                    List<T> elements = new List<T>();
                    var outerElements = new List<IEnumerable<T>>();
                    outerElements.Add(elements);
                    bool returnFirst = sI.GetBoolAttribute(node, "ReturnFirst", false);

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "Property":
                                prop = sI.ConvertToIProperty<T, R>(child, obj);
                                break;
                            case "Elements":
                                outerElements.Add(sI.ConvertToIEnumerable<T>(child, obj));
                                break;
                            case "Element":
                                elements.Add((T)obj);
                                break;
                            case "ReturnFirst":
                                returnFirst = sI.ConvertToBool(obj);
                                break;
                            default:
                                sI.Steerer.Error("GetApplyPropertyInterpreterFunction<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                    if (prop == null)
                    {
                        return null;
                    }

                    // A property without a getter cannot be read, so null is returned.
                    IFunction<T, R> f = prop.GetterFunction;
                    if (f == null)
                    {
                        return null;
                    }

                    // As with SetProperty, the property must implement ITransaction; finally ends
                    // the read transaction even when the getter throws.
                    var ti = ((ITransaction)prop).BeginReadTransaction();
                    try
                    {
                        List<R> result1 = new List<R>();
                        foreach (IEnumerable<T> eN in outerElements)
                        {
                            if (eN != null)
                            {
                                // The getter is applied to each whole sequence in one call and all
                                // returned values are appended in order.
                                result1.AddRange(f.Apply(eN));
                            }                            
                        }
                        // ReturnFirst returns a single value instead of a list: the entry at index
                        // 0, with default(R) passed as the fallback when no element was supplied.
                        if (returnFirst)
                        {
                            return CompareEnumerables.AccessIndex<R>(result1, 0, default(R));
                        }
                        return result1;
                    }
                    finally
                    {
                        prop.EndReadTransaction(ti);
                    }
                });
            return result;
        }

        /// <summary>
        /// Shorthand where the base property has the same element and value types as the pair it is
        /// applied to.
        /// </summary>
        public static DocumentedCommand GetBypassPropertyInterpreterFunction<T, R>()
        {
            return GetBypassPropertyInterpreterFunction<T, R, T, R>();
        }

        /// <summary>
        /// Builds a BypassProperty over pairs; the long description states how the base value and
        /// the pair's second entry are chosen.
        /// </summary>
        public static DocumentedCommand GetBypassPropertyInterpreterFunction<T, R, T1, R1>()
        {
            DocumentedCommand result = new DocumentedCommand("Create a BypassProperty");

            result.LongDescription = "For a pair p first v = BaseProperty(p.First) is calculated. If v == default(R1) then p.Second is returned, otherwise (R)v is returned.";

            result.AddRole<IProperty<T1, R1>>("BaseProperty", "IProperty that does the basic calculations", null);

            result.SetReturn<IProperty<Pair<T, R>, R>>("IProperty that applies BaseProperty to the first entry and if this returns null return the second entry", null);
            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T1, R1> baseProperty = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        if ("BaseProperty" == sI.GetRoleAttribute(child))
                        {
                            baseProperty = sI.ConvertToIProperty<T1, R1>(child, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetBypassPropertyInterpreterFunction<T, R, T1, R1>: Unexpected child role", sI.GetRoleAttribute(child), child);
                        }
                    }
                    // The base property is passed without a null check, so a missing BaseProperty
                    // child reaches the constructor as null.
                    return new BypassProperty<T, R, T1, R1>(baseProperty);
                });
            
            return result;
        }

        /// <summary>
        /// Builds a property that appends the base property's own type information, as text, to its
        /// result via PropertyCreator.
        /// </summary>
        public static DocumentedCommand GetConcatTypeToStringPropertyDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create IProperty that the ValueToString conversion of its own type to its result");

            result.AddRole<IProperty<T, R>>("BaseProperty", "IProperty to which its own type is concatenated", null);

            result.SetReturn<IProperty<T, object>>("Concatenation of BaseProperty with type information of BaseProperty", null);

            result.AddIndex("Creation", "IProperty", "Concatenation");

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IProperty<T, R> baseProperty = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        if ("BaseProperty" == sI.GetRoleAttribute(child))
                        {
                            baseProperty = sI.ConvertToIProperty<T, R>(child, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetConcatTypeToStringPropertyDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                        }
                    }
                    // A missing or unconvertible BaseProperty child yields null.
                    if (baseProperty == null)
                    {
                        return null;
                    }
                    return PropertyCreator.ConcatTypeToStringProperty<T, R>(baseProperty);
                });
            return result;
        }

        /// <summary>
        /// Builds a SimpleProperty whose getter returns the same value for every element.
        /// </summary>
        public static DocumentedCommand GetCreateConstantPropertyDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create a Property returning a constant value.");

            result.AddRole<object>("Value", "The constant value to be returned by the property.", string.Empty);
            result.SetReturn<SimpleProperty<T, R>>("New Property instance.", null);
            result.AddIndex("Creation", "IProperty");

            result.SetFullCommandFunctor((sI, node) =>
            {
                object value = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Only Value children are interpreted; others are reported without being
                    // evaluated. With several Value children the last wins, and with none the
                    // value stays null.
                    if ("Value" == sI.GetRoleAttribute(child))
                    {
                        value = sI.Interpret(child);
                    }
                    else
                    {
                        sI.Steerer.Error("GetCreateConstantPropertyDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                    }
                }

                var result1 = new SimpleProperty<T, R>();
                // The cast to R runs on every read, not at creation, so a wrong type only shows
                // when the property is read; a null value with a value-type R throws
                // NullReferenceException on unboxing.
                result1.SetGetterFunction(new Functor<T, R>((o) => (R)value));
                
                return result1;
            });
            return result;
        }

        /// <summary>
        /// Builds a property whose value for an element is the given property's settable result for
        /// that element.
        /// </summary>
        private static DocumentedCommand GetCreateIsPropertySettablePropertyDocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create a Property representing a properties settable function.");

            result.AddRole<object>("Property", "The property to get the settable function.", string.Empty);
            result.SetReturn<SimpleProperty<T, R>>("New Property instance representing the properties settable function.", null);
            result.AddIndex("Creation", "IProperty", "Settable", "Bool3");

            result.SetFullCommandFunctor((sI, node) =>
            {
                IProperty<T, R> property = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if ("Property" == sI.GetRoleAttribute(child))
                    {
                        // `as` leaves property null when the child is not an IProperty<T,R>.
                        property = sI.Interpret(child) as IProperty<T, R>;
                    }
                    else
                    {
                        sI.Steerer.Error("GetCreateIsPropertySettablePropertyDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                    }
                }

                var result1 = new SimpleProperty<T, object>();
                // property is dereferenced at call time, so the getter throws
                // NullReferenceException if no usable Property child was given; each result is
                // boxed as object.
                result1.SetGetterFunction(new Functor<T, object>((T o) => property.SettableFunction.Apply(o)));
                
                return result1;
            });
            return result;
        }

        /// <summary>
        /// Builds a property from a forest, with functors converting the forest's enumerable to and
        /// from the property value.
        /// </summary>
        public static DocumentedCommand GetCreateForestProperty1DocumentedCommand<T, R>()
        {
            DocumentedCommand result = new DocumentedCommand("Create an IProperty that converts an IForest to an IProperty");
            result.AddRole<IForest<T>>("Forest", "IForest to convert to IProperty", null);
            result.AddArgument<Functor<IEnumerable<T>, R>>("FromEnumerableFunctor", "Functor used to convert the IEnumerable returned by the forest to the value returned by the IProperty", null);
            result.AddRole<Functor<T, IEnumerable<T>, bool>>("SetterFunctor", "Functor used to implement setter of IProperty", null);
            result.AddRole<Functor<T, IType>>("ValueTypeFunctor", "Functor used to calculate the value type", null);
            result.AddRole<Functor<R, IEnumerable<T>>>("ToEnumerableFunctor", "Functor used to convert value back to IEnumerable", null);

            result.SetFullCommandFunctor((sI, node) =>
                {
                    IForest<T> forest = null;
                    Functor<IEnumerable<T>, R> fromEnumerableFunctor = null;
                    // The attribute names a built-in converter: 'Cast' treats the enumerable
                    // itself as the value, cast through object, and 'First' takes its first
                    // element, or default(T) when empty, cast to R. Other strings leave it unset,
                    // and a FromEnumerableFunctor child replaces either choice.
                    string fromEnumerableFunctorString = sI.GetStringAttribute(node, "FromEnumerableFunctor", null);
                    if (fromEnumerableFunctorString != null)
                    {
                        switch (fromEnumerableFunctorString)
                        {
                            case ("Cast"):
                                fromEnumerableFunctor = (eN) => (R)(object)eN;
                                break;
                            case ("First"):
                                fromEnumerableFunctor = (eN) => (R)(object)CompareEnumerables.AccessIndex<T>(eN, 0, default(T));
                                break;
                        }
                    }
                    Functor<T, IEnumerable<T>, bool> setterFunctor = null;
                    Functor<T, IType> valueTypeFunctor = null;
                    Functor<R, IEnumerable<T>> toEnumerableFunctor = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        object obj = sI.Interpret(child);
                        switch (sI.GetRoleAttribute(child))
                        {
                            case "Forest":
                                forest = sI.ConvertToIForest<T>(child, obj);
                                break;
                            case "FromEnumerableFunctor":
                                fromEnumerableFunctor = sI.ConvertToFunctor<IEnumerable<T>, R>(child, obj);
                                break;
                            case "SetterFunctor":
                                // `as` leaves setterFunctor null when the child has any other
                                // type.
                                setterFunctor = obj as Functor<T, IEnumerable<T>, bool>;
                                break;
                            case "ValueTypeFunctor":
                                valueTypeFunctor = sI.ConvertToFunctor<T, IType>(child, obj);
                                break;
                            case "ToEnumerableFunctor":
                                toEnumerableFunctor = sI.ConvertToFunctor<R, IEnumerable<T>>(child, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetCreateForestProperty1DocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }

                    // The fallback converter is the same as 'Cast'.
                    if (fromEnumerableFunctor == null)
                    {
                        fromEnumerableFunctor = (eN) => (R)(object)eN;
                    }

                    // The forest and the optional functors are passed on without null checks.
                    return PropertyCreator.ForestProperty1(forest, fromEnumerableFunctor, setterFunctor, valueTypeFunctor, toEnumerableFunctor);
                });

            return result;
        }

        /// <summary>
        /// Declares the documentation entries shared by both fold commands so their role lists stay
        /// identical; parsing of these roles lives in ExtractFoldArguments.
        /// </summary>
        private static void AddFoldPropertyArguments<T, T1, R, R1>(DocumentedCommand dC)
        {
            dC.AddRole<IProperty<T1, R1>>("FoldedProperty", "Property to be folded", null);

            dC.AddRole<FunctorR<object, IType, R1, bool>>("AddToAccumulatorFunctor", "Functor used to add a value to the accumulator", null);
            dC.AddRole<FunctorR<object, IType, R1, bool>>("AddToTypeAccumulatorFunctor", "Functor used to add a value to the accumulator for the IType", null);

            dC.AddRole<Functor<IType, R1, object>>("CreateAccumulatorFunctor", "Functor used to create initial state of accumulator", null);
            dC.AddRole<Functor<IType, R1, object>>("CreateTypeAccumulatorFunctor", "Functor used to create initial state of accumulator for the IType", null);

            dC.AddRole<R>("ExceptionValue", "Value to return when an exception has occurred", null);

            dC.AddRole<Functor<object, R>>("ExtractFromAccumulatorFunctor", "Functor used to extract final value from accumulator", null);
            dC.AddRole<Functor<object, IType>>("ExtractFromTypeAccumulatorFunctor", "Functor used to extract IType from accumulator for ITypes", null);
        }

        /// <summary>
        /// Parses the shared fold roles into out parameters and hands every other role to
        /// additionalArgumentsGetter, which may store extra values in the supplied dictionary.
        /// </summary>
        private static IDictionary<string, object> ExtractFoldArguments<T, T1, R, R1>
            (SimpleInterpreter sI,
            XmlNode node,
            out IProperty<T1, R1> foldedProperty,
            out FunctorR<object, IType, R1, bool> addToAccumulatorFunctor,
            out FunctorR<object, IType, R1, bool> addToTypeAccumulatorFunctor,
            out Functor<IType, R1, object> createAccumulatorFunctor,
            out Functor<IType, R1, object> createTypeAccumulatorFunctor,
            out R exceptionValue,
            out Functor<object, R> extractFromAccumulatorFunctor,
            out Functor<object, IType> extractFromTypeAccumulatorFunctor,
            Functor<string, XmlNode, object, IDictionary<string, object>, bool> additionalArgumentsGetter,
            IDictionary<string, object> additionalArgumentsDictionary
            )
        {
            // Every out value is reset first, so roles not present in the XML come back as null or
            // default(R).
            foldedProperty = null;
            addToAccumulatorFunctor = null;
            addToTypeAccumulatorFunctor = null;
            createAccumulatorFunctor = null;
            createTypeAccumulatorFunctor = null;
            exceptionValue = default(R);
            extractFromAccumulatorFunctor = null;
            extractFromTypeAccumulatorFunctor = null;

            foreach (XmlNode child in node.ChildNodes)
            {
                object obj = sI.Interpret(child);
                string role = sI.GetRoleAttribute(child);
                switch (role)
                {
                    case "FoldedProperty":
                        foldedProperty = sI.ConvertToIProperty<T1, R1>(child, obj);
                        break;
                    case "AddToAccumulatorFunctor":
                        // Both accumulator adders are cast directly and throw InvalidCastException
                        // unless the child evaluates to exactly that FunctorR type.
                        addToAccumulatorFunctor = (FunctorR<object, IType, R1, bool>)obj;
                        break;
                    case "AddToTypeAccumulatorFunctor":
                        addToTypeAccumulatorFunctor = (FunctorR<object, IType, R1, bool>)obj;
                        break;
                    case "CreateAccumulatorFunctor":
                        createAccumulatorFunctor = sI.ConvertToFunctor<IType, R1, object>(child, obj);
                        break;
                    case "CreateTypeAccumulatorFunctor":
                        createTypeAccumulatorFunctor = sI.ConvertToFunctor<IType, R1, object>(child, obj);
                        break;
                    case "ExceptionValue":
                        exceptionValue = (R)obj;
                        break;
                    case "ExtractFromAccumulatorFunctor":
                        extractFromAccumulatorFunctor = sI.ConvertToFunctor<object, R>(child, obj);
                        break;
                    case "ExtractFromTypeAccumulatorFunctor":
                        extractFromTypeAccumulatorFunctor = sI.ConvertToFunctor<object, IType>(child, obj);
                        break;
                    default:
                        // Roles outside the shared set go to additionalArgumentsGetter, which
                        // returns true when it accepted the role; only roles it rejects, or every
                        // extra role when no getter is given, are reported.
                        if (additionalArgumentsGetter == null || !additionalArgumentsGetter(role, child, obj, additionalArgumentsDictionary))
                        {
                            sI.Steerer.Error("UnknownArgumentForXmlCommand", role, child);
                        }
                        break;
                }
            }
            // Returns the same dictionary it was given, so callers can read the extra values
            // through either reference.
            return additionalArgumentsDictionary;
        }

        /// <summary>
        /// Builds a FoldProperty that extracts a sequence of inner elements from each element and
        /// folds the folded property's values over them.
        /// </summary>
        public static DocumentedCommand GetCreateFoldPropertyDocumentedCommand<T, T1, R, R1>()
        {
            // This key must match the one the extra-role getter writes, because the extractor is
            // read back from the dictionary under it.
            var valueExtractorFunctorName = "ValueExtractorFunctor";
            DocumentedCommand result = new DocumentedCommand("Create FoldProperty instance");

            result.AddRole<Functor<T, IEnumerable<T1>>>("ValueExtractorFunctor", "Functor used to extract the elements to fold", null);
            AddFoldPropertyArguments<T, T1, R, R1>(result);
            
            result.SetFullCommandFunctor((sI, node) =>
                {
                    Functor<string, XmlNode, object, IDictionary<string, object>, bool> additionalArgumentsGetter = (role, child, v, dictionary) =>
                        {
                            if ("ValueExtractorFunctor" == role)
                            {
                                dictionary["ValueExtractorFunctor"] = sI.ConvertToFunctor<T, IEnumerable<T1>>(child, v);
                                return true;
                            }
                            return false;
                        };
                    IDictionary<string, object> args = new Dictionary<string, object>();
                    // The default extractor is stored before parsing, so a ValueExtractorFunctor
                    // child simply overwrites it; without one each element is cast to
                    // IEnumerable<T1> through object.
                    Functor<T, IEnumerable<T1>> defaultValueExtractor = (t) => 
                        (IEnumerable<T1>)(object)t;
                    args["ValueExtractorFunctor"] = defaultValueExtractor;

                    IProperty<T1, R1> foldedProperty;
                    FunctorR<object, IType, R1, bool> addToAccumulatorFunctor;
                    FunctorR<object, IType, R1, bool> addToTypeAccumulatorFunctor;
                    Functor<IType, R1, object> createAccumulatorFunctor; 
                    Functor<IType, R1, object> createTypeAccumulatorFunctor;
                    R exceptionValue;
                    Functor<object, R> extractFromAccumulatorFunctor;
                    Functor<object, IType> extractFromTypeAccumulatorFunctor;

                    ExtractFoldArguments<T, T1, R, R1>(sI, node, out foldedProperty,
                        out addToAccumulatorFunctor, out addToTypeAccumulatorFunctor,
                        out createAccumulatorFunctor, out createTypeAccumulatorFunctor,
                        out exceptionValue, out extractFromAccumulatorFunctor, out extractFromTypeAccumulatorFunctor,
                        additionalArgumentsGetter, args);

                    // If the child's conversion yielded null, null was stored and reaches
                    // FoldProperty as the extractor.
                    Functor<T, IEnumerable<T1>> valueExtractorFunctor = (Functor<T, IEnumerable<T1>>)args[valueExtractorFunctorName];
                    return new FoldProperty<T, T1, R, R1>(foldedProperty, valueExtractorFunctor)
                    {
                        AddToAccumulatorFunctor = addToAccumulatorFunctor,
                        AddToTypeAccumulatorFunctor = addToTypeAccumulatorFunctor,
                        CreateAccumulatorFunctor = createAccumulatorFunctor,
                        CreateTypeAccumulatorFunctor = createTypeAccumulatorFunctor,
                        ExceptionValue = exceptionValue,
                        ExtractFromAccumulatorFunctor = extractFromAccumulatorFunctor,
                        ExtractFromTypeAccumulatorFunctor = extractFromTypeAccumulatorFunctor
                    };
                });
            
            return result;
        }

        /// <summary>
        /// Builds a FoldInternallyProperty where a property, not a functor, supplies the inner
        /// elements to fold.
        /// </summary>
        public static DocumentedCommand GetCreateFoldInternallyPropertyDocumentedCommand<T, T1, R, R1>()
        {
            var foldedElementsPropertyName = "FoldedElementsProperty";

            DocumentedCommand result = new DocumentedCommand("Create FoldProperty instance");

            AddFoldPropertyArguments<T, T1, R, R1>(result);

            result.SetFullCommandFunctor((sI, node) =>
                {
                    Functor<string, XmlNode, object, IDictionary<string, object>, bool> additionalArgumentsGetter = (role, child, v, dictionary) =>
                        {
                            if ("FoldedElementsProperty" == role)
                            {
                                dictionary["FoldedElementsProperty"] = sI.ConvertToIProperty<T, IEnumerable<T1>>(child, v);
                                return true;
                            }
                            return false;
                        };

                    // No default is stored, so the FoldedElementsProperty child is required:
                    // reading the dictionary by that key throws KeyNotFoundException when it was
                    // never stored.
                    IDictionary<string, object> args = new Dictionary<string, object>();

                    IProperty<T1, R1> foldedProperty;
                    FunctorR<object, IType, R1, bool> addToAccumulatorFunctor;
                    FunctorR<object, IType, R1, bool> addToTypeAccumulatorFunctor;
                    Functor<IType, R1, object> createAccumulatorFunctor;
                    Functor<IType, R1, object> createTypeAccumulatorFunctor;
                    R exceptionValue;
                    Functor<object, R> extractFromAccumulatorFunctor;
                    Functor<object, IType> extractFromTypeAccumulatorFunctor;

                    ExtractFoldArguments<T, T1, R, R1>(sI, node, out foldedProperty,
                        out addToAccumulatorFunctor, out addToTypeAccumulatorFunctor,
                        out createAccumulatorFunctor, out createTypeAccumulatorFunctor,
                        out exceptionValue, out extractFromAccumulatorFunctor, out extractFromTypeAccumulatorFunctor,
                        additionalArgumentsGetter, args);

                    IProperty<T, IEnumerable<T1>> valueExtractorProperty = (IProperty<T, IEnumerable<T1>>)
                        args[foldedElementsPropertyName];
                    // The elements property is the first constructor argument and the folded
                    // property the second, the reverse of FoldProperty's order.
                    return new FoldInternallyProperty<T, T1, R, R1>(valueExtractorProperty, foldedProperty)
                        {
                            AddToAccumulatorFunctor = addToAccumulatorFunctor,
                            AddToTypeAccumulatorFunctor = addToTypeAccumulatorFunctor,
                            CreateAccumulatorFunctor = createAccumulatorFunctor,
                            CreateTypeAccumulatorFunctor = createTypeAccumulatorFunctor,
                            ExceptionValue = exceptionValue,
                            ExtractFromAccumulatorFunctor = extractFromAccumulatorFunctor,
                            ExtractFromTypeAccumulatorFunctor = extractFromTypeAccumulatorFunctor
                        };
                });

            return result;
        }

        /// <summary>
        /// Accepts a functor over element and value directly; otherwise tries a one-argument
        /// functor over the value and wraps it to ignore the element. Example: a child yielding m
        /// =&gt; m + 1 becomes (t, m) =&gt; m + 1. Returns null when neither form fits.
        /// </summary>
        private static Functor<T, M, R> ConvertComplex1<T, M, R>(
            SimpleInterpreter sI, 
            XmlNode node,
            object obj)
        {
            Functor<T, M, R> complex = obj as Functor<T, M, R>;
            if (complex != null)
            {
                return complex;
            }

            Functor<M, R> complex1 = sI.ConvertToFunctor<M, R>(node, obj);
            if (complex1 != null)
            {
                return (t, m) => complex1(m);
            }
            else
            {
                return null;
            }
        }
    }
}
