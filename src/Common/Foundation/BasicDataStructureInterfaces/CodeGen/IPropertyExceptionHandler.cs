namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System;

    /// <summary>
    /// Handlers a generated type calls when a getter (object, property name, exception) or a setter
    /// (object, property name, value, exception) throws.
    /// </summary>
    public interface IPropertyExceptionHandler
    {
        VoidFunctor<object, string, Exception> GetterExceptionHandler { get; set; }
        VoidFunctor<object, string, object, Exception> SetterExceptionHandler { get; set; }
    }
}
