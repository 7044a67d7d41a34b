using System;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// Constants AND definitions for custom tables in Msi installation packages.
    /// </summary>
    /// <remarks>
    /// This table should contain constant values which are compiled into
    /// torneTec.SetupGen.Helpers.dll that will be used by the MergerModCompiler.
    /// </remarks>
    public static class MsiContainerConstants
    {
        #region Definitions

        /// <summary>
        /// Definition of the format of the table "CT_BS_Action".
        /// </summary>
        public static MsInstallerDbTableDefinition BSActionsCustomTableFormat = new MsInstallerDbTableDefinition(
            BSActionsCustomTableName,
            BSActionsCustomTableNumColumns,
            new string[]
            {
                "Name",
                "QueryValue",
                "IsUI",
                "Executable",
                "TrueActionArguments",
                "FalseActionArguments",
                "UiErrorMessage",
                "IsVital",
                "ExecutePostMsiInstall",
                "SequenceNumber",
                "IsInternal"
            },
            new string[]
            {
                "S255", "S255", "i2", "S255", "S255", "S255", "S255", "i2", "i2", "i4", "i2",
            }
            );

        /// <summary>
        /// Definition of the format of the table "Feature".
        /// </summary>
        public static MsInstallerDbTableDefinition FeatureTableFormat = new MsInstallerDbTableDefinition(
            FeatureTableName,
            FeatureTableNumColumns,
            new string[]
            {
                "Feature",
                "Feature_Parent",
                "Title",
                "Description",
                "Display",
                "Level",
                "Directory_",
                "Attributes"
            },
            new string[]
            {
                "s38", "S38", "L64", "L255", "I2", "i2", "S72", "i2"
            }
            );

        /// <summary>
        /// Definition of the format of the table "CT_BS_Info".
        /// </summary>
        public static MsInstallerDbTableDefinition BSInfoCustomTableFormat = new MsInstallerDbTableDefinition(
            BSInfoCustomTableName,
            BSInfoCustomTableNumColumns,
            new string[]
            {
                "Property",
                "Value"
            },
            new string[]
            {
                "S0", "S0",
            }
            );

        /// <summary>
        /// Definition of the format of the table "Property".
        /// </summary>
        public static MsInstallerDbTableDefinition PropertyTableFormat = new MsInstallerDbTableDefinition(
            PropertyTableName,
            PropertyTableNumColumns,
            new string[]
            {
                "Property",
                "Value"
            },
            new string[]
            {
                "s72", "l0"
            }
            );

        /// <summary>
        /// Definition of the format of the table "CT_Custom_Properties".
        /// </summary>
        public static MsInstallerDbTableDefinition CustomPropertyTableFormat = new MsInstallerDbTableDefinition(
            CustomPropertyTableName,
            CustomPropertyTableNumColumns,
            new string[]
            {
                "Property", "Value",
            },
            new string[]
            {
                "S0", "S0",
            }
            );


        /// <summary>
        /// Definition of the format of the table "CustomAction".
        /// </summary>
        public static MsInstallerDbTableDefinition CustomActionTableFormat = new MsInstallerDbTableDefinition(
            CustomActionTableName,
            CustomActionTableNumColumns,
            new string[]
            {
                "Action",
                "Type",
                "Source",
                "Target",
                "ExtendedType"
            },
            new string[]
            {
                "s72", "i2", "S72", "S255", "I4"
            }
            );


        /// <summary>
        /// Definition of the format of the table "CT_BS_Binaries" - Merger_Mod Compiler version.
        /// </summary>
        public static MsInstallerDbTableDefinition BSBinariesTableFormat = new MsInstallerDbTableDefinition(
            BSBinariesTableName,
            BSBinariesTableNumColumns,
            new string[]
            {
                "Name",
                "Value",
                "Length"
            },
            new string[]
            {
                "S255",
                "v0",
                "i4"
            }
            );

        /// <summary>
        /// Definition of the format of the table "Shortcut".
        /// </summary>
        public static MsInstallerDbTableDefinition ShortcutTableFormat = new MsInstallerDbTableDefinition(
            ShortcutTableName,
            ShortcutTableNumColumns,
            new string[]
            {
                "Shortcut",
                "Directory_",
                "Name",
                "Component_",
                "Target",
                "Arguments",
                "Description",
                "Hotkey",
                "Icon_",
                "IconIndex",
                "ShowCmd",
                "WkDir",
                "DisplayResourceDLL",
                "DisplayResourceId",
                "DescriptionResourceDLL",
                "DescriptionResourceId"
            },
            new string[]
            {
                "s72", "s72", "l128", "s72", "s72", "S255", "L255", "I2", "S72", "I2", "I2", "S72", "S255", "I2", "S255", "I2"
            }
            );

        /// <summary>
        /// Definition of the format of the table "Component".
        /// </summary>
        public static MsInstallerDbTableDefinition ComponentTableFormat = new MsInstallerDbTableDefinition(
            ComponentTableName,
            ComponentTableNumColumns,
            new string[]
            {
                "Component",
                "ComponentId",
                "Directory_",
                "Attributes",
                "Condition",
                "KeyPath"
            },
            new string[]
            {
                "s72", "s38", "s72", "I2", "s255", "s72"
            }
            );


        /// <summary>
        /// Definition of the format of the table "InstallExecuteSequence".
        /// </summary>
        public static MsInstallerDbTableDefinition InstallExecuteSequenceFormat = new MsInstallerDbTableDefinition(
            InstallExecuteSequenceName,
            InstallExecuteSequenceColumns,
            new string[]
            {
                "Action",
                "Condition",
                "Sequence"
            },
            new string[]
            {
                "s72", "s255", "I2"
            }
            );

        /// <summary>
        /// Definition of the format of the table "WixFirewallException".
        /// </summary>
        public static MsInstallerDbTableDefinition WixFirewallExceptionFormat = new MsInstallerDbTableDefinition(
            WixFirewallExceptionName,
            WixFirewallExceptionColumns,
            new string[]
            {
                "WixFirewallException",
                "Name",
                "RemoteAddresses",
                "Port",
                "Protocol",
                "Program",
                "Attributes",
                "Profile",
                "Component_",
                "Description"
            },
            new string[]
            {
                "s72", "L255", "s0", "s0", "I2", "s255", "I4", "I4", "s72", "s255"
            }
            );

        #endregion


        #region CT_BS_Action

        /// <summary>
        /// Custom table name for the BS custom actions table.
        /// </summary>
        public const string BSActionsCustomTableName = "CT_BS_Action";

        /// <summary>
        /// Number of columns in the BS actions custom table.
        /// </summary>
        public const uint BSActionsCustomTableNumColumns = 11;

        /// <summary>
        /// SQL statement to select all rows of the BS custom actions table.
        /// </summary>
        public const string BSActionsCustomTableSqlSelectAll = @"SELECT * FROM `CT_BS_Action`";

        #endregion

        #region Features

        /// <summary>
        /// The private RegTools feature id.
        /// </summary>
        public const string PrivateRegToolsFeatureId = "REGTOOLS";

        /// <summary>
        /// Name of the standard Msi table with the contents of the packages and their hierarchy.
        /// </summary>
        public const string FeatureTableName = "Feature";

        /// <summary>
        /// Number of columns in the Msi database table "Feature".
        /// </summary>
        public const int FeatureTableNumColumns = 8;

        /// <summary>
        /// SQL statement to select all rows of the Feature table.
        /// </summary>
        public const string FeaturesTableSqlSelectAll = @"SELECT * FROM `Feature`";

        /// <summary>
        /// Regex pattern to convert the msi feature id to the guid string.
        /// Format will be "_" 32-Hexdigits + 4-digit-number.
        /// </summary>
        public const string FeatureIDToGuidRegex = @"^_([0-9a-fA-F]{32})[0-9]{4}$";

        #endregion

        #region CT_BS_Info

        /// <summary>
        /// Name of the custom table with the torneTec Msi infos.
        /// </summary>
        public const string BSInfoCustomTableName = "CT_BS_Info";

        /// <summary>
        /// Number of columns in the Msi database table "CT_BS_Info"
        /// </summary>
        public const uint BSInfoCustomTableNumColumns = 2;

        /// <summary>
        /// SQL statement to select all rows of the BSInfo table.
        /// </summary>
        /// <remarks>
        /// Should be a BS-Msi-spec standard table.
        /// </remarks>
        public const string BSInfoCustomTableSqlSelectAll = @"SELECT * FROM `CT_BS_Info`";

        #endregion

        #region Properties

        /// <summary>
        /// Name of the Msi table containing the properties.
        /// </summary>
        public const string PropertyTableName = "Property";

        /// <summary>
        /// Number of columns of the property table.
        /// </summary>
        public const uint PropertyTableNumColumns = 2;

        /// <summary>
        /// Name of the Msi canonical internal table for custom properties.
        /// </summary>
        public const string CustomPropertyTableName = "CT_Custom_Properties";

        /// <summary>
        /// Number of columns of the custom property table.
        /// </summary>
        public const uint CustomPropertyTableNumColumns = 2;

        /// <summary>
        /// SQL statement to select all rows of the custom Property table.
        /// </summary>
        public const string CustomPropertyTableSqlSelectAll = @"SELECT * FROM `CT_Custom_Properties`";

        #region CustomAction

        /// <summary>
        /// Name of the Msi standard table containing the custom actions table.
        /// </summary>
        public const string CustomActionTableName = "CustomAction";

        /// <summary>
        /// Number of columns in the "CustomAction" table.
        /// </summary>
        public const uint CustomActionTableNumColumns = 5;

        #endregion

        /// <summary>
        /// SQL statement to select all rows of the Property table.
        /// </summary>
        public const string PropertyTableSqlSelectAll = @"SELECT * FROM `Property`";

        /// <summary>
        /// SQL statement to select all rows of the CustomAction table.
        /// </summary>
        public const string CustomActionTableSqlSelectAll = @"SELECT * FROM `CustomAction`";

        /// <summary>
        /// Regex-pattern to recognize the dsp-Msi-custom-action-name for setting properties to already existing features.
        /// </summary>
        public const string CustomActionNameToSetDirPropertyNameRegex = @"^SetDir([A-Z0-9_]+)$";

        /// <summary>
        /// Regex-pattern to recognize the dsp-Msi-custom-action-name for hiding (Control.Visible = 0) or showing (Control.Visible = 1) of user interface components.
        /// </summary>
        public const string CustomActionNameToSetGuiPropPropertyNameRegex = @"^SetGuiProp([A-Z0-9_]+)$";

        #endregion

        #region CT_BS_Binaries

        /// <summary>
        /// Name of the custom temp table with binary stream data.
        /// </summary>
        public const string BSBinariesTableName = "CT_BS_Binaries";

        /// <summary>
        /// Number of columns in the Msi database table "CT_BS_Binaries"
        /// </summary>
        public const int BSBinariesTableNumColumns = 3;

        /// <summary>
        /// SQL statement to select the Stream-Data depeding on the streams name.
        /// </summary>
        public const string BSBinariesTableSqlSelectRow = @"SELECT * FROM `{0}` WHERE `Name` = '{1}'";


        /// <summary>
        /// Name of the table row storing the reduced package.
        /// </summary>
        public const string ReducedPackageDBBinaryTableRowName = "ReducedPackageDB";

        /// <summary>
        /// Name of the table row storing the cumulative package.
        /// </summary>
        public const string CumulativePackageDBBinaryTableRowName = "CumulativePackageDB";

        /// <summary>
        /// Name of the table row storing binary actions.
        /// </summary>
        public const string ActionBinaryTableRowName = "Dialogs";

        #endregion

        #region table entry names

        /// <summary>       
        /// Path to the 'Path' environment variable extension store (MSI-Property: "DspInstExecSearchPath").
        /// </summary>
        public const string PathExtensionInfoStoreName = @"DspInstExecSearchPath";


        /// <summary>
        /// Name of the Msi property storing the actions "Install[In]/Transform" (MSI-Property: "MsiInstallSequence").
        /// </summary>
        public const string MsiInstallSequenceInfoStoreName = @"MsiInstallSequence";

        #endregion

        #region Msi properties

        /// <summary>
        /// Name of the canonical Msi property storing the main product code (MSI-Property: "MAINPRODUCTCODE").
        /// </summary>
        public const string MainProductCodePropertyName = @"MAINPRODUCTCODE";


        /// <summary>
        /// Name of the Msi property determinig the transformations of the package (MSI-Property: "Transformations")
        /// Default: IF(NOT TRANSFORMS AND PATCH = 1 AND NOT PATCHURL AND NOT PATCHNEWSOURCEPATH, "File", "")
        /// </summary>
        public const string InfoStoreTransformsEnabledPropertyName = @"Transformations";

        /// <summary>
        /// Name of the Msi property storing the transformation name prefix (MSI-Property: "TransformationsNamePrefix")
        /// </summary>
        public const string InfoStoreTransformationNamePrefixPropertyName = @"TransformationsNamePrefix";

        /// <summary>
        /// Prefix for the transformations of the package (Default: "_Set ")
        /// </summary>
        public const string InfoStoreDefaultTransformationNamePrefix = @"_Set ";

        #endregion

        #region other properties

        /// <summary>
        /// Default transformation display name template. (Default: "({0})")
        /// </summary>
        public const string InfoStoreDefaultTransformationDisplayNameTemplate = @"({0})";

        #endregion

        /// <summary>       
        /// Info store index entry name to store the $(Instance) name.
        /// </summary>
        public const string InfoStoreInstanceName = @"INSTANCE";

        /// <summary>
        /// Info store index entry name to store the $(UIInstance) name.
        /// </summary>
        public const string InfoStoreUIInstanceName = @"UIINSTANCE";

        #region Shortcut

        /// <summary>
        /// Name of the Msi standard table containing the shortcuts.
        /// </summary>
        public const string ShortcutTableName = "Shortcut";

        /// <summary>
        /// Number of columns in the "Shortcut" table.
        /// </summary>
        public const int ShortcutTableNumColumns = 16;

        /// <summary>
        /// SQL statement to select all rows of the Shortcut table.
        /// </summary>
        public const string ShortcutTableSqlSelectAll = @"SELECT * FROM `Shortcut`";

        #endregion

        #region Component

        /// <summary>
        /// Name of the Msi standard table containing the components.
        /// </summary>
        public const string ComponentTableName = "Component";

        /// <summary>
        /// Number of columns in the "Component" table.
        /// </summary>
        public const int ComponentTableNumColumns = 6;

        /// <summary>
        /// SQL statement to select all rows of the Component table.
        /// </summary>
        public const string ComponentTableSqlSelectEntry = @"SELECT * FROM `Component`";


        /// <summary>
        /// Name of the Msi standard table containing the install execute sequence.
        /// </summary>
        public const string InstallExecuteSequenceName = "InstallExecuteSequence";

        /// <summary>
        /// Number of columns in the "InstallExecuteSequence" table.
        /// </summary>
        public const int InstallExecuteSequenceColumns = 3;



        /// <summary>
        /// SQL statement to select all rows of the InstallExecuteSequence table.
        /// </summary>
        public const string InstallExecuteSequenceSqlStatement = @"SELECT * FROM `InstallExecuteSequence`";
                     
        #endregion

        #region WixFirewallException

        /// <summary>
        /// Name of the table containing the WIX firewall exceptions.
        /// </summary>
        public const string WixFirewallExceptionName = "WixFirewallException";

        /// <summary>
        /// Number of columns in the "WixFirewallException" table.
        /// </summary>
        public const int WixFirewallExceptionColumns = 10;

        /// <summary>
        /// SQL statement to select all rows of the WixFirewallException table.
        /// </summary>
        public const string WixFirewallExceptionSqlStatement = @"SELECT * FROM `WixFirewallException`";
                     
        #endregion

    }       // end of class MsiContainerConstants
}       // end of namespace torneTec.SetupGen.Helpers.MsiFileAccess
