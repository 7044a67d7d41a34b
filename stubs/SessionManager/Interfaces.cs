// Stand-in for the Session Manager's public interfaces (another program of the product family,
// not part of this tree): only the members that InstallationInformationAdapter reads.
using System.Collections.Generic;

namespace torneTec.SessionManager.Interfaces
{
  public interface ISessionManager
  {
    void Initialize();

    IEnumerable<IInstallationSet> InstallationSets { get; }
  }

  public interface IInstallationSet
  {
    string GUID { get; }
    string RootDirectory { get; }
    string Version { get; }
    string DisplayName { get; }
    string Release { get; }
    string SetupBuildNumber { get; }
    int MajorVersion { get; }
    int MinorVersion { get; }
    int MaintenanceVersion { get; }
    int BuildVersion { get; }
    bool IsActive { get; }
    IEnumerable<IProduct> Products { get; }
  }

  public interface IProduct
  {
    string RootDirectory { get; }
    string UniqueName { get; }
    string DisplayName { get; }
    string Version { get; }
    int MajorVersion { get; }
    int MinorVersion { get; }
    int MaintenanceVersion { get; }
    int BuildVersion { get; }
    IEnumerable<IProductExtension> ProductExtensions { get; }
  }

  public interface IProductExtension
  {
    int MajorVersion { get; }
    int MinorVersion { get; }
    int MaintenanceVersion { get; }
    int BuildVersion { get; }
    int HotfixLevel { get; }
  }

  public interface IExtension
  {
    object Kind { get; }
    string Version { get; }
    string IssueId { get; }
  }
}
