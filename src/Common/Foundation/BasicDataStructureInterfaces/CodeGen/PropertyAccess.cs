namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    /// <summary>
    /// Accessors a generated property gets.
    /// </summary>
    public enum PropertyAccess
    {
        ReadOnly,
        WriteOnly,
        ReadWrite
    }
}
