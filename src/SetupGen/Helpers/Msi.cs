using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Static wrapper over msi.dll. The patch calls run inside an installer transaction:
    /// BeginTransaction, then InstallPatch or UninstallPatch, then EndTransaction to commit or roll
    /// back. All wrappers log and turn exceptions into result codes, except
    /// GetInstalledProductVersion, which throws.
    /// </summary>
    public static class Msi
    {
        #region Enumerations

        /// <summary>
        /// The values 0 to 5 are mutually exclusive levels. 32, 64, 128 and 256 are modifiers OR'd
        /// onto one level, e.g. INSTALLUILEVEL_NONE | INSTALLUILEVEL_SOURCERESONLY = 258.
        /// </summary>
        [Flags, Serializable]
        public enum INSTALLUILEVEL
        {
            // ReSharper disable InconsistentNaming
            INSTALLUILEVEL_NOCHANGE = 0,
            INSTALLUILEVEL_DEFAULT = 1,
            INSTALLUILEVEL_NONE = 2,
            INSTALLUILEVEL_BASIC = 3,
            INSTALLUILEVEL_REDUCED = 4,
            INSTALLUILEVEL_FULL = 5,
            /// <summary>
            /// 128
            /// </summary>
            INSTALLUILEVEL_ENDDIALOG = 128,
            /// <summary>
            /// 64
            /// </summary>
            INSTALLUILEVEL_PROGRESSONLY = 64,
            /// <summary>
            /// 32
            /// </summary>
            INSTALLUILEVEL_HIDECANCEL = 32,
            /// <summary>
            /// 256
            /// </summary>
            INSTALLUILEVEL_SOURCERESONLY = 256
            // ReSharper restore InconsistentNaming
        }
        /// <summary>
        /// The message type sits in the top byte. INSTALLMESSAGE_PROGRESS is 10 shifted left by 24,
        /// which is 0x0A000000.
        /// </summary>
        [Flags]
        enum MsiInstallMessage
        {
            // ReSharper disable InconsistentNaming
            INSTALLMESSAGE_FATALEXIT = 0x00000000,  // premature termination, possibly fatal OOM
            INSTALLMESSAGE_ERROR = 0x01000000,  // formatted error message
            INSTALLMESSAGE_WARNING = 0x02000000,  // formatted warning message
            INSTALLMESSAGE_USER = 0x03000000,  // user request message
            INSTALLMESSAGE_INFO = 0x04000000,  // informative message for log
            INSTALLMESSAGE_FILESINUSE = 0x05000000,  // list of files in use that need to be replaced
            INSTALLMESSAGE_RESOLVESOURCE = 0x06000000,  // request to determine a valid source location
            INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000,  // insufficient disk space message
            INSTALLMESSAGE_ACTIONSTART = 0x08000000,  // start of action: action name & description
            INSTALLMESSAGE_ACTIONDATA = 0x09000000,  // formatted data associated with individual action item
            INSTALLMESSAGE_PROGRESS = 0x0A000000,  // progress gauge info: units so far, total
            INSTALLMESSAGE_COMMONDATA = 0x0B000000,  // product info for dialog: language Id, dialog caption
            INSTALLMESSAGE_INITIALIZE = 0x0C000000,  // sent prior to UI initialization, no string data
            INSTALLMESSAGE_TERMINATE = 0x0D000000,  // sent after UI termination, no string data
            INSTALLMESSAGE_SHOWDIALOG = 0x0E000000,  // sent prior to display or authored dialog or wizard
            INSTALLMESSAGE_RMFILESINUSE = 0x19000000, // RMRESTART: List of files in use that should be automatically
                                                      // shutdown and restarted on reboot.
            INSTALLMESSAGE_INSTALLSTART = 0x1A000000, // Displays the Install dialog to the user.
            INSTALLMESSAGE_INSTALLEND = 0x1B000000,   // Displays the InstallEnd dialog to the
                                                      // user.
                                                      // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Each log-mode bit is 1 shifted left by the matching message type. ACTIONSTART is type 8,
        /// so its bit is 1 &lt;&lt; 8 = 256, and INSTALLEND is type 0x1B = 27, giving 134217728.
        /// </summary>
        [Flags]
        enum MsiEnableLogMode : uint
        {
            // ReSharper disable InconsistentNaming

            INSTALLLOGMODE_FATALEXIT = 1,
            INSTALLLOGMODE_ERROR = 2,
            INSTALLLOGMODE_WARNING = 4,
            INSTALLLOGMODE_USER = 8,
            INSTALLLOGMODE_INFO = 16,
            INSTALLLOGMODE_RESOLVESOURCE = 64,
            INSTALLLOGMODE_OUTOFDISKSPACE = 128,
            INSTALLLOGMODE_ACTIONSTART = 256,
            INSTALLLOGMODE_ACTIONDATA = 512,
            INSTALLLOGMODE_COMMONDATA = 2048,
            INSTALLLOGMODE_PROPERTYDUMP = 1024,

            /// <summary>
            /// VERBOSE, EXTRADEBUG and LOGONLYONERROR share their values with INITIALIZE, TERMINATE
            /// and SHOWDIALOG below, just as PROGRESS shares 1024 with PROPERTYDUMP. Setting either
            /// name sets the same bit, and ToString may show either name.
            /// </summary>
            INSTALLLOGMODE_VERBOSE = 4096, // 4096
            INSTALLLOGMODE_EXTRADEBUG = 8192, //8192
            INSTALLLOGMODE_LOGONLYONERROR = 16384,  // 16384
            INSTALLLOGMODE_PROGRESS = 1024,   // 1024
            INSTALLLOGMODE_INITIALIZE = 4096,
            INSTALLLOGMODE_TERMINATE = 8192,
            INSTALLLOGMODE_SHOWDIALOG = 16384,
            INSTALLLOGMODE_FILESINUSE = 32, // 32
            INSTALLLOGMODE_RMFILESINUSE = 33554432, // 33554432
            INSTALLLOGMODE_INSTALLSTART = 67108864, // 67108864
            INSTALLLOGMODE_INSTALLEND = 134217728,  // 134217728

            // ReSharper restore InconsistentNaming
        }

        [Flags]
        enum LogAttributes : uint
        {
            // ReSharper disable InconsistentNaming

            INSTALLLOGATTRIBUTES_APPEND = 0x1,
            INSTALLLOGATTRIBUTES_FLUSHEACHLINE = 0x2
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Passed to MsiApplyPatch and MsiRemovePatches. SINGLE_INSTANCE is the only value used in
        /// this class.
        /// </summary>
        enum MsiApplyPatchInstallType : uint
        {
            // ReSharper disable InconsistentNaming
            INSTALLTYPE_DEFAULT = 0,
            INSTALLTYPE_NETWORK_IMAGE = 1,
            INSTALLTYPE_SINGLE_INSTANCE = 2,
            // ReSharper restore InconsistentNaming
        }

        enum MsiTransactionAttributes : uint
        {
            // dwTransactionAttributes for MsiBeginTransaction.
            // ReSharper disable InconsistentNaming
            MSITRANSACTION_CLOSE_EXISTING_EMBEDDEDUI = 0,
            MSITRANSACTION_CHAIN_EMBEDDEDUI = 1,
            MSITRANSACTION_JOIN_EXISTING_EMBEDDEDUI = 2
            // ReSharper restore InconsistentNaming
        }

        enum MsiTransactionState : uint
        {
            // dwTransactionState for MsiEndTransaction.
            // ReSharper disable InconsistentNaming
            MSITRANSACTIONSTATE_ROLLBACK = 0,
            MSITRANSACTIONSTATE_COMMIT = 1
            // ReSharper restore InconsistentNaming
        }

        public enum tagMSISOURCETYPE : ulong
        {
            // ReSharper disable InconsistentNaming
            MSISOURCETYPE_UNKNOWN = 0,
            MSISOURCETYPE_NETWORK = 1,
            MSISOURCETYPE_URL = 2,
            MSISOURCETYPE_MEDIA = 4

            // ReSharper restore InconsistentNaming
        }

        public enum tagMSICODE : ulong
        {
            // ReSharper disable InconsistentNaming
            MSICODE_PRODUCT = 0,
            /// <summary>
            /// PATCH sets bit 30 (0x40000000) on top of PRODUCT (0), so the two differ only in that
            /// bit.
            /// </summary>
            MSICODE_PATCH = (MSICODE_PRODUCT | 0x40000000)
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// USERMANAGED, USERUNMANAGED and MACHINE are single bits, and ALL is their union, 1 | 2 |
        /// 4 = 7. ALLUSERMANAGED (8) lies outside ALL. FIRSTVISIBLE and NONE are both 0, so HasFlag
        /// on either is always true.
        /// </summary>
        [Flags, Serializable]
        public enum tagMSIINSTALLCONTEXT
        {
            // ReSharper disable InconsistentNaming
            /// <summary>
            ///  0
            /// </summary>
            MSIINSTALLCONTEXT_FIRSTVISIBLE = 0,
            /// <summary>
            /// 0
            /// </summary>
            MSIINSTALLCONTEXT_NONE = 0,
            /// <summary>
            /// 1
            /// </summary>
            MSIINSTALLCONTEXT_USERMANAGED = 1,
            /// <summary>
            /// 2
            /// </summary>
            MSIINSTALLCONTEXT_USERUNMANAGED = 2,
            /// <summary>
            /// 4
            /// </summary>
            MSIINSTALLCONTEXT_MACHINE = 4,
            /// <summary>
            /// 7
            /// </summary>
            MSIINSTALLCONTEXT_ALL = 7,

            /// <summary>
            /// 8
            /// </summary>
            MSIINSTALLCONTEXT_ALLUSERMANAGED = 8
            // ReSharper restore InconsistentNaming
        }
        #endregion

        #region Member variables
        /// <summary>
        /// The source directory from which the product was installed.
        /// </summary>
        public const string INSTALLPROPERTY_LASTUSEDSOURCE = "LastUsedSource";

        /// <summary>
        /// Type of the last source from which the product was installed.
        /// </summary>
        public const string INSTALLPROPERTY_LASTUSEDTYPE = "LastUsedType";

        /// <summary>
        /// Path, relative to the source directory, to the cabinet or package containing the file.
        /// </summary>
        public const string INSTALLPROPERTY_MEDIAPACKAGEPATH = "MediaPackagePath";

        /// <summary>
        /// Path, relative to the source directory, to the directory that contains the specified file.
        /// </summary>
        public const string INSTALLPROPERTY_DISKPROMPT = "DiskPrompt";
        #endregion

        #region Imports from msi.dll
        /// <summary>
        /// The structure specifying the versions for the msi.dll.
        /// </summary>
        struct DLLVERSIONINFO
        {
            // ReSharper disable InconsistentNaming

            /// <summary>
            /// First check value, size of structure.
            /// </summary>
            public int cbSize;

            /// <summary>
            /// Dll major version.
            /// </summary>
            public int dwMajorVersion;

            /// <summary>
            /// Dll minor version.
            /// </summary>
            public int dwMinorVersion;

            /// <summary>
            /// Dll build number.
            /// </summary>
            public int dwBuildNumber;

            /// <summary>
            /// Platform ID, WinNT or Windows 9x.
            /// </summary>
            public int dwPlatformID;

            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Returns the previous UI level. phWnd supplies the owner window for installer dialogs
        /// and, on return, holds the previous owner. SetLastError lets Marshal.GetLastWin32Error be
        /// read right after the call.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern int MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        /// <summary>
        /// Sets the value of the specfiied property in the source list associated with the specified product.
        /// </summary>
        /// <param name="szProductCodeOrPatchCode">
        /// The product or patch code of the product that the source is associated with.
        /// </param>
        /// <param name="szUserSid">
        /// The string form of a user security ID (SID). Set to NULL to retrieve the visible sources for the current user.
        /// </param>
        /// <param name="dwContext">
        /// The user context of the product that the source is associated with. For a list of valid values, 
        /// </param>
        /// <param name="dwOptions">
        /// The media type of the source. If set to 0, the net source list and URL source list are used instead of the
        /// media source list. To use the media source list, set one of the following values: 
        /// MSISOURCETYPE_NETWORK, MSISOURCETYPE_URL, MSISOURCETYPE_MEDIA.
        /// </param>
        /// <param name="szProperty">
        /// Null terminated string that specifies the name of the property to set.
        /// </param>
        /// <param name="szValue">
        /// Null terminated string that specifies the new value of the property.
        /// </param>
        /// <returns>
        /// Error code.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 MsiSourceListSetInfo(string szProductCodeOrPatchCode,
          string szUserSid, int dwContext, UInt32 dwOptions, string szProperty, string szValue);

        /// <summary>
        /// Starts a transaction and joins an existing embedded user interface.
        /// </summary>
        /// <param name="transactionName">
        /// Reserved for future use set to null.
        /// </param>
        /// <param name="transactionAttributes">
        /// One of the enumerated transaction attributes that tells Windows Installer what action to take if an embedded 
        /// user interface is currently active.
        /// </param>
        /// <param name="changeOfOwnerEvent">
        /// Reserved for future use set to null.
        /// </param>
        [DllImport("msi.dll", EntryPoint = "MsiBeginTransactionW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern UInt32 MsiBeginTransaction(string transactionName,
          MsiTransactionAttributes transactionAttributes, out UInt32 transactionId, out IntPtr changeOfOwnerEvent);

        /// <summary>
        /// Ends the current transaction.
        /// </summary>
        /// <param name="transactionState">
        /// Indicates the action to take for the transaction.
        /// </param>
        [DllImport("msi.dll", EntryPoint = "MsiEndTransaction", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern UInt32 MsiEndTransaction(MsiTransactionState transactionState);

        /// <summary>
        /// Applies a patch to the specified installation package.
        /// </summary>
        /// <param name="patchPackage">Path to the patch package. This can be a local path or a network path.</param>
        /// <param name="installPackage">Path to the installation package that is to be patched.</param>
        /// <param name="installType">
        /// One of the following values that specifies what is to be reinstalled. 
        /// For a list of valid values, see <see cref="MsiApplyPatchInstallType"/>>.
        /// </param>
        /// <param name="commandLine">
        /// Null-terminated string that specifies the command line properties to be used during the installation.
        /// </param>
        [DllImport("msi.dll", EntryPoint = "MsiApplyPatchW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern UInt32 MsiApplyPatch(string patchPackage, string installPackage,
          MsiApplyPatchInstallType installType, string commandLine);

        /// <summary>
        /// The property list is a space-separated set of PROPERTY=value pairs, the same form as the
        /// command line of MsiApplyPatch.
        /// </summary>
        [DllImport("msi.dll", EntryPoint = "MsiRemovePatchesW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern UInt32 MsiRemovePatches(string patchList, string productCode,
          MsiApplyPatchInstallType installType, string propertyList);

        /// <summary>
        /// Sets logging parameters for logging installations.
        /// </summary>
        /// <param name="logMode">
        /// Specifies the information to be logged. For a list of valid values,
        /// see <see cref="MsiEnableLogMode"/>.
        /// </param>
        /// <param name="logFile">
        /// Specifies the location of the log file. If the value is NULL or an empty string, 
        /// MsiEnableLog will not enable logging. If the value does not specify a path, the location
        /// is relative to the execution location of the process.
        /// If a file with that name exists, it will be overwritten.
        /// </param>
        /// <param name="attributes">
        /// Specifies how the log is opened and the buffering of output. For a list of valid values,
        /// see <see cref="LogAttributes"/>. If this parameter is a combination of values, the values are
        /// mutually exclusive unless otherwise indicated.
        /// </param>
        [DllImport("msi.dll", EntryPoint = "MsiEnableLogW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern UInt32 MsiEnableLog(MsiEnableLogMode logMode, string logFile, LogAttributes attributes);

        /// <summary>
        /// The function returns version information for the Windows Installer that is currently installed on the computer.
        /// </summary>
        /// <param name="version">
        /// A pointer to DLLVERSIONINFO structure that contains the version information for Msiexec.exe.
        /// </param>
        [DllImport("msi.dll", EntryPoint = "DllGetVersion", ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern UInt32 MsiDllGetVersion(ref DLLVERSIONINFO version);

        #endregion Imports from msi.dll

        /// <summary>
        /// Maps installer and Windows result codes to text for the log. Codes not listed, such as
        /// 1617, 1641 and the 0xA000000x values returned by the wrappers here, give "Unknown error
        /// code.". The order of the cases has no effect on the lookup.
        /// </summary>
        public static string MsiErrorMessage(UInt32 code)
        {
            switch (code)
            {
                case 1601:
                    return "The Windows Installer service could not be accessed. Contact your support personnel to verify "
                           + "that the Windows Installer service is properly registered.";
                case 1602:
                    // User cancel installation.
                    return "User cancel installation.";
                case 1603:
                    // Fatal error during installation.
                    return "Fatal error during installation.";
                case 1604:
                    // Installation suspended, incomplete.
                    return "Installation suspended, incomplete.";
                case 1605:
                    // This action is only valid for products thatare currently installed.
                    return "This action is only valid for products thatare currently installed.";
                case 1606:
                    // Feature ID not registered.
                    return "Feature ID not registered.";
                case 1607:
                    // Component ID not registered.
                    return "Component ID not registered.";
                case 1608:
                    // Unknown property.
                    return "Unknown property.";
                case 1609:
                    // Handle is in an invalid state.
                    return "Handle is in an invalid state.";
                case 1610:
                    // The configuration data for this product is corrupt. Contact your support personnel.
                    return "The configuration data for this product is corrupt. Contact your support personnel.";
                case 1611:
                    // Component qualifier not present.
                    return "Component qualifier not present.";
                case 1612:
                    // The installation source for this product is not available. Verify that the source exists and that
                    // you can access it.
                    return
                      "The installation source for this product is not available. Verify that the source exists and that you can access it.";
                case 1613:
                    // This installation package cannot be installed by the Windows Installer service. You must install a
                    // Windows service pack that contains a newer version of the Windows
                    // Installer service
                    return "This installation package cannot be installed by the Windows Installer service. You must install a "
                           + "Windows service pack that contains a newer version of the Windows Installer service.";
                case 1614:
                    // Product is uninstalled.
                    return "Product is uninstalled.";
                case 1615:
                    // SQL query syntax invalid or unsupported.
                    return "SQL query syntax invalid or unsupported.";
                case 1616:
                    // Record field does not exist.
                    return "Record field does not exist.";
                case 1618:
                    // Another installation is already in progress. Complete that installation before proceeding with this install.
                    return
                      "Another installation is already in progress. Complete that installation before proceeding with this install.";
                case 1619:
                    // This installation package could not be opened. Verify that the package exists and that you can access it, or
                    // contact the application vendor to verify that...
                    return "This installation package could not be opened. Verify that the package exists and that you can access it, or "
                           + "contact the application vendor to verify that this is a valid Windows Installer package.";
                case 1620:
                    // This installation package could not be opened. Contact the application vendor to verify that this is a valid
                    // Windows Installer package.
                    return "This installation package could not be opened. Contact the application vendor to verify that "
                           + "this is a valid Windows Installer package.";
                case 1621:
                    // There was an error starting the Windows Installer service user interface. Contact your support personnel.
                    return "There was an error starting the Windows Installer service user interface. Contact your support personnel.";
                case 1622:
                    // Error opening installation log file. Verify that the specified log file location exists and is writable.
                    return "Error opening installation log file. Verify that the specified log file location exists and is writable.";
                case 1623:
                    // This language of this installation package is not supported by your system.
                    return "This language of this installation package is not supported by your system.";
                case 1625:
                    // This installation is forbidden by system policy. Contact your system administrator.
                    return "This installation is forbidden by system policy. Contact your system administrator.";
                case 1626:
                    // Function could not be executed.
                    return "Function could not be executed.";
                case 1627:
                    // Function failed during execution.
                    return "Function failed during execution.";
                case 1628:
                    // Invalid or unknown table specified.
                    return "Invalid or unknown table specified.";
                case 1629:
                    // Data supplied is of wrong type.
                    return "Data supplied is of wrong type.";
                case 1630:
                    // Data of this type is not supported.
                    return "Data of this type is not supported.";
                case 1631:
                    // The Windows Installer service failed to start. Contact your support personnel.
                    return "The Windows Installer service failed to start. Contact your support personnel.";
                case 1632:
                    // The temp folder is either full or inaccessible. Verify that the temp folder exists and that you can write to it.
                    return "The temp folder is either full or inaccessible. Verify that the temp folder exists and that you can write to it.";
                case 1633:
                    // This installation package is not supported on this platform. Contact your application vendor.
                    return "This installation package is not supported on this platform. Contact your application vendor.";
                case 1634:
                    // Component not used on this machine.
                    return "Component not used on this machine.";
                case 1624:
                    // Error applying transforms. Verify that the specified transform paths are valid.
                    return "Error applying transforms. Verify that the specified transform paths are valid.";
                case 1635:
                    // This patch package could not be opened. Verify that the patch package exists and that you can access it, or
                    // contact the application vendor to verify that this is a valid Windows Installer patch package.
                    return "This patch package could not be opened. Verify that the patch package exists and that you can access it, or " +
                           "contact the application vendor to verify that this is a valid Windows Installer patch package.";
                case 1636:
                    // This patch package could not be opened. Contact the application vendor to verify that this is a valid
                    // Windows Installer patch package.
                    return "This patch package could not be opened. Contact the application vendor to verify that this is a valid "
                           + "Windows Installer patch package.";
                case 1637:
                    // This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack
                    // that contains a newer version of the Windows Installer service.
                    return "This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack "
                           + "that contains a newer version of the Windows Installer service.";
                case 1638:
                    // Another version of this product is already installed. Installation of this version cannot continue. To configure
                    // or remove the existing version of this product,...
                    return
                      "Another version of this product is already installed. Installation of this version cannot continue. "
                      +
                      "To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel.";
                case 1639:
                    // Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.
                    return "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.";
                // 3010 has text here, and InstallPatch, UninstallPatch and EndTransaction log this
                // text before turning 3010 into 0.
                case 3010:
                    // A restart is required to complete the install. This does not include installs where the ForceReboot action is
                    // run. Note that this error will not be available until future version
                    // of the installer
                    return "A restart is required to complete the install. This does not include installs where the ForceReboot "
                           + "action is run. Note that this error will not be available until future version of the installer.";
                // MSI error codes: end
                case 0:
                    // 0 is the only code that means plain success. The restart codes are reported
                    // as success only by the wrappers, after they map them to 0.
                    return "Success running installer.";
                default:
                    return "Unknown error code.";
            }
        }

        /// <summary>
        /// Enables logging of installations performed with services provided by the Windows Installer.
        /// </summary>
        public static void SetLogMode(bool verboseLogging)
        {
            // Every failure, exceptions included, ends as a warning and never reaches the caller,
            // so missing installer logging never stops patching. The settings apply to installer
            // calls made afterwards in this process, so call this before BeginTransaction and the
            // patch calls.
            try
            {
                Logger.Instance.LogTraceMessage("Set MSI log mode.");
                //Enable logging.
                MsiEnableLogMode logLevel;
                // Verbose mode adds VERBOSE and EXTRADEBUG to the base set. All other flags are
                // the same in both branches.
                if (verboseLogging)
                {
                    logLevel =
                      MsiEnableLogMode.INSTALLLOGMODE_FATALEXIT | MsiEnableLogMode.INSTALLLOGMODE_ERROR |
                      MsiEnableLogMode.INSTALLLOGMODE_WARNING | MsiEnableLogMode.INSTALLLOGMODE_USER |
                      MsiEnableLogMode.INSTALLLOGMODE_INFO | MsiEnableLogMode.INSTALLLOGMODE_RESOLVESOURCE |
                      MsiEnableLogMode.INSTALLLOGMODE_OUTOFDISKSPACE | MsiEnableLogMode.INSTALLLOGMODE_ACTIONSTART |
                      MsiEnableLogMode.INSTALLLOGMODE_ACTIONDATA | MsiEnableLogMode.INSTALLLOGMODE_COMMONDATA |
                      MsiEnableLogMode.INSTALLLOGMODE_PROPERTYDUMP | MsiEnableLogMode.INSTALLLOGMODE_VERBOSE |
                      MsiEnableLogMode.INSTALLLOGMODE_EXTRADEBUG;
                }
                else
                {
                    logLevel =
                      MsiEnableLogMode.INSTALLLOGMODE_FATALEXIT | MsiEnableLogMode.INSTALLLOGMODE_ERROR |
                      MsiEnableLogMode.INSTALLLOGMODE_WARNING | MsiEnableLogMode.INSTALLLOGMODE_USER |
                      MsiEnableLogMode.INSTALLLOGMODE_INFO | MsiEnableLogMode.INSTALLLOGMODE_RESOLVESOURCE |
                      MsiEnableLogMode.INSTALLLOGMODE_OUTOFDISKSPACE | MsiEnableLogMode.INSTALLLOGMODE_ACTIONSTART |
                      MsiEnableLogMode.INSTALLLOGMODE_ACTIONDATA | MsiEnableLogMode.INSTALLLOGMODE_COMMONDATA |
                      MsiEnableLogMode.INSTALLLOGMODE_PROPERTYDUMP;
                }

                // FLUSHEACHLINE writes every line through at once, so the log holds everything up
                // to the point where an installation hangs or the process ends abruptly.
                LogAttributes logAttributes = LogAttributes.INSTALLLOGATTRIBUTES_FLUSHEACHLINE;

                // Adjust logfile name
                var logFile = Filesystem.EndWithPathSeperator(Path.GetTempPath()) +
                              @"torneTecInstaller\" +
                              @"MSI_" +
                              DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";

                logAttributes |= LogAttributes.INSTALLLOGATTRIBUTES_APPEND;

                // The file name is the temp folder, then torneTecInstaller\MSI_, then the local
                // time to the second as yyyy-MM-dd_HH-mm-ss, then .log. Two calls in the same
                // second therefore name the same file. A nonzero result is only logged, and
                // installation goes on without an installer log.
                UInt32 res = MsiEnableLog(logLevel, logFile, logAttributes);

                if (0 != res)
                {
                    Logger.Instance.LogWarningMessage($"Setting the MSI loglevel failed. The returned error was: {res} (0x{res:x8}).");
                }
                else
                {
                    Logger.Instance.LogInfoMessage($"Setting the MSI logfile to \"{logFile}\".");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage($"Setting the MSI loglevel failed. Exception: \"{ex.Message}\"");
                Logger.Instance.LogWarningMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
            }
        }

        /// <summary>
        /// Enables logging of installations performed with services provided by the Windows Installer.
        /// </summary>
        public static void SetLogModePatch(bool verboseLogging)
        {
            // This matches SetLogMode except for the subfolder torneTecInstallerUpdate. Keep the
            // levels and attributes of both methods in step when changing either.
            try
            {
                Logger.Instance.LogTraceMessage("Set MSI log mode.");
                //Enable logging.
                MsiEnableLogMode logLevel;
                if (verboseLogging)
                {
                    logLevel =
                      MsiEnableLogMode.INSTALLLOGMODE_FATALEXIT | MsiEnableLogMode.INSTALLLOGMODE_ERROR |
                      MsiEnableLogMode.INSTALLLOGMODE_WARNING | MsiEnableLogMode.INSTALLLOGMODE_USER |
                      MsiEnableLogMode.INSTALLLOGMODE_INFO | MsiEnableLogMode.INSTALLLOGMODE_RESOLVESOURCE |
                      MsiEnableLogMode.INSTALLLOGMODE_OUTOFDISKSPACE | MsiEnableLogMode.INSTALLLOGMODE_ACTIONSTART |
                      MsiEnableLogMode.INSTALLLOGMODE_ACTIONDATA | MsiEnableLogMode.INSTALLLOGMODE_COMMONDATA |
                      MsiEnableLogMode.INSTALLLOGMODE_PROPERTYDUMP | MsiEnableLogMode.INSTALLLOGMODE_VERBOSE |
                      MsiEnableLogMode.INSTALLLOGMODE_EXTRADEBUG;
                }
                else
                {
                    logLevel =
                      MsiEnableLogMode.INSTALLLOGMODE_FATALEXIT | MsiEnableLogMode.INSTALLLOGMODE_ERROR |
                      MsiEnableLogMode.INSTALLLOGMODE_WARNING | MsiEnableLogMode.INSTALLLOGMODE_USER |
                      MsiEnableLogMode.INSTALLLOGMODE_INFO | MsiEnableLogMode.INSTALLLOGMODE_RESOLVESOURCE |
                      MsiEnableLogMode.INSTALLLOGMODE_OUTOFDISKSPACE | MsiEnableLogMode.INSTALLLOGMODE_ACTIONSTART |
                      MsiEnableLogMode.INSTALLLOGMODE_ACTIONDATA | MsiEnableLogMode.INSTALLLOGMODE_COMMONDATA |
                      MsiEnableLogMode.INSTALLLOGMODE_PROPERTYDUMP;
                }

                LogAttributes logAttributes = LogAttributes.INSTALLLOGATTRIBUTES_FLUSHEACHLINE;

                // Adjust logfile name
                var logFile = Filesystem.EndWithPathSeperator(Path.GetTempPath()) +
                              @"torneTecInstallerUpdate\" +
                              @"MSI_" +
                              DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log";

                logAttributes |= LogAttributes.INSTALLLOGATTRIBUTES_APPEND;

                UInt32 res = MsiEnableLog(logLevel, logFile, logAttributes);

                if (0 != res)
                {
                    Logger.Instance.LogWarningMessage($"Setting the MSI loglevel failed. The returned error was: {res} (0x{res:x8}).");
                }
                else
                {
                    Logger.Instance.LogInfoMessage($"Setting the MSI logfile to \"{logFile}\".");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage($"Setting the MSI loglevel failed. Exception: \"{ex.Message}\"");
                Logger.Instance.LogWarningMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
            }
        }

        /// <summary>
        /// Starts a transaction and joins an existing embedded user interface.
        /// </summary>
        /// <param name="transactionName">
        /// Reserved for future use set to null.
        /// </param>
        public static uint BeginTransaction(string transactionName, out uint transactionId)
        {
            Logger.Instance.LogTraceMessage("Begin transaction.");
            uint res;
            try
            {
                // CHAIN_EMBEDDEDUI (1) chains an embedded user interface that is already running
                // into this transaction, instead of closing it (0) or joining it (2).
                res = MsiBeginTransaction(transactionName, MsiTransactionAttributes.MSITRANSACTION_CHAIN_EMBEDDEDUI, out transactionId, out _);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogFatalMessage($"Exception occurred while calling MsiBeginTransaction(): \"{ex.Message}\".");
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                // Out parameters must be assigned on every path, so a thrown call reports
                // transaction id 0 together with 0xA0000001.
                transactionId = 0;
                return 0xA0000001;
            }

            Logger.Instance.LogTraceMessage($"Begin transaction result: {res} (0x{res:x8}).");
            return res;
        }

        public static uint InstallPatch(FileInfo patchFile, string productCode, string installProperties, out bool rebootNeeded)
        {
            var commandLine = new StringBuilder(installProperties);
            // The two inserts at position 0 run in reverse order, so the command line reads
            // "REINSTALL=ALL DSBOOTSTRAP=1 " followed by installProperties. For "FOO=1" it becomes
            // "REINSTALL=ALL DSBOOTSTRAP=1 FOO=1". A null installProperties gives an empty
            // builder, which leaves only the two prefixes and a trailing space.
            commandLine.Insert(0, "DSBOOTSTRAP=1 ");
            commandLine.Insert(0, "REINSTALL=ALL ");

            Logger.Instance.LogTraceMessage($"Install MSI patch: \"{patchFile.FullName}\"");
            Logger.Instance.LogTraceMessage($"CommandLine: \"{commandLine}\"");

            uint res;
            try
            {
                // With INSTALLTYPE_SINGLE_INSTANCE the installer reads the second argument as the
                // product code of the instance to patch, not as a package path. That is why
                // productCode is passed in this position.
                res = MsiApplyPatch(patchFile.FullName, productCode, MsiApplyPatchInstallType.INSTALLTYPE_SINGLE_INSTANCE,
                  commandLine.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage($"Exception occurred while calling MsiApplyPatch() for MSI patch file \"{patchFile.FullName}\": {ex.Message}");
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                // This value is returned when the call throws instead of returning. It matches no
                // case in MsiErrorMessage, so the next trace line reads "Unknown error code.".
                // Each wrapper has its own value (0xA0000001 begin, 0xA0000006 apply, 0xA0000007
                // remove, 0xA0000002 end, shared by commit and rollback), so the result alone
                // shows which call threw.
                res = 0xA0000006;
            }

            Logger.Instance.LogTraceMessage($"MsiApplyPatch() result: \"{res}\" (0x{res:x8})");
            Logger.Instance.LogTraceMessage($"MSI Message: {MsiErrorMessage(res)}.");

            // 1641 (ERROR_SUCCESS_REBOOT_INITIATED) and 3010 (ERROR_SUCCESS_REBOOT_REQUIRED) are
            // success codes, so both become 0 and the restart need moves to rebootNeeded. Callers
            // test only for 0 and must read the flag separately. Once mapped, the raw code is
            // gone, and only the trace lines above still show it.
            if (res == 1641 || res == 3010)
            {
                Logger.Instance.LogTraceMessage(
                    "MsiApplyPatch returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                rebootNeeded = true;
                res = 0;
            }
            else
            {
                rebootNeeded = false;
            }
            return res;
        }

        public static uint UninstallPatch(string patchGuid, string productCode, string installProperties, out bool rebootNeeded)
        {
            var commandLine = new StringBuilder(installProperties);
            // Removal puts only DSBOOTSTRAP=1 ahead of installProperties, with no REINSTALL=ALL.
            // For "FOO=1" the line is "DSBOOTSTRAP=1 FOO=1".
            commandLine.Insert(0, "DSBOOTSTRAP=1 ");

            Logger.Instance.LogTraceMessage($"Uninstall MSI patch: \"{patchGuid}\" from product \"{productCode}\".");
            Logger.Instance.LogTraceMessage($"CommandLine: \"{commandLine}\"");

            uint res;
            try
            {
                // patchGuid goes in as the installer's patch list, which it reads as
                // semicolon-separated patch codes. One code, or several joined by ';', are both
                // accepted, and nothing is checked here.
                res = MsiRemovePatches(patchGuid, productCode, MsiApplyPatchInstallType.INSTALLTYPE_SINGLE_INSTANCE,
                  commandLine.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage(
                    $"Exception occurred while calling MsiRemovePatches() for MSI patch \"{patchGuid}\", productCode \"{productCode}\". Exception: \"{ex.Message}\"");
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                res = 0xA0000007;
            }

            Logger.Instance.LogTraceMessage($"MsiRemovePatches() result: \"{res}\" (0x{res:x8})");
            Logger.Instance.LogTraceMessage($"MSI Message: {MsiErrorMessage(res)}.");

            // This is the same restart mapping as InstallPatch: the caller sees 0 and rebootNeeded
            // set.
            if (res == 1641 || res == 3010)
            {
                Logger.Instance.LogTraceMessage(
                    "MsiRemovePatches returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                rebootNeeded = true;
                res = 0;
            }
            else
            {
                rebootNeeded = false;
            }

            return res;
        }

        /// <summary>
        /// No transaction id is passed here. MsiEndTransaction acts on the transaction this process
        /// opened with BeginTransaction, so call it once, after a successful BeginTransaction and
        /// the patch calls.
        /// </summary>
        public static uint EndTransaction(bool installSuccessful, out bool rebootNeeded)
        {
            uint res;

            if (installSuccessful)
            {
                Logger.Instance.LogTraceMessage("Doing MsiEndTransaction: commit");

                // Installation was successful: only finalize transaction.
                try
                {
                    res = MsiEndTransaction(MsiTransactionState.MSITRANSACTIONSTATE_COMMIT);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogErrorMessage($"Exception occurred while calling MsiEndTransaction(commit): {ex.Message}");
                    res = 0xA0000002;
                }

                // A commit that needs a restart counts as success, and the restart is reported
                // through rebootNeeded.
                if (res == 1641 || res == 3010)
                {
                    Logger.Instance.LogTraceMessage(
                        "MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    rebootNeeded = true;
                    res = 0;
                }
                else
                {
                    rebootNeeded = false;
                }

                // This tests the mapped result, so a restart code is logged as a successful
                // commit.
                if (res == 0)
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction: commit successful");
                }
                else
                {
                    Logger.Instance.LogErrorMessage($"Error on MsiEndTransaction(): commit: {res} (0x{res:x8})");
                    Logger.Instance.LogErrorMessage($"MSI Message: {MsiErrorMessage(res)}.");
                }
            }
            else
            {
                try
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction: initiating a rollback");

                    res = MsiEndTransaction(MsiTransactionState.MSITRANSACTIONSTATE_ROLLBACK);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogErrorMessage($"Exception occurred while calling MsiEndTransaction(rollback): {ex.Message}");
                    Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                    res = 0xA0000002;
                }

                // The rollback also maps the restart codes to 0. Here 0 means only that the
                // rollback finished, not that any patch was applied, so callers must keep their
                // own success state.
                if (res == 1641 || res == 3010)
                {
                    Logger.Instance.LogTraceMessage(
                        "MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    rebootNeeded = true;
                    res = 0;
                }
                else
                {
                    rebootNeeded = false;
                }

                if (res == 0)
                {
                    Logger.Instance.LogTraceMessage("MsiEndTransaction(rollback): successful");
                }
                else
                {
                    Logger.Instance.LogErrorMessage($"Error on MsiEndTransaction(rollback): {res} (0x{res:x8})");
                    Logger.Instance.LogErrorMessage($"MSI Message: {MsiErrorMessage(res)}.");
                }

                Logger.Instance.LogTraceMessage("Install end transaction: end");
            }

            return res;
        }

        /// <summary>
        /// The function returns version information for the MSI that is currently installed on the computer.
        /// </summary>
        public static MsiVersion GetMsiVersion()
        {
            DLLVERSIONINFO msiInfos = new DLLVERSIONINFO();
            // DllGetVersion checks cbSize before filling the structure, so it must be set before
            // the call. Five 32-bit fields give 20 bytes, and adding or reordering fields in
            // DLLVERSIONINFO changes both this size and the layout the native side writes into.
            msiInfos.cbSize = Marshal.SizeOf(msiInfos);

            uint res;
            try
            {
                res = MsiDllGetVersion(ref msiInfos);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage($"Exception occurred while calling MsiDllGetVersion(): \"{ex.Message}\".");
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
                return null;
            }

            // DllGetVersion returns an HRESULT in which 0 is S_OK. Any other value, like an
            // exception, yields null, so callers must handle a missing version.
            if (res != 0)
            {
                Logger.Instance.LogTraceMessage($"MsiDllGetVersion returned the result code: {res} (0x{res:x8}).");
                return null;
            }

            // Only major, minor and build are taken. The fourth part is always 0, and dwPlatformID
            // is read but never used.
            var msiVersion = new MsiVersion(msiInfos.dwMajorVersion, msiInfos.dwMinorVersion, msiInfos.dwBuildNumber,
                0);

            return msiVersion;
        }

        public static string GetInstalledProductVersion(string productCode)
        {
            // A null code throws before any installer call. An empty string is passed through to
            // the installer.
            if (productCode == null)
            {
                throw new ArgumentNullException("productCode", Resources.Error_ParameterProductCodeNotNull);
            }

            string value;

            // There is no try block here, unlike the other wrappers, so exceptions from the
            // interop call reach the caller unchanged.
            uint result = MsInstallerComInterop.MsiGetProductInfo(productCode,
              MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out value);

            // 1605 is the "only valid for products that are currently installed" code, and it is
            // the only result that yields null. Every other nonzero result throws
            // MsiHelperException, as does an empty version string, so a null return always means
            // the product is not installed.
            if (result == 1605)
            {
                // The product code is not installed.
                Logger.Instance.LogDebugMessage($"The product \"{productCode}\" is not installed.");
                return null;
            }

            if (result != 0)
            {
                Logger.Instance.LogErrorMessage($"Can't get MSI version of product \"{productCode}\". Error \"{result}\".");
                throw new MsiHelperException($"Can't get MSI version of product \"{productCode}\". Error \"{result}\".");
            }

            if (string.IsNullOrEmpty(value))
            {
                Logger.Instance.LogErrorMessage($"The MSI version of product \"{productCode}\" is null or empty.");
                throw new MsiHelperException("The MSI version of product \"" + productCode + "\" is null or empty.");
            }

            return value;
        }
    }

    /// <summary>
    /// Thrown by GetInstalledProductVersion when the installer reports an error other than "not
    /// installed", or returns an empty version.
    /// </summary>
    [Serializable]
    public class MsiHelperException : Exception
    {
        public MsiHelperException()
        {
        }

        public MsiHelperException(string msg) : base(msg)
        {
        }
    }
}
