namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System.Collections.Generic;

    /// <summary>
    /// Implemented by every generated type: its properties by name.
    /// </summary>
    public interface IPropertyObject
    {
        IDictionary<string, IPropertyValue> Properties { get; }
    }
}
