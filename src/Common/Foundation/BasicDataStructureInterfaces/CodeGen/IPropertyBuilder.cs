/*
 * Builder contract for one generated type. Callers add properties, interface implementations and
 * attributes, and CreateType or CreateInstance then produces the type or an IPropertyObject whose
 * Properties hold the getter and setter behind each property.
 */
namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines one run-time type whose properties read and write through <see cref="Properties"/>.
    /// </summary>
    public interface IPropertyBuilder
    {
        string AddGetterProperty(string name, Type type, params AttributeInfo[] attributes);
        string AddSetterProperty(string name, Type type, params AttributeInfo[] attributes);
        string AddGetterSetterProperty(string name, Type type, params AttributeInfo[] attributes);
        IEnumerable<KeyValuePair<string, Type>> ImplementInterfaces(params Type[] interfaces);
        void AddAttributes(params AttributeInfo[] attributes);
        IDictionary<string, IPropertyValue> Properties { get; }
        Functor<Type, IList<string>> InterfaceAttributeResolver { get; set; }
        /// <summary>
        /// Called for each attribute with the property name and the attribute type; returning false
        /// drops the attribute, and the ref argument may carry a replacement.
        /// </summary>
        AttributeFilter AttributeFilter { get; set; }
        Functor<string, IEnumerable<AttributeInfo>> AttributeExtender { get; set; }
        Type CreateType();
        IPropertyObject CreateInstance(params object[] args);
        string TypeName { get; }
    }
}
