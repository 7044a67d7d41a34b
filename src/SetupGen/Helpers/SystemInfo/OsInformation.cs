/*
 * Gathers operating system details into read-only properties, which the constructor fills once
 * through CollectWindowsInfos. That method queries WMI Win32_OperatingSystem and copies each
 * field. Along the way it passes the SKU to AppendWindows10VersionInfo, which uses
 * GetWindows10VersionInformation to read the Windows NT CurrentVersion registry key. When that key
 * reports major version 10, the update build revision is appended to Version, and BranchInfo and
 * ReleaseId are set; otherwise they keep the constructor's "unknown". Every failure is swallowed,
 * so callers see defaults such as null, 0 or "unknown" rather than exceptions.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// Provides informations about the operating system.
    /// </summary>
    public class OsInformation
    {
        /// <summary>
        /// SKUs that AppendWindows10VersionInfo reports as "LTSB" whatever the build number. They
        /// are matched against the WMI OperatingSystemSKU value.
        /// </summary>
        private readonly List<UInt32> knownWindows10Ltsbs = new List<UInt32>()
        {
            PRODUCT_ENTERPRISE_S,
            PRODUCT_ENTERPRISE_S_EVALUATION,
            PRODUCT_ENTERPRISE_S_N,
            PRODUCT_ENTERPRISE_S_N_EVALUATION
        };

        /// <summary>
        /// Used only through knownWindows10Ltsbs, compared with the SKU that WMI returns.
        /// </summary>
        private const UInt32 PRODUCT_ENTERPRISE_S = 0x0000007D;
        private const UInt32 PRODUCT_ENTERPRISE_S_EVALUATION = 0x00000081;
        private const UInt32 PRODUCT_ENTERPRISE_S_N = 0x0000007E;
        private const UInt32 PRODUCT_ENTERPRISE_S_N_EVALUATION = 0x00000082;

        /// <summary>
        /// OperatingSystem Service Pack major version number
        /// </summary>
        public ushort ServicePackMajorVersion { get; private set; }

        /// <summary>
        /// OperatingSystem Service Pack minor version number
        /// </summary>
        public ushort ServicePackMinorVersion { get; private set; }

        /// <summary>
        /// OperatingSystem Version
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// OperatingSystem Build Number
        /// </summary>
        public string BuildNumber { get; private set; }

        /// <summary>
        /// Windows 10 Versions: "LTSB", "CB", "CBB", "Unknown" or "unknown".
        /// </summary>
        public string BranchInfo { get; private set; }

        /// <summary>
        /// Windows 10 Versions: Contains release id of the build (e.g. 1903).
        /// </summary>
        public string ReleaseId { get; private set; }

        /// <summary>
        /// Language setting for the OperatingSystem
        /// </summary>
        public uint OsLanguage { get; private set; }

        /// <summary>
        /// Short description of the object—a one-line string.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// Label by which the object is known.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Build type.
        /// </summary>
        public string BuildType { get; private set; }

        /// <summary>
        /// The manufacturer of the computer.
        /// </summary>
        public string Manufacturer { get; private set; }

        /// <summary>
        /// The operating system SKU. Vista 64bit, XP,...
        /// </summary>
        public uint OperatingSystemSku
        {
            get;
            private set;
        }

        /// <summary>
        /// product type
        /// </summary>
        public uint ProductType { get; private set; }

        /// <summary>
        /// OSType
        /// </summary>
        public ushort OsType { get; private set; }

        /// <summary>
        /// OsArchitecture
        /// </summary>
        public string OsArchitecture { get; private set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public OsInformation()
        {
            // These are set before collection because AppendWindows10VersionInfo overwrites them
            // only when the registry reports major version 10. Note that this default is lowercase
            // "unknown", while the branch switch gives "Unknown" for an unrecognized build.
            this.BranchInfo = "unknown";
            this.ReleaseId = "unknown";
            this.CollectWindowsInfos();
        }

        /// <summary>
        /// Reads the PC information from WMI
        /// </summary>
        public void CollectWindowsInfos()
        {
            try
            {
                // Each returned object is copied in turn, so if there are several results the last
                // one's values remain. Any exception outside the inner try blocks ends the loop
                // and is swallowed by the outer catch, leaving later properties at their defaults.
                // One example is a null WMI value whose ToString throws.
                using (ManagementObjectSearcher myManagementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in myManagementObjectSearcher.Get())
                    {
                        this.Name = obj["Name"].ToString();
                        this.Caption = obj["Caption"].ToString();
                        this.Version = obj["Version"].ToString();
                        // This must run after Version is assigned, because it appends the update
                        // build revision to it. Version is reassigned from WMI first, so calling
                        // CollectWindowsInfos again does not stack revisions. The direct cast
                        // unboxes the WMI value, so a value of another type throws here and ends
                        // collection.
                        this.AppendWindows10VersionInfo((UInt32)obj["OperatingSystemSKU"]);
                        this.Manufacturer = obj["Manufacturer"].ToString();
                        this.BuildType = obj["BuildType"].ToString();
                        this.BuildNumber = obj["BuildNumber"].ToString();
                        // Each numeric field is parsed in its own try, so one missing or malformed
                        // value becomes 0 without skipping the rest.
                        try
                        {
                            this.OperatingSystemSku = UInt32.Parse(obj["OperatingSystemSKU"].ToString());
                        }
                        catch (Exception)
                        {
                            this.OperatingSystemSku = 0;
                        }
                        try
                        {
                            this.OsLanguage = UInt32.Parse(obj["OSLanguage"].ToString());
                        }
                        catch (Exception)
                        {
                            this.OsLanguage = 0;
                        }
                        try
                        {
                            this.OsType = UInt16.Parse(obj["OSType"].ToString());
                        }
                        catch (Exception)
                        {
                            this.OsType = 0;
                        }
                        try
                        {
                            this.ProductType = UInt32.Parse(obj["ProductType"].ToString());
                        }
                        catch (Exception)
                        {
                            this.ProductType = 0;
                        }
                        try
                        {
                            this.ServicePackMajorVersion = UInt16.Parse(obj["ServicePackMajorVersion"].ToString());
                        }
                        catch (Exception)
                        {
                            this.ServicePackMajorVersion = 0;
                        }
                        try
                        {
                            this.ServicePackMinorVersion = UInt16.Parse(obj["ServicePackMinorVersion"].ToString());
                        }
                        catch (Exception)
                        {
                            this.ServicePackMinorVersion = 0;
                        }
                        // This read comes last and sits outside any inner try, so a failure here
                        // leaves OsArchitecture null while everything above is already set.
                        this.OsArchitecture = obj["OSArchitecture"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The parameter is used as the SKU checked against knownWindows10Ltsbs. Example: build
        /// 10586 with UBR 200 and a SKU not in the list turns Version "10.0.10586" into
        /// "10.0.10586.200", sets BranchInfo to "CBB" and sets ReleaseId to "1511".
        /// </summary>
        private void AppendWindows10VersionInfo(UInt32 productType)
        {
            try
            {
                UInt32 versionMajor, versionMinor, currentBuildNumber, currentUpdateBuildRevision, releaseId = 0;
                if (this.GetWindows10VersionInformation(out versionMajor, out versionMinor, out currentBuildNumber, out currentUpdateBuildRevision, out releaseId))
                {
                    this.Version += "." + currentUpdateBuildRevision.ToString();

                    // This is the result for the listed SKUs; the switch below replaces it only
                    // for other SKUs.
                    string branchInfo = "LTSB";
                    if (!knownWindows10Ltsbs.Contains(productType))
                    {
                        switch (currentBuildNumber)
                        {
                            // 10240 represents TH1/1507
                            case 10240:
                                branchInfo = "CBB";
                                break;

                            // 10586 represents either TH2/1511 or LTSB 2015.
                            case 10586:
                                {
                                    // Revision threshold: UBR 164 or lower gives "CB", and 165 or
                                    // higher gives "CBB".
                                    branchInfo = currentUpdateBuildRevision > 164 ? "CBB" : "CB";
                                }
                                break;
                            // Any build other than the two above, on a SKU not in the list, is
                            // reported as "Unknown".
                            default:
                                branchInfo = "Unknown";
                                break;
                        }
                    }

                    this.BranchInfo = branchInfo;
                    this.ReleaseId = releaseId.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads version numbers from the Windows NT CurrentVersion key under HKEY_LOCAL_MACHINE.
        /// Each value that is absent or fails TryParse leaves its output at 0. Returns true only
        /// when the major version read is 10, so a system without CurrentMajorVersionNumber yields
        /// false and the caller changes nothing, though the outputs may still be filled.
        /// </summary>
        private bool GetWindows10VersionInformation(out UInt32 major, out UInt32 minor, out UInt32 build, out UInt32 ubr, out UInt32 releaseId)
        {
            bool success = false;
            major = 0; minor = 0; build = 0; ubr = 0; releaseId = 0;
            // A registry access failure is swallowed, and the method returns false with whatever
            // outputs were already read.
            try
            {
                string currentVersionSubKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(currentVersionSubKey))
                {
                    if (rootKey != null)
                    {
                        object majorObj = rootKey.GetValue("CurrentMajorVersionNumber");
                        if (majorObj != null)
                        {
                            UInt32.TryParse(majorObj.ToString(), out major);
                        }
                        object minorObj = rootKey.GetValue("CurrentMinorVersionNumber");
                        if (minorObj != null)
                        {
                            UInt32.TryParse(minorObj.ToString(), out minor);
                        }
                        object buildObj = rootKey.GetValue("CurrentBuildNumber");
                        if (buildObj != null)
                        {
                            UInt32.TryParse(buildObj.ToString(), out build);
                        }
                        object ubrObj = rootKey.GetValue("UBR");
                        if (ubrObj != null)
                        {
                            UInt32.TryParse(ubrObj.ToString(), out ubr);
                        }

                        // Builds 10240 and 10586 get fixed release ids. Any other build takes the
                        // ReleaseId registry value, or 0 if that value is missing or cannot be
                        // parsed.
                        switch (build)
                        {
                            case 10240:
                                {
                                    releaseId = 1507;
                                    break;
                                }
                            case 10586:
                                {
                                    releaseId = 1511;
                                    break;
                                }
                            default:
                                {
                                    object releaseIdObj = rootKey.GetValue("ReleaseId");
                                    if (releaseIdObj != null)
                                    {
                                        UInt32.TryParse(releaseIdObj.ToString(), out releaseId);
                                    }
                                    break;
                                }
                        }

                        success = (major == 10);
                    }
                }
            }
            catch (Exception)
            {
            }
            return success;
        }
    }
}
