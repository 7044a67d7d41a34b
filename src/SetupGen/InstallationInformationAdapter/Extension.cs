using torneTec.SessionManager.Interfaces;

namespace torneTec.SetupGen.InstallationInformationAdapter
{
  /// <summary>
  /// An <see cref="Extension"/> installed by an MSI belonging to an InstallationSet.
  /// </summary>
  public class Extension
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Extension"/> class.
    /// </summary>
    /// <param name="sessionManagerExtension">The Session Manager extension.</param>
    public Extension(IProductExtension sessionManagerExtension)
    {
      // Kind, Version and IssueId are read through IExtension, so every IProductExtension passed
      // in must also implement it, or the cast throws InvalidCastException.
      this.Kind = ((IExtension)sessionManagerExtension).Kind.ToString();
      this.Version = ((IExtension)sessionManagerExtension).Version;
      this.IssueId = ((IExtension)sessionManagerExtension).IssueId;
      this.MajorVersion = sessionManagerExtension.MajorVersion;
      this.MinorVersion = sessionManagerExtension.MinorVersion;
      this.MaintenanceVersion = sessionManagerExtension.MaintenanceVersion;
      this.BuildVersion = sessionManagerExtension.BuildVersion;
      this.HotFixLevel = sessionManagerExtension.HotfixLevel;
    }

    /// <summary>
    /// Gets or sets the kind.
    /// </summary>
    public string Kind { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets the issue Id.
    /// </summary>
    public string IssueId { get; set; }

    /// <summary>
    /// Gets or sets the major version.
    /// </summary>
    public int MajorVersion { get; set; }

    /// <summary>
    /// Gets or sets the minor version.
    /// </summary>
    public int MinorVersion { get; set; }

    /// <summary>
    /// Gets or sets the maintenance version.
    /// </summary>
    public int MaintenanceVersion { get; set; }

    /// <summary>
    /// Gets or sets the build version.
    /// </summary>
    public int BuildVersion { get; set; }

    /// <summary>
    /// Gets or sets the hot fix level.
    /// </summary>
    public int HotFixLevel { get; set; }
  }
}
