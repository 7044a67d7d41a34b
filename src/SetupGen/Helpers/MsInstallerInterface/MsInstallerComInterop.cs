using System;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Microsoft Windows Installer (MSI) service interface certain functions wrapped in C#.
    /// </summary>
    public static class MsInstallerComInterop
    {
        // if possible use supplied classes,
        // not API functions defined here, ...

        #region Enums

        /// <summary>
        /// MSI installer states (see MsiConfigureProduct)
        /// </summary>
        public enum MsiInstallState : int
        {
            /// <summary>
            /// Advertise the product
            /// </summary>
            INSTALLSTATE_ADVERTISED = 1,

            /// <summary>
            /// Remove the application from the target environment
            /// </summary>
            INSTALLSTATE_ABSENT = 2,

            /// <summary>
            /// Install the product to run locally
            /// </summary>
            INSTALLSTATE_LOCAL = 3,

            /// <summary>
            /// Install the product to run from source
            /// </summary>
            INSTALLSTATE_SOURCE = 4,

            /// <summary>
            /// Use product default
            /// </summary>
            INSTALLSTATE_DEFAULT = 5
        }

        /// <summary>
        /// Application levels for installation
        /// </summary>
        public enum InstallLevel : int
        {
            /// <summary>
            /// 0 lets the package use its own default level. 0xFFFF requests the maximum, so every
            /// feature gets installed.
            /// </summary>
            INSTALLLEVEL_DEFAULT = 0,
            INSTALLLEVEL_MINIMUM = 1,
            INSTALLLEVEL_MAXIMUM = 0xFFFF
        }

        /// <summary>
        /// <see cref="MsiSetInternalUI"/>
        /// This enumerator specifies the UILevel used during product installation.
        /// </summary>
        [Flags]
        public enum INSTALLUILEVEL : int
        {
            /// <summary>
            /// The values 0 to 5 are mutually exclusive base levels. The bit values from 0x20
            /// upward are modifiers that are ORed onto one base level, for example
            /// INSTALLUILEVEL_BASIC | INSTALLUILEVEL_PROGRESSONLY.
            /// </summary>
            INSTALLUILEVEL_NOCHANGE = 0,
            INSTALLUILEVEL_DEFAULT = 1,
            INSTALLUILEVEL_NONE = 2,
            INSTALLUILEVEL_BASIC = 3,
            INSTALLUILEVEL_REDUCED = 4,
            INSTALLUILEVEL_FULL = 5,
            INSTALLUILEVEL_ENDDIALOG = 0x80,
            INSTALLUILEVEL_PROGRESSONLY = 0x40,
            INSTALLUILEVEL_HIDECANCEL = 0x20,
            INSTALLUILEVEL_SOURCERESONLY = 0x100
        }

        /// <summary>
        /// <see cref="MsiEnableLogMode"/>
        /// This enumerator specifies the messages logged when using MsiEnableLog.
        /// </summary>
        [Flags]
        public enum MsiInstallMessage : int
        {
            /// <summary>
            /// The message type sits in the high byte, so shifting right by 24 gives its index.
            /// MsiEnableLogMode builds its flag bits from that index.
            /// </summary>
            INSTALLMESSAGE_FATALEXIT = 0x00000000, // premature termination, possibly fatal OOM
            INSTALLMESSAGE_ERROR = 0x01000000, // formatted error message
            INSTALLMESSAGE_WARNING = 0x02000000, // formatted warning message
            INSTALLMESSAGE_USER = 0x03000000, // user request message
            INSTALLMESSAGE_INFO = 0x04000000, // informative message for log
            INSTALLMESSAGE_FILESINUSE = 0x05000000, // list of files in use that need to be replaced
            INSTALLMESSAGE_RESOLVESOURCE = 0x06000000, // request to determine a valid source location
            INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000, // insufficient disk space message
            INSTALLMESSAGE_ACTIONSTART = 0x08000000, // start of action: action name & description
            INSTALLMESSAGE_ACTIONDATA = 0x09000000, // formatted data associated with individual action item
            INSTALLMESSAGE_PROGRESS = 0x0A000000, // progress gauge info: units so far, total
            INSTALLMESSAGE_COMMONDATA = 0x0B000000, // product info for dialog: language Id, dialog caption
            INSTALLMESSAGE_INITIALIZE = 0x0C000000, // sent prior to UI initialization, no string data
            INSTALLMESSAGE_TERMINATE = 0x0D000000, // sent after UI termination, no string data
            INSTALLMESSAGE_SHOWDIALOG = 0x0E000000, // sent prior to display or authored dialog or wizard
            INSTALLMESSAGE_RMFILESINUSE = 0x19000000, // RMS Files In Use
            INSTALLMESSAGE_INSTALLSTART = 0x1A000000, // Install Begins
            INSTALLMESSAGE_INSTALLEND = 0x1B000000 // Install Ends
        }

        /// <summary>
        /// <see cref="MsiEnableLogMode"/>
        /// </summary>
        [Flags]
        public enum MsiEnableLogMode : uint
        {
            /// <summary>
            /// Each log mode bit is 1 shifted left by the message index. For example,
            /// INSTALLMESSAGE_ERROR 0x01000000 &gt;&gt; 24 = 1 gives bit 0x2, and FATALEXIT (index
            /// 0) gives bit 0x1. Keep these in step with MsiInstallMessage.
            /// </summary>
            INSTALLLOGMODE_FATALEXIT = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_FATALEXIT >> 24)),
            INSTALLLOGMODE_ERROR = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_ERROR >> 24)),
            INSTALLLOGMODE_WARNING = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_WARNING >> 24)),
            INSTALLLOGMODE_USER = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_USER >> 24)),
            INSTALLLOGMODE_INFO = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_INFO >> 24)),
            INSTALLLOGMODE_FILESINUSE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_FILESINUSE >> 24)),
            INSTALLLOGMODE_RESOLVESOURCE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_RESOLVESOURCE >> 24)),
            INSTALLLOGMODE_OUTOFDISKSPACE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_OUTOFDISKSPACE >> 24)),
            INSTALLLOGMODE_ACTIONSTART = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_ACTIONSTART >> 24)),
            INSTALLLOGMODE_ACTIONDATA = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_ACTIONDATA >> 24)),
            INSTALLLOGMODE_COMMONDATA = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_COMMONDATA >> 24)),
            INSTALLLOGMODE_PROPERTYDUMP = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_PROGRESS >> 24)),
            INSTALLLOGMODE_VERBOSE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_INITIALIZE >> 24)),
            INSTALLLOGMODE_EXTRADEBUG = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_TERMINATE >> 24)),
            INSTALLLOGMODE_LOGONLYONERROR = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_SHOWDIALOG >> 24)),
            INSTALLLOGMODE_PROGRESS = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_PROGRESS >> 24)),
            INSTALLLOGMODE_INITIALIZE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_INITIALIZE >> 24)),
            INSTALLLOGMODE_TERMINATE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_TERMINATE >> 24)),
            INSTALLLOGMODE_SHOWDIALOG = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_SHOWDIALOG >> 24)),
            INSTALLLOGMODE_RMFILESINUSE = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_RMFILESINUSE >> 24)),
            INSTALLLOGMODE_INSTALLSTART = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_INSTALLSTART >> 24)),
            INSTALLLOGMODE_INSTALLEND = (1 << ((int)MsiInstallMessage.INSTALLMESSAGE_INSTALLEND >> 24))
        }

        /// <summary>
        /// <see cref="MsiEnableLog"/>
        /// </summary>
        [Flags]
        public enum LogAttributes : uint
        {
            /// <summary>
            /// Each value is a separate bit, so the flags can be combined and tested with
            /// HasFlag.
            /// </summary>
            INSTALLLOGATTRIBUTES_APPEND = 0x1,
            INSTALLLOGATTRIBUTES_FLUSHEACHLINE = 0x2
        }

        /// <summary>
        /// Determines how the transaction handling will be done.
        /// </summary>
        public enum MsiTransactionAttributes : uint
        {
            /// <summary>
            /// No special handling of the embedded UI.
            /// </summary>
            MSITRANSACTION_CLOSE_EXISTING_EMBEDDEDUI = 0,

            /// <summary>
            /// Keeps the embedded UI running until the transaction is complete.
            /// </summary>
            MSITRANSACTION_CHAIN_EMBEDDEDUI = 1,

            /// <summary>
            /// Transfers the embedded UI of the original installation to the transaction.
            /// </summary>
            MSITRANSACTION_JOIN_EXISTING_EMBEDDEDUI = 2
        }

        /// <summary>
        /// Specifies whether you want to commit or rollback the transaction
        /// </summary>
        public enum MsiTransactionState : uint
        {
            /// <summary>
            /// Discards all changes done in the scope of the associated MSI transaction.
            /// </summary>
            MSITRANSACTIONSTATE_ROLLBACK = 0x0,

            /// <summary>
            /// Commits all the changes done in the scope of the associated MSI transaction.
            /// </summary>
            MSITRANSACTIONSTATE_COMMIT = 0x1
        }

        /// <summary>
        /// Defines, which "type" of product reinstall should be performed.
        /// </summary>
        [Flags]
        public enum Reinstallmode : int
        {
            /// <summary>
            /// verify package integrity
            /// </summary>
            Repair = 0x01,

            /// <summary>
            /// install file if missing
            /// </summary>
            FileMissing = 0x02,

            /// <summary>
            /// install file if an older version exists
            /// </summary>
            FileOlderVersion = 0x04,

            /// <summary>
            /// install file if equal version exists
            /// </summary>
            FileEqualVersion = 0x08,

            /// <summary>
            /// install file if not exactly equal
            /// </summary>
            FileExact = 0x10,

            /// <summary>
            /// verify file integrity
            /// </summary>
            FileVerify = 0x20,

            /// <summary>
            /// replace file all the time
            /// </summary>
            FileReplace = 0x40,

            /// <summary>
            /// rewrite machine registry data
            /// </summary>
            MachineData = 0x80,

            /// <summary>
            /// rewrite user registry data
            /// </summary>
            UserData = 0x100,

            /// <summary>
            /// rewrite all application shortcuts
            /// </summary>
            Shortcut = 0x200,

            /// <summary>
            /// recache the package
            /// </summary>
            Package = 0x400
        }
        #endregion

        #region Constants

        // These values identify Microsoft Installer properties that are global to all
        // Microsoft Installer packages.

        public static string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        public static string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
        public static string INSTALLPROPERTY_HELPLINK = "HelpLink";
        public static string INSTALLPROPERTY_HELPTELEPHONE = "HelpTelephone";
        public static string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";
        public static string INSTALLPROPERTY_INSTALLSOURCE = "InstallSource";
        public static string INSTALLPROPERTY_INSTALLDATE = "InstallDate";
        public static string INSTALLPROPERTY_PUBLISHER = "Publisher";
        public static string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
        public static string INSTALLPROPERTY_URLINFOABOUT = "URLInfoAbout";
        public static string INSTALLPROPERTY_URLUPDATEINFO = "URLUpdateInfo";
        public static string INSTALLPROPERTY_VERSIONMINOR = "VersionMinor";
        public static string INSTALLPROPERTY_VERSIONMAJOR = "VersionMajor";
        public static string INSTALLPROPERTY_PRODUCTID = "ProductID";
        public static string INSTALLPROPERTY_REGCOMPANY = "RegCompany";
        public static string INSTALLPROPERTY_REGOWNER = "RegOwner";
        public static string INSTALLPROPERTY_UNINSTALLABLE = "Uninstallable";
        /// <summary>
        /// Product state and patch state share the same property name. Which one is meant depends
        /// on the API that receives it.
        /// </summary>
        public static string INSTALLPROPERTY_PRODUCTSTATE = "State";        // integer
        public static string INSTALLPROPERTY_PATCHSTATE = "State";        // integer
        public static string INSTALLPROPERTY_PATCHTYPE = "PatchType";
        public static string INSTALLPROPERTY_LUAENABLED = "LUAEnabled";      // string
        public static string INSTALLPROPERTY_DISPLAYNAME = "DisplayName";
        public static string INSTALLPROPERTY_MOREINFOURL = "MoreInfoURL";

        // Return codes of the Msi* functions used here.
        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_UNKNOWN_PRODUCT = 1605;

        #endregion

        #region DLL Import

        /// <summary>
        /// Starts a new transaction or joins an existing transaction. See <see cref="MsiTransactionAttributes"/>.
        /// </summary>
        /// <param name="transactionName">
        /// Optional name for the transaction chain.
        /// </param>
        /// <param name="transactionAttributes">
        /// Defines the way the new transaction is to be handled.
        /// </param>
        /// <param name="transactionID">
        /// Receives the transaction ID.
        /// </param>
        /// <param name="changeOfOwnerEvent">
        /// Receives a handle to an event which gets signaled when the ownership of the transaction changes.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiBeginTransactionW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiBeginTransaction(string transactionName,
                                                             MsiTransactionAttributes transactionAttributes,
                                                             out uint transactionID,
                                                             out IntPtr changeOfOwnerEvent);

        /// <summary>
        /// Performs a commit or rollback on all performed actions within an MSI transaction. See <see cref="MsiTransactionState"/>.
        /// </summary>
        /// <param name="transactionState">
        /// Determines if the actions within this transactions have to be rolled back or committed.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiEndTransaction(MsiTransactionState transactionState);

        /// <summary>
        /// This function installs a product.
        /// </summary>
        /// <param name="packagePath">
        /// The complete path of the installation package (.msi file).
        /// </param>
        /// <param name="commandLine">
        /// Command-line properties to pass to the Windows Installer service.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiInstallProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiInstallProduct(string packagePath, string commandLine);

        /// <summary>
        /// Sets the internal UI level.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true)]
        public static extern int MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        /// <summary>
        /// This function reinstalls a product.
        /// </summary>
        /// <param name="productCode">
        /// The product-code GUID of the product to reinstall.
        /// </param>
        /// <param name="reinstallMode">
        /// A bitmask that specifies how to reinstall the product.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiReinstallProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiReinstallProduct(string productCode, Reinstallmode reinstallMode);

        /// <summary>
        /// This function configures a product, including installation, update, and removal of the product as well as
        /// repair for the specified registered product in the system.
        /// </summary>
        /// <param name="product">
        /// Specifies the registered product-code GUID of the product to configure.
        /// </param>
        /// <param name="installLevel">
        /// Specifies the installation level.
        /// </param>
        /// <param name="installState">
        /// Specifies how to configure the product.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiConfigureProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiConfigureProduct(string product,
                                                             InstallLevel installLevel,
                                                             MsiInstallState installState);

        /// <summary>
        /// This function configures a product, including installation, update, and removal of the product as well as
        /// repair for the specified registered product in the system. This function performs the same as
        /// MsiConfigureProduct, but allows you to specify additional properties on the command-line.
        /// </summary>
        /// <param name="product">
        /// Specifies the registered product-code GUID of the product to configure.
        /// </param>
        /// <param name="installLevel">
        /// Specifies the installation level.
        /// </param>
        /// <param name="installState">
        /// Specifies how to configure the product.
        /// </param>
        /// <param name="commandLine">
        /// Additional command-line properties to pass to the Windows Installer service.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiConfigureProductExW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiConfigureProductEx(string product,
                                                               InstallLevel installLevel,
                                                               MsiInstallState installState,
                                                               string commandLine);

        /// <summary>
        /// This function configures a single feature for the specified product.
        /// </summary>
        /// <param name="product">
        /// The product-code GUID of the product to configure.
        /// </param>
        /// <param name="feature">
        /// The feature name.
        /// </param>
        /// <param name="installState">
        /// The requested installState for the feature.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiConfigureFeatureW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiConfigureFeature(string product,
                                                             string feature,
                                                             MsiInstallState installState);

        /// <summary>
        /// This function enables logging for all installations.
        /// </summary>
        /// <param name="logMode">
        /// A bitmask that specifies the messages logged.
        /// </param>
        /// <param name="logFile">
        /// An absolute path specifying the log file to be used. If the specified file already exists
        /// and the attributes parameter does not request appending, that file will be overwritten.
        /// </param>
        /// <param name="attributes">
        /// Specifies whether the log file is continually flushed.
        /// </param>
        /// <returns>
        /// 0 (ERROR_SUCCESS) on success, otherwise a Windows Installer error code.
        /// </returns>
        [DllImport("msi.dll", EntryPoint = "MsiEnableLogW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiEnableLog(MsiEnableLogMode logMode, string logFile, LogAttributes attributes);

        /// <summary>
        /// This is private because the raw call needs a caller-managed buffer and a length in/out
        /// parameter. Use the MsiGetProductInfo wrapper instead.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "MsiGetProductInfoW")]
        private static extern uint __MsiGetProductInfo(string product, string property, StringBuilder value,
                                                       ref uint valueCapacity);

        /// <summary>
        /// Retrieves the value of a product property.
        /// Returns 0 on success, otherwise a Windows Installer error code.
        /// </summary>
        public static uint MsiGetProductInfo(string product, string property, out string value)
        {
            // Reads a product property through a fixed 512-character buffer and retries once with
            // a larger buffer if the value does not fit.
            uint ret = 0;
            StringBuilder v;
            v = new StringBuilder(512);
            uint l = (uint)v.Capacity;
            ret = __MsiGetProductInfo(product, property, v, ref l);
            // 234 is ERROR_MORE_DATA. In that case the first call has written the required length
            // into l, not counting the terminating null character.
            if (234 == ret)
            {
                // Adds room for the null terminator. For example, a 600-character value reports l
                // = 600, so the buffer grows to 601 before the second call.
                l++;
                v.Capacity = (int)l;
                ret = __MsiGetProductInfo(product, property, v, ref l);
            }

            // value is set on every path, including failure. On failure it holds whatever is in
            // the buffer, so callers must check the return code before using it.
            value = v.ToString();
            return ret;
        }

        /// <summary>
        /// Closes every open installer handle in the process, including handles that other code
        /// still holds.
        /// </summary>
        [DllImport("msi.dll", SetLastError = false, ExactSpelling = true)]
        public static extern uint MsiCloseAllHandles();

        #endregion
    }
}
