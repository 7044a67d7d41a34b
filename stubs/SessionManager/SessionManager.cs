// Stand-in for the Session Manager (another program of the product family, not part of this tree),
// with only the members that InstallationInformationAdapter reads. It reports what is installed on
// this machine: every installation set is a main ARP entry (HKLM\SOFTWARE\Microsoft\Windows\
// CurrentVersion\Uninstall\{GUID} carrying torneTecCreated); GUID (the key name without braces),
// RootDirectory (InstallLocation), Version (DisplayVersion, its fourth part also the setup build
// number), Release (ReleaseVersion) and DisplayName come from that entry, IsActive is the absence of
// its InactiveInstance value, and the products with their extensions come from
// <InstallLocation>/Setup/SetupInfo.xml as the product's setup writes it (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using torneTec.SessionManager.Interfaces;

namespace torneTec.SessionManager
{
  public static class SessionManagerFactory
  {
    public static ISessionManager CreateInstance()
    {
      return new SessionManager();
    }
  }

  internal class SessionManager : ISessionManager
  {
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    private static readonly Regex MainKeyName = new Regex(@"^\{[0-9A-Fa-f]{8}(-[0-9A-Fa-f]{4}){3}-[0-9A-Fa-f]{12}\}$");

    private readonly List<IInstallationSet> installationSets = new List<IInstallationSet>();

    public IEnumerable<IInstallationSet> InstallationSets
    {
      get { return this.installationSets; }
    }

    public void Initialize()
    {
      this.installationSets.Clear();
      using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey, false))
      {
        if (uninstall == null)
        {
          return;
        }

        // Patch entries are named main key + version, so only plain {GUID} keys are sets.
        foreach (string keyName in uninstall.GetSubKeyNames().Where(name => MainKeyName.IsMatch(name)))
        {
          using (RegistryKey entry = uninstall.OpenSubKey(keyName, false))
          {
            if (entry == null || entry.GetValue("torneTecCreated") == null || entry.GetValue("DisplayName") == null)
            {
              continue;
            }

            this.installationSets.Add(new InstallationSet(keyName.Trim('{', '}').ToUpperInvariant(), entry));
          }
        }
      }
    }
  }

  internal class InstallationSet : IInstallationSet
  {
    private readonly List<IProduct> products = new List<IProduct>();

    public InstallationSet(string guid, RegistryKey entry)
    {
      this.GUID = guid;
      this.RootDirectory = entry.GetValue("InstallLocation") as string ?? string.Empty;
      this.DisplayName = entry.GetValue("DisplayName") as string ?? string.Empty;
      this.Version = entry.GetValue("DisplayVersion") as string ?? string.Empty;
      this.Release = entry.GetValue("ReleaseVersion") as string ?? string.Empty;
      int[] parts = VersionParts.Parse(this.Version);
      this.MajorVersion = parts[0];
      this.MinorVersion = parts[1];
      this.MaintenanceVersion = parts[2];
      this.BuildVersion = parts[3];
      this.SetupBuildNumber = parts[3].ToString();
      this.IsActive = entry.GetValue("InactiveInstance") == null;

      string setupInfo = Path.Combine(Path.Combine(this.RootDirectory, "Setup"), "SetupInfo.xml");
      if (this.RootDirectory.Length == 0 || !File.Exists(setupInfo))
      {
        return;
      }

      XmlDocument document = new XmlDocument();
      document.Load(setupInfo);
      foreach (XmlElement product in document.SelectNodes("/SetupInfo/Product"))
      {
        this.products.Add(new Product(this.RootDirectory, product));
      }
    }

    public string GUID { get; }
    public string RootDirectory { get; }
    public string Version { get; }
    public string DisplayName { get; }
    public string Release { get; }
    public string SetupBuildNumber { get; }
    public int MajorVersion { get; }
    public int MinorVersion { get; }
    public int MaintenanceVersion { get; }
    public int BuildVersion { get; }
    public bool IsActive { get; }

    public IEnumerable<IProduct> Products
    {
      get { return this.products; }
    }
  }

  internal class Product : IProduct
  {
    private readonly List<IProductExtension> extensions = new List<IProductExtension>();

    public Product(string rootDirectory, XmlElement product)
    {
      this.RootDirectory = rootDirectory;
      this.UniqueName = product.GetAttribute("UniqueName");
      this.DisplayName = product.GetAttribute("DisplayName");
      this.Version = product.GetAttribute("Version");
      int[] parts = VersionParts.Parse(this.Version);
      this.MajorVersion = parts[0];
      this.MinorVersion = parts[1];
      this.MaintenanceVersion = parts[2];
      this.BuildVersion = parts[3];
      foreach (XmlElement extension in product.SelectNodes("Extension"))
      {
        this.extensions.Add(new ProductExtension(extension));
      }
    }

    public string RootDirectory { get; }
    public string UniqueName { get; }
    public string DisplayName { get; }
    public string Version { get; }
    public int MajorVersion { get; }
    public int MinorVersion { get; }
    public int MaintenanceVersion { get; }
    public int BuildVersion { get; }

    public IEnumerable<IProductExtension> ProductExtensions
    {
      get { return this.extensions; }
    }
  }

  internal class ProductExtension : IProductExtension, IExtension
  {
    public ProductExtension(XmlElement extension)
    {
      this.Kind = extension.GetAttribute("Kind");
      this.Version = extension.GetAttribute("Version");
      this.IssueId = extension.GetAttribute("IssueId");
      int[] parts = VersionParts.Parse(this.Version);
      this.MajorVersion = parts[0];
      this.MinorVersion = parts[1];
      this.MaintenanceVersion = parts[2];
      this.BuildVersion = parts[3];
      int hotfixLevel;
      this.HotfixLevel = int.TryParse(extension.GetAttribute("HotfixLevel"), out hotfixLevel) ? hotfixLevel : 0;
    }

    public object Kind { get; }
    public string Version { get; }
    public string IssueId { get; }
    public int MajorVersion { get; }
    public int MinorVersion { get; }
    public int MaintenanceVersion { get; }
    public int BuildVersion { get; }
    public int HotfixLevel { get; }
  }

  internal static class VersionParts
  {
    /// <summary>
    /// The four parts of a dotted version; missing or unreadable parts are 0.
    /// </summary>
    public static int[] Parse(string version)
    {
      int[] parts = new int[4];
      string[] texts = (version ?? string.Empty).Split('.');
      for (int i = 0; i < parts.Length && i < texts.Length; i++)
      {
        int.TryParse(texts[i], out parts[i]);
      }

      return parts;
    }
  }
}
