namespace torneTec.SetupGen.PackageDB.Interfaces
{
    /// <summary>
    /// Read-only view of a relation from a package to a child package.
    /// </summary>
    public interface IPackageRelationReadonly
    {
        PackageReadonly DestinationPackage { get; }

        bool IsRequired { get; }

        bool IsForbidden { get; }

        bool IsOptional { get; }

        string UseDependencyExpression { get; }
    }
}
