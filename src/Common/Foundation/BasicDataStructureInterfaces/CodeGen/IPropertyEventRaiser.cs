namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    /// <summary>
    /// Lets callers raise PropertyChanged of a generated type.
    /// </summary>
    public interface IPropertyEventRaiser
    {
        void RaisePropertyChanged(string propertyName);
    }
}
