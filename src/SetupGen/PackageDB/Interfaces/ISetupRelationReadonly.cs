namespace torneTec.SetupGen.PackageDB.Interfaces
{
    /// <summary>
    /// Read-only view of a relation from a package to a setup.
    /// </summary>
    public interface ISetupRelationReadonly
    {
        string DestinationPackage { get; }
    }
}
