namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    /// <summary>
    /// Getter and setter behind one generated property; the first argument is the property object.
    /// </summary>
    public interface IPropertyValue
    {
        Functor<object, object> Getter { get; set; }
        VoidFunctor<object, object> Setter { get; set; }
    }
}
