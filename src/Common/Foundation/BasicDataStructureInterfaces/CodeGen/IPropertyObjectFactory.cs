namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System;

    /// <summary>
    /// Creates property builders with the options set here and instances of types already built.
    /// </summary>
    public interface IPropertyObjectFactory
    {
        IPropertyBuilder CreateBuilder(string typeName);
        IPropertyBuilder CreateBuilder(string typeName, Type baseClass, params Type[] baseClassCtorArgs);
        bool TryGetTypeFromCache(string typeName, out Type type);
        IPropertyObject CreateInstanceFromCache(string typeName, params object[] args);
        bool SupportPropertyNotifyChanged { get; set; }
        bool CustomEventRaiser { get; set; }
        bool ThrowException { get; set; }
        bool SupportExceptionHandler { get; set; }
    }
}
