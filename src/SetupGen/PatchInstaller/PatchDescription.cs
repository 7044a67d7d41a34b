using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.PatchInstaller
{
    /// <summary>
    /// Root of PatchDescription.xml (schema: PatchDescription.xsd, shipped as the string resource
    /// PatchDescription). The classes follow the shape xsd.exe gives them: one class per element path.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public partial class PatchDescription
    {
        [XmlElement("PatchVersion")]
        public PatchDescriptionPatchVersion PatchVersion { get; set; }

        [XmlElement("Arp")]
        public PatchDescriptionArp Arp { get; set; }

        [XmlElement("SetupInfo")]
        public PatchDescriptionSetupInfo SetupInfo { get; set; }

        /// <summary>
        /// Null when the file holds no PatchCreatorVersion element.
        /// </summary>
        [XmlElement("PatchCreatorVersion")]
        public PatchDescriptionPatchCreatorVersion[] PatchCreatorVersion { get; set; }

        [XmlArray("Locks")]
        [XmlArrayItem("Lock", IsNullable = false)]
        public List<Level> Locks { get; set; } = new List<Level>();

        [XmlElement("Patch")]
        public List<PatchDescriptionPatch> Patch { get; set; } = new List<PatchDescriptionPatch>();

        /// <summary>
        /// The folder the patch archive was extracted to (holds PatchDescription.xml and the MSP files).
        /// </summary>
        [XmlIgnore]
        public DirectoryInfo TemporaryDirectory { get; set; }

        /// <summary>
        /// The MSP files of all sub-patches that exist in <see cref="TemporaryDirectory"/>.
        /// </summary>
        [XmlIgnore]
        public PatchInfoMsiPatchFileList MsiPatchFilesOnDisk { get; set; } = new PatchInfoMsiPatchFileList();

        /// <summary>
        /// Reads a patch description and finds its MSP files in the given folder.
        /// </summary>
        /// <returns>The description, or null if the file can't be read.</returns>
        public static PatchDescription FromXmlFile(FileInfo patchDescriptionFile, DirectoryInfo temporaryDirectory)
        {
            PatchDescription patchDescription;
            try
            {
                using (FileStream stream = patchDescriptionFile.OpenRead())
                {
                    patchDescription = (PatchDescription)new XmlSerializer(typeof(PatchDescription)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Can't read the patch description \"" + patchDescriptionFile.FullName + "\": " + (e.InnerException ?? e).Message);
                return null;
            }

            patchDescription.TemporaryDirectory = temporaryDirectory;
            foreach (PatchDescriptionPatch patch in patchDescription.Patch)
            {
                foreach (PatchDescriptionPatchFilesMsiPatchFile msiPatchFile in patch.Files.MsiPatchFile)
                {
                    var fileOnDisk = new FileInfo(Path.Combine(temporaryDirectory.FullName, msiPatchFile.FileName));
                    if (fileOnDisk.Exists)
                    {
                        patchDescription.MsiPatchFilesOnDisk[msiPatchFile] = fileOnDisk;
                    }
                    else
                    {
                        Logger.Instance.LogWarningMessage("The MSI patch file \"" + fileOnDisk.FullName + "\" named in the patch description does not exist.");
                    }
                }
            }

            return patchDescription;
        }
    }

    /// <summary>
    /// The MSP files found on disk, by the patch description entry naming them.
    /// </summary>
    public class PatchInfoMsiPatchFileList : Dictionary<PatchDescriptionPatchFilesMsiPatchFile, FileInfo>
    {
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchVersion
    {
        /// <summary>
        /// GUID in braces, e.g. "{12345678-1234-1234-1234-123456789ABC}".
        /// </summary>
        [XmlAttribute]
        public string MainPatchGuid { get; set; }

        /// <summary>
        /// Four-part version; with the main product code it forms the patch's ARP key name.
        /// </summary>
        [XmlAttribute]
        public string MainPatchVersion { get; set; }

        [XmlAttribute]
        public string InstallationInfoName { get; set; }

        [XmlAttribute]
        public string Kind { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowPatchInactiveSetup { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionArp
    {
        [XmlAttribute]
        public bool Visible { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string DisplayPostfix { get; set; }

        [XmlAttribute]
        public string DisplayVersion { get; set; }

        [XmlAttribute]
        public string Comments { get; set; }

        [XmlAttribute]
        public string Contact { get; set; }

        [XmlAttribute]
        public string HelpLink { get; set; }

        [XmlAttribute]
        public string HelpTelephone { get; set; }

        [XmlAttribute]
        public string Publisher { get; set; }

        [XmlAttribute]
        public string Readme { get; set; }

        [XmlAttribute]
        public string URLInfoAbout { get; set; }

        [XmlAttribute]
        public string URLUpdateInfo { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionSetupInfo
    {
        [XmlAttribute]
        [DefaultValue(false)]
        public bool PreRelease { get; set; }

        /// <summary>
        /// Compared with the CreationTimestamp property of the installed product's MSI; empty = no check.
        /// </summary>
        [XmlAttribute]
        public string CreationTimeStamp { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchCreatorVersion
    {
        [XmlAttribute]
        public string ExecutingVersion { get; set; }

        [XmlAttribute]
        public string DatabaseVersion { get; set; }

        [XmlAttribute]
        public string IspBinaryFileVersion { get; set; }
    }

    /// <summary>
    /// A lock: a condition on the installation set that must hold for the update to be installed.
    /// </summary>
    [Serializable]
    public partial class Level
    {
        [XmlAttribute]
        public string UniqueName { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string SetupGuid { get; set; }

        [XmlAttribute]
        public string Message { get; set; }

        /// <summary>
        /// File name of the custom lock assembly in the patch archive (Level All or Action Custom).
        /// </summary>
        [XmlAttribute]
        public string Binary { get; set; }

        /// <summary>
        /// Name of the public static bool method (ref List&lt;string&gt;) of CustomLockPlugin.Plugin to call.
        /// </summary>
        [XmlAttribute]
        public string Execute { get; set; }

        [XmlAttribute("Level")]
        public LevelLevel Level1 { get; set; }

        [XmlAttribute]
        public LevelAction Action { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum LevelLevel
    {
        Setup,
        Product,
        Patch,
        All,
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum LevelAction
    {
        Installed,
        NotInstalled,
        ExactVersion,
        LSVersion,
        MSVersion,
        NotExactVersion,
        Custom,
    }

    /// <summary>
    /// A sub-patch: the MSP files for the main products in one version range.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatch
    {
        [XmlElement("MainProductCode")]
        public List<PatchDescriptionPatchMainProductCode> MainProductCode { get; set; } = new List<PatchDescriptionPatchMainProductCode>();

        [XmlElement("MainProductVersion")]
        public PatchDescriptionPatchMainProductVersion MainProductVersion { get; set; }

        [XmlElement("Files")]
        public PatchDescriptionPatchFiles Files { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchMainProductCode
    {
        /// <summary>
        /// The main product's ARP key name (a GUID in braces).
        /// </summary>
        [XmlAttribute]
        public string MainProductCode { get; set; }
    }

    /// <summary>
    /// The sub-patch applies to installed versions v with MinVersion &lt;= v &lt; MaxVersion.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchMainProductVersion
    {
        [XmlAttribute]
        public string MinVersion { get; set; }

        [XmlAttribute]
        public string MaxVersion { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchFiles
    {
        [XmlElement("MsiPatchFile")]
        public List<PatchDescriptionPatchFilesMsiPatchFile> MsiPatchFile { get; set; } = new List<PatchDescriptionPatchFilesMsiPatchFile>();
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchFilesMsiPatchFile
    {
        [XmlElement("ProductCode")]
        public List<PatchDescriptionPatchFilesMsiPatchFileProductCode> ProductCode { get; set; } = new List<PatchDescriptionPatchFilesMsiPatchFileProductCode>();

        /// <summary>
        /// The MSP's patch code (a GUID in braces).
        /// </summary>
        [XmlAttribute]
        public string PatchGuid { get; set; }

        /// <summary>
        /// The MSP's file name in the patch archive.
        /// </summary>
        [XmlAttribute]
        public string FileName { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public partial class PatchDescriptionPatchFilesMsiPatchFileProductCode
    {
        /// <summary>
        /// An MSI product code (GUID in braces) the MSP patches.
        /// </summary>
        [XmlAttribute]
        public string ProductCode { get; set; }
    }
}
