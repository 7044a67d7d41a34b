using System;
using System.Collections.Generic;

namespace torneTec.SetupGen.InstallationInformationAdapter
{
  using torneTec.SessionManager.Interfaces;

  /// <summary>
  /// An installed InstallationSet with its <see cref="Product"/>s.
  /// </summary>
  public class InstallationSet
  {
    /// <summary>
    /// Gets the root directory.
    /// </summary>
    public string RootDirectory { get; private set; }

    /// <summary>
    /// Gets the version string.
    /// </summary>
    public string Version { get; private set; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName { get; private set; }

    /// <summary>
    /// Gets the GUID.
    /// </summary>
    public string Guid { get; private set; }

    /// <summary>
    /// Gets the release.
    /// </summary>
    public string Release { get; private set; }

    /// <summary>
    /// Gets the setup build number.
    /// </summary>
    public string SetupBuildNumber { get; private set; }

    /// <summary>
    /// Gets the <see cref="Product"/>s.
    /// </summary>
    public IList<Product> Products { get; private set; }

    /// <summary>
    /// Gets or sets major version.
    /// </summary>
    public int MajorVersion { get; set; }

    /// <summary>
    /// Gets or sets minor version.
    /// </summary>
    public int MinorVersion { get; set; }

    /// <summary>
    /// Gets or sets maintenance version.
    /// </summary>
    public int MaintenanceVersion { get; set; }

    /// <summary>
    /// Gets or sets build version.
    /// </summary>
    public int BuildVersion { get; set; }

    /// <summary>
    /// Gets or sets whether the InstallationSet is active.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="InstallationSet"/> class.
    /// </summary>
    /// <param name="sessionManagerInstallationSet">The Session Manager InstallationSet.</param>
    public InstallationSet(IInstallationSet sessionManagerInstallationSet)
    {
      // Each set copies its data and Products once at construction; later changes in the session
      // manager are not reflected.
      this.Products = new List<Product>();

      this.RootDirectory = sessionManagerInstallationSet.RootDirectory;
      this.Version = sessionManagerInstallationSet.Version;
      this.DisplayName = sessionManagerInstallationSet.DisplayName;
      this.Guid = sessionManagerInstallationSet.GUID;
      this.Release = sessionManagerInstallationSet.Release;
      this.SetupBuildNumber = sessionManagerInstallationSet.SetupBuildNumber;
      this.MajorVersion = sessionManagerInstallationSet.MajorVersion;
      this.MinorVersion = sessionManagerInstallationSet.MinorVersion;
      this.MaintenanceVersion = sessionManagerInstallationSet.MaintenanceVersion;
      this.BuildVersion = sessionManagerInstallationSet.BuildVersion;
      this.IsActive = sessionManagerInstallationSet.IsActive;
      // Products are wrapped in the order the session manager returns them.
      foreach (IProduct sessionManagerProd in sessionManagerInstallationSet.Products)
      {
        Product product = new Product(sessionManagerProd);
        this.Products.Add(product);
      }
    }
  }

  /// <summary>
  /// A <see cref="Product"/> installed by a single InstallationSet MSI.
  /// </summary>
  public class Product
  {
    /// <summary>
    /// Gets or sets the root directory.
    /// </summary>
    public string RootDirectory { get; set; }

    /// <summary>
    /// Gets or sets unique product name consisting of product group name and product name.
    /// </summary>
    public string UniqueName { get; set; }

    /// <summary>
    /// Gets or sets display name.
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets version string.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Gets or sets major version.
    /// </summary>
    public int MajorVersion { get; set; }

    /// <summary>
    /// Gets or sets minor version.
    /// </summary>
    public int MinorVersion { get; set; }

    /// <summary>
    /// Gets or sets maintenance version.
    /// </summary>
    public int MaintenanceVersion { get; set; }

    /// <summary>
    /// Gets or sets build version.
    /// </summary>
    public int BuildVersion { get; set; }

    /// <summary>
    /// Gets or sets the product <see cref="Extension"/>s.
    /// </summary>
    public IList<Extension> Extensions { get; set; }


    /// <summary>
    /// Initializes a new instance of the <see cref="Product"/> class.
    /// </summary>
    /// <param name="sessionManagerProd">The Session Manager product.</param>
    public Product(IProduct sessionManagerProd)
    {
      this.Extensions = new List<Extension>();

      this.RootDirectory = sessionManagerProd.RootDirectory;
      this.UniqueName = sessionManagerProd.UniqueName;
      this.DisplayName = sessionManagerProd.DisplayName;
      this.Version = sessionManagerProd.Version;
      this.MajorVersion = sessionManagerProd.MajorVersion;
      this.MinorVersion = sessionManagerProd.MinorVersion;
      this.MaintenanceVersion = sessionManagerProd.MaintenanceVersion;
      this.BuildVersion = sessionManagerProd.BuildVersion;
      // Extensions are copied once, in the order the session manager returns them.
      foreach (IProductExtension pe in sessionManagerProd.ProductExtensions)
      {
        Extension extension = new Extension(pe);
        this.Extensions.Add(extension);
      }
    }
  }
}
