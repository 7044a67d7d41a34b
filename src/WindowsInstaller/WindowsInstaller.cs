namespace WindowsInstaller
{
    #pragma warning disable 1591

    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The MsiAdvertiseProductPlatform enumeration
    /// </summary>
    public enum MsiAdvertiseProductPlatform
    {
        
        /// <summary>
        /// <para>Advertise the product based on the current platform.</para>
        /// </summary>
        msiAdvertiseCurrentPlatform = 0,
        
        /// <summary>
        /// <para>Advertise the Intel IA32 version of the product.</para>
        /// </summary>
        msiAdvertiseX86Platform = 1,
        
        /// <summary>
        /// <para>Advertise the Intel IA64 version of the product.</para>
        /// </summary>
        msiAdvertiseIA64Platform = 2,
        
        /// <summary>
        /// <para>Advertise the AMD AMD64 or Intel EM64T version of the product.</para>
        /// </summary>
        msiAdvertiseX64Platform = 4,
    }
    
    /// <summary>
    /// The MsiAdvertiseProductContext enumeration
    /// </summary>
    public enum MsiAdvertiseProductContext
    {
        
        /// <summary>
        /// <para>Advertise the product for the entire machine.</para>
        /// </summary>
        msiAdvertiseProductMachine = 0,
        
        /// <summary>
        /// <para>Advertise the product for the current user.</para>
        /// </summary>
        msiAdvertiseProductUser = 1,
    }
    
    /// <summary>
    /// The MsiAdvertiseProductOptions enumeration
    /// </summary>
    public enum MsiAdvertiseProductOptions
    {
        
        /// <summary>
        /// <para>Does not advertise a unique instance.</para>
        /// </summary>
        msiAdvertiseDefault = 0,
        
        /// <summary>
        /// <para>Advertise the product as a unique instance.</para>
        /// </summary>
        msiAdvertiseSingleInstance = 1,
    }
    
    /// <summary>
    /// The MsiAdvertiseScriptFlags enumeration
    /// </summary>
    public enum MsiAdvertiseScriptFlags
    {
        
        /// <summary>
        /// <para>Create advertise script with cache information.</para>
        /// </summary>
        msiAdvertiseScriptCacheInfo = 1,
        
        /// <summary>
        /// <para>Create advertise script with all desktop shortcut actions.</para>
        /// </summary>
        msiAdvertiseScriptShortcuts = 4,
        
        /// <summary>
        /// <para>Create advertise script for a product advertised to the local machine.</para>
        /// </summary>
        msiAdvertiseScriptMachineAssign = 8,
        
        /// <summary>
        /// <para>Create advertise script to register configuration data.</para>
        /// </summary>
        msiAdvertiseScriptConfigurationRegistration = 32,
        
        /// <summary>
        /// <para>Validate the list of transforms.</para>
        /// </summary>
        msiAdvertiseScriptValidateTransformsList = 64,
        
        /// <summary>
        /// <para>Create advertise script with all ClassInfo, MIME, and Verb registration.</para>
        /// </summary>
        msiAdvertiseScriptClassInfoRegistration = 128,
        
        /// <summary>
        /// <para>Create advertise script with all Extensions, ProgIDs, and Verb if they are associated to the filename extensions.</para>
        /// </summary>
        msiAdvertiseScriptExtensionInfoRegistration = 256,
        
        /// <summary>
        /// <para>A combination of msiAdvertiseScriptClassInfoRegistration and msiAdvertiseScriptExtensionInfoRegistration.</para>
        /// </summary>
        msiAdvertiseScriptAppInfo = 384,
        
        /// <summary>
        /// <para>A combination of msiAdvertiseScriptConfigurationRegistration, msiAdvertiseScriptClassInfoRegistration and msiAdvertiseScriptExtensionInfoRegistration.</para>
        /// </summary>
        msiAdvertiseScriptRegData = 416,
    }
    
    /// <summary>
    /// The MsiTransformError enumeration
    /// </summary>
    public enum MsiTransformError
    {
        
        /// <summary>
        /// <para>No tranform errors.</para>
        /// </summary>
        msiTransformErrorNone = 0,
        
        /// <summary>
        /// <para>The table content added by the transform duplicates existing content.</para>
        /// </summary>
        msiTransformErrorAddExistingRow = 1,
        
        /// <summary>
        /// <para>The transform references a non-existent content key for a DELETE operation.</para>
        /// </summary>
        msiTransformErrorDeleteNonExistingRow = 2,
        
        /// <summary>
        /// <para>The table added by the transform already exists in the base database.</para>
        /// </summary>
        msiTransformErrorAddExistingTable = 4,
        
        /// <summary>
        /// <para>Remove a non-existent table.</para>
        /// </summary>
        msiTransformErrorDeleteNonExistingTable = 8,
        
        /// <summary>
        /// <para>Update a non-existent row.</para>
        /// </summary>
        msiTransformErrorUpdateNonExistingRow = 16,
        
        /// <summary>
        /// <para>An attempt to change base database code page.</para>
        /// </summary>
        msiTransformErrorChangeCodePage = 32,
        
        /// <summary>
        /// The values in this enumeration are single bits, so several errors can be combined with a
        /// bitwise OR. For example, AddExistingRow (1) | DeleteNonExistingRow (2) | ViewTransform
        /// (256) = 259. The enumeration has no [Flags] attribute, so a combined value such as 259
        /// prints as the bare number and not as a list of names. Test for one error with (value
        /// &amp; flag) != 0, not with equality.
        /// </summary>
        msiTransformErrorViewTransform = 256,
    }
    
    /// <summary>
    /// The MsiTransformValidation enumeration
    /// </summary>
    public enum MsiTransformValidation
    {
        
        /// <summary>
        /// <para>No validation is performed.</para>
        /// </summary>
        msiTransformValidationNone = 0,
        
        /// <summary>
        /// <para>Validates language. Makes sure that the transform language matches that of the base package.</para>
        /// </summary>
        msiTransformValidationLanguage = 1,
        
        /// <summary>
        /// <para>Validates the product name in the transform.</para>
        /// </summary>
        msiTransformValidationProduct = 2,
        
        /// <summary>
        /// <para>Validates the platform type (Intel or Intel 64).</para>
        /// </summary>
        msiTransformValidationPlatform = 4,
        
        /// <summary>
        /// <para>The product's major version is compared to the transform's major version.</para>
        /// </summary>
        msiTransformValidationMajorVer = 8,
        
        /// <summary>
        /// <para>The product's minor version is compared to the transform's minor version.</para>
        /// </summary>
        msiTransformValidationMinorVer = 16,
        
        /// <summary>
        /// <para>The product's update version is compared to the transform's update version.</para>
        /// </summary>
        msiTransformValidationUpdateVer = 32,
        
        /// <summary>
        /// <para>The installed version must be less than the base version.</para>
        /// </summary>
        msiTransformValidationLess = 64,
        
        /// <summary>
        /// <para>The installed version must be less than or equal to the base version.</para>
        /// </summary>
        msiTransformValidationLessOrEqual = 128,
        
        /// <summary>
        /// <para>The installed version must be equal to the base version.</para>
        /// </summary>
        msiTransformValidationEqual = 256,
        
        /// <summary>
        /// <para>The installed version must be greater than or equal to the base version.</para>
        /// </summary>
        msiTransformValidationGreaterOrEqual = 512,
        
        /// <summary>
        /// <para>The installed version must be greater than the base version.</para>
        /// </summary>
        msiTransformValidationGreater = 1024,
        
        /// <summary>
        /// <para>Validates the UpgradeCode and ensures that the transform comes from the UpgradeCode of the original product.</para>
        /// </summary>
        msiTransformValidationUpgradeCode = 2048,
    }
    
    /// <summary>
    /// The MsiViewModify enumeration
    /// </summary>
    public enum MsiViewModify
    {
        
        /// <summary>
        /// <para>Refreshes the data contents of the open record. Associates the Record object with the fetched row as current. Returns a "bind" error if the current row has been deleted.</para>
        /// </summary>
        msiViewModifySeek = -1,
        
        /// <summary>
        /// <para>Refreshes the data contents, or performs the validation if that row was deleted through another record or cursor, of the specified record.</para>
        /// </summary>
        msiViewModifyRefresh = 0,
        
        /// <summary>
        /// <para>Inserts a new row into a view, given a record containing data in the order of the columns in the View.</para>
        /// </summary>
        msiViewModifyInsert = 1,
        
        /// <summary>
        /// <para>Updates the data contents of the open record. The row must already exist in the view. You must fetch the row before updating the view. Updating a view opened on multiple tables generates an error.</para>
        /// </summary>
        msiViewModifyUpdate = 2,
        
        /// <summary>
        /// <para>Updates or inserts a row as necessary, depending on whether the row currently exists in the view. After this operation, the current row is undefined.</para>
        /// </summary>
        msiViewModifyAssign = 3,
        
        /// <summary>
        /// <para>Updates or inserts a row as necessary that matches the primary keys in the new record. The current row is undefined after the merge operation.</para>
        /// </summary>
        msiViewModifyReplace = 4,
        
        /// <summary>
        /// <para>Fails if the existing row does not match the supplied record. If the rows match, the existing row remains fetched. No updates occur if the rows match.</para>
        /// </summary>
        msiViewModifyMerge = 5,
        
        /// <summary>
        /// <para>Deletes the data contents of the specified record. It must already be fetched. After this operation, the current cursor is undefined.</para>
        /// </summary>
        msiViewModifyDelete = 6,
        
        /// <summary>
        /// <para>If the View supports temporary rows, then insert the temporary row.</para>
        /// </summary>
        msiViewModifyInsertTemporary = 7,
        
        /// <summary>
        /// <para>Validates the new record. No action occurs.</para>
        /// </summary>
        msiViewModifyValidate = 8,
        
        /// <summary>
        /// <para>Validates a new record matching that retrieved by a fetch, before it is updated. No action occurs.</para>
        /// </summary>
        msiViewModifyValidateNew = 9,
        
        /// <summary>
        /// <para>Validates a single field of a record.</para>
        /// </summary>
        msiViewModifyValidateField = 10,
        
        /// <summary>
        /// <para>Validates that the current data contents of the named primary keys have been deleted. No action occurs.</para>
        /// </summary>
        msiViewModifyValidateDelete = 11,
    }
    
    /// <summary>
    /// The MsiDoActionStatus enumeration
    /// </summary>
    public enum MsiDoActionStatus
    {
        
        /// <summary>
        /// <para>The action was not found.</para>
        /// </summary>
        msiDoActionStatusNoAction = 0,
        
        /// <summary>
        /// <para>The Windows Installer successfully called the specified action. The return value of DoAction was either IDOK or IDYES.</para>
        /// </summary>
        msiDoActionStatusSuccess = 1,
        
        /// <summary>
        /// <para>The user canceled the action. The return value of DoAction was IDCANCEL.</para>
        /// </summary>
        msiDoActionStatusUserExit = 2,
        
        /// <summary>
        /// <para>An error occurred during the action. The return value of DoAction was IDABORT.</para>
        /// </summary>
        msiDoActionStatusFailure = 3,
        
        /// <summary>
        /// <para>The Windows Installer encountered a request to restart the computer. DoAction will return this value only if ui is an input parameter and is set to msiRestrictUI. The return value of DoAction is IDSUSPEND.</para>
        /// </summary>
        msiDoActionStatusSuspend = 4,
        
        /// <summary>
        /// <para>Reserved for future use.</para>
        /// </summary>
        msiDoActionStatusFinished = 5,
        
        /// <summary>
        /// <para>Invalid sequence; for example, InstallValidate called before InstallInitialize.</para>
        /// </summary>
        msiDoActionStatusWrongState = 6,
        
        /// <summary>
        /// <para>The action is not valid.</para>
        /// </summary>
        msiDoActionStatusBadActionData = 7,
    }
    
    /// <summary>
    /// The MsiEvaluateCondition enumeration
    /// </summary>
    public enum MsiEvaluateCondition
    {
        
        /// <summary>
        /// <para>The result returned is false.</para>
        /// </summary>
        msiEvaluateConditionFalse = 0,
        
        /// <summary>
        /// <para>The result returned is true.</para>
        /// </summary>
        msiEvaluateConditionTrue = 1,
        
        /// <summary>
        /// <para>No condition was given.</para>
        /// </summary>
        msiEvaluateConditionNone = 2,
        
        /// <summary>
        /// <para>An error occurred evaluating the condition.</para>
        /// </summary>
        msiEvaluateConditionError = 3,
    }
    
    /// <summary>
    /// The MsiInstallContext enumeration
    /// </summary>
    public enum MsiInstallContext
    {
        
        /// <summary>
        /// <para>The first visible context.</para>
        /// </summary>
        msiInstallContextFirstVisible = 0,
        
        /// <summary>
        /// <para>Per-user managed context.</para>
        /// </summary>
        msiInstallContextUserManaged = 1,
        
        /// <summary>
        /// <para>Per-user unmanaged context.</para>
        /// </summary>
        msiInstallContextUser = 2,
        
        /// <summary>
        /// <para>Per-machine context.</para>
        /// </summary>
        msiInstallContextMachine = 4,
        
        /// <summary>
        /// <para>All user-managed contexts.</para>
        /// </summary>
        msiInstallContextAllUserManaged = 8,
    }
    
    /// <summary>
    /// The MsiInstallMode enumeration
    /// </summary>
    public enum MsiInstallMode
    {
        
        /// <summary>
        /// <para>Only known sources are used to resolve the installation source. Unknown sources do not override other sources that have been registered.</para>
        /// </summary>
        msiInstallModeNoSourceResolution = -3,
        
        /// <summary>
        /// <para>Detection does not occur after the first run, but previously-known sources are still used.</para>
        /// </summary>
        msiInstallModeNoDetection = -2,
        
        /// <summary>
        /// <para>Any prior installation of the product is repaired. It must be previously installed at the calling context (user or machine).</para>
        /// </summary>
        msiInstallModeExisting = -1,
        
        /// <summary>
        /// <para>Default install mode.</para>
        /// </summary>
        msiInstallModeDefault = 0,
    }
    
    /// <summary>
    /// The MsiInstallState enumeration
    /// </summary>
    public enum MsiInstallState
    {
        
        /// <summary>
        /// <para>The specified product, part, or resource is not used . This level is valid only for parts of features.</para>
        /// </summary>
        msiInstallStateNotUsed = -7,
        
        /// <summary>
        /// <para>The configuration data is corrupt.</para>
        /// </summary>
        msiInstallStateBadConfig = -6,
        
        /// <summary>
        /// <para>The installation is incomplete.</para>
        /// </summary>
        msiInstallStateIncomplete = -5,
        
        /// <summary>
        /// <para>The source path is unavailable. To resolve this issue, you can call the SourceListAddSource method of the Product or Patch object to add a source to the list of sources context.</para>
        /// </summary>
        msiInstallStateSourceAbsent = -4,
        
        /// <summary>
        /// <para>An error occurred related to the incorrect arguments in the argument list.</para>
        /// </summary>
        msiInstallStateInvalidArg = -2,
        
        /// <summary>
        /// <para>The value returned by an API is unknown. The product has not been installed or advertised for the user.</para>
        /// </summary>
        msiInstallStateUnknown = -1,
        
        /// <summary>
        /// <para>The installation is broken.</para>
        /// </summary>
        msiInstallStateBroken = 0,
        
        /// <summary>
        /// <para>The product has an advertised user installation. This state would be returned if the current context were msiInstallContextUser.</para>
        /// </summary>
        msiInstallStateAdvertised = 1,
        
        /// <summary>
        /// Removed has the same value, 1, as Advertised. A switch statement cannot have case labels
        /// for both, because the compiler reports a duplicate case. Enum.ToString and Enum.GetName
        /// on 1 return only one of the two names, and which one is not defined. Compare the numeric
        /// value, or pick one name for every comparison.
        /// </summary>
        msiInstallStateRemoved = 1,
        
        /// <summary>
        /// <para>The specified product, feature, or component is not installed.</para>
        /// </summary>
        msiInstallStateAbsent = 2,
        
        /// <summary>
        /// <para>The specified product, part, or resource is installed locally.</para>
        /// </summary>
        msiInstallStateLocal = 3,
        
        /// <summary>
        /// <para>The specified product, part, or resource is installed to run from source.</para>
        /// </summary>
        msiInstallStateSource = 4,
        
        /// <summary>
        /// <para>The specified product, part, or resource is installed in its default location.</para>
        /// </summary>
        msiInstallStateDefault = 5,
    }
    
    /// <summary>
    /// The MsiInstallType enumeration
    /// </summary>
    public enum MsiInstallType
    {
        
        /// <summary>
        /// <para>Default installation type.</para>
        /// </summary>
        msiInstallTypeDefault = 0,
        
        /// <summary>
        /// <para>Network image installation.</para>
        /// </summary>
        msiInstallTypeNetworkImage = 1,
        
        /// <summary>
        /// <para>Single instance installation.</para>
        /// </summary>
        msiInstallTypeSingleInstance = 2,
    }
    
    /// <summary>
    /// The MsiMessageStatus enumeration
    /// </summary>
    public enum MsiMessageStatus
    {
        
        /// <summary>
        /// <para>There has been an error.</para>
        /// </summary>
        msiMessageStatusError = -1,
        
        /// <summary>
        /// <para>No button pressed. The message box is never displayed.</para>
        /// </summary>
        msiMessageStatusNone = 0,
        
        /// <summary>
        /// <para>The OK button was pressed.</para>
        /// </summary>
        msiMessageStatusOk = 1,
        
        /// <summary>
        /// <para>The Cancel button was pressed.</para>
        /// </summary>
        msiMessageStatusCancel = 2,
        
        /// <summary>
        /// <para>The Abort button was pressed.</para>
        /// </summary>
        msiMessageStatusAbort = 3,
        
        /// <summary>
        /// <para>The Retry button was pressed.</para>
        /// </summary>
        msiMessageStatusRetry = 4,
        
        /// <summary>
        /// <para>The Ignore button was pressed.</para>
        /// </summary>
        msiMessageStatusIgnore = 5,
        
        /// <summary>
        /// <para>The Yes button was pressed.</para>
        /// </summary>
        msiMessageStatusYes = 6,
        
        /// <summary>
        /// <para>The No button was pressed.</para>
        /// </summary>
        msiMessageStatusNo = 7,
    }
    
    /// <summary>
    /// The MsiMessageType enumeration
    /// </summary>
    public enum MsiMessageType
    {
        
        /// <summary>
        /// <para>Not currently supported for external handling.</para>
        /// </summary>
        msiMessageTypeFatalExit = 0,
        
        /// <summary>
        /// <para>Error message.</para>
        /// </summary>
        msiMessageTypeError = 16777216,
        
        /// <summary>
        /// <para>Warning message.</para>
        /// </summary>
        msiMessageTypeWarning = 33554432,
        
        /// <summary>
        /// <para>User request message.</para>
        /// </summary>
        msiMessageTypeUser = 50331648,
        
        /// <summary>
        /// <para>Informative message.</para>
        /// </summary>
        msiMessageTypeInfo = 67108864,
        
        /// <summary>
        /// <para>List of files in use.</para>
        /// </summary>
        msiMessageTypeFilesInUse = 83886080,
        
        /// <summary>
        /// <para>Request to determine a valid source location.</para>
        /// </summary>
        msiMessageTypeResolveSource = 100663296,
        
        /// <summary>
        /// <para>Insufficient disk space.</para>
        /// </summary>
        msiMessageTypeOutOfDiskSpace = 117440512,
        
        /// <summary>
        /// <para>Start of an action: the action name and description.</para>
        /// </summary>
        msiMessageTypeActionStart = 134217728,
        
        /// <summary>
        /// <para>Data associated with an individual action item.</para>
        /// </summary>
        msiMessageTypeActionData = 150994944,
        
        /// <summary>
        /// <para>Progress information.</para>
        /// </summary>
        msiMessageTypeProgress = 167772160,
        
        /// <summary>
        /// <para>Common data for the user interface.</para>
        /// </summary>
        msiMessageTypeCommonData = 184549376,
        
        /// <summary>
        /// <para>The message box contains an OK button.</para>
        /// </summary>
        msiMessageTypeOk = 0,
        
        /// <summary>
        /// <para>The message box contains OK and Cancel buttons.</para>
        /// </summary>
        msiMessageTypeOkCancel = 1,
        
        /// <summary>
        /// <para>The message box contains Abort, Retry, and Ignore buttons.</para>
        /// </summary>
        msiMessageTypeAbortRetryIgnore = 2,
        
        /// <summary>
        /// <para>The message box contains Yes, No, and Cancel buttons.</para>
        /// </summary>
        msiMessageTypeYesNoCancel = 3,
        
        /// <summary>
        /// <para>The message box contains Yes and No buttons.</para>
        /// </summary>
        msiMessageTypeYesNo = 4,
        
        /// <summary>
        /// <para>The message box contains Cancel and Retry buttons.</para>
        /// </summary>
        msiMessageTypeRetryCancel = 5,
        
        /// <summary>
        /// <para>The first button is the default button.</para>
        /// </summary>
        msiMessageTypeDefault1 = 0,
        
        /// <summary>
        /// <para>The second button is the default button.</para>
        /// </summary>
        msiMessageTypeDefault2 = 256,
        
        /// <summary>
        /// <para>The third button is the default button.</para>
        /// </summary>
        msiMessageTypeDefault3 = 512,
    }
    
    /// <summary>
    /// The MsiOpenDatabaseMode enumeration
    /// </summary>
    public enum MsiOpenDatabaseMode
    {
        
        /// <summary>
        /// <para>Open database read-only. No persistent changes are allowed.</para>
        /// </summary>
        msiOpenDatabaseModeReadOnly = 0,
        
        /// <summary>
        /// <para>Open database read/write in transaction mode. Changes are not saved until you call Commit.</para>
        /// </summary>
        msiOpenDatabaseModeTransact = 1,
        
        /// <summary>
        /// <para>Open database directly in read/write mode without a transaction.</para>
        /// </summary>
        msiOpenDatabaseModeDirect = 2,
        
        /// <summary>
        /// <para>Create new database, transact mode.</para>
        /// </summary>
        msiOpenDatabaseModeCreate = 3,
        
        /// <summary>
        /// <para>Create new database, direct mode.</para>
        /// </summary>
        msiOpenDatabaseModeCreateDirect = 4,
        
        /// <summary>
        /// <para>Flag indicating that the database is a patch file.</para>
        /// </summary>
        msiOpenDatabaseModePatchFile = 32,
    }
    
    /// <summary>
    /// The MsiProductScriptInfo enumeration
    /// </summary>
    public enum MsiProductScriptInfo
    {
        
        /// <summary>
        /// <para>Index for product code information.</para>
        /// </summary>
        msiProductScriptInfoProductCode = 0,
        
        /// <summary>
        /// <para>Index for language code information.</para>
        /// </summary>
        msiProductScriptInfoProductLanguage = 1,
        
        /// <summary>
        /// <para>Index for product version information.</para>
        /// </summary>
        msiProductScriptInfoProductVersion = 2,
        
        /// <summary>
        /// <para>Index for product name information.</para>
        /// </summary>
        msiProductScriptInfoProductName = 3,
        
        /// <summary>
        /// <para>Index for package name information.</para>
        /// </summary>
        msiProductScriptInfoPackageName = 4,
    }
    
    /// <summary>
    /// The MsiReadStream enumeration
    /// </summary>
    public enum MsiReadStream
    {
        
        /// <summary>
        /// <para>Read bytes as integer.</para>
        /// </summary>
        msiReadStreamInteger = 0,
        
        /// <summary>
        /// <para>Read bytes as byte stream, not unicode or integer converted.</para>
        /// <para>Presented as Basic string.</para>
        /// </summary>
        msiReadStreamBytes = 1,
        
        /// <summary>
        /// <para>Returns the field data as a stream of ANSII character bytes.</para>
        /// </summary>
        msiReadStreamAnsi = 2,
        
        /// <summary>
        /// <para>Special case.</para>
        /// <para>No conversion, no modification.</para>
        /// <para>Presented as Basic string.</para>
        /// </summary>
        msiReadStreamDirect = 3,
    }
    
    /// <summary>
    /// The MsiReinstallMode enumeration
    /// </summary>
    public enum MsiReinstallMode
    {
        
        /// <summary>
        /// <para>File is missing.</para>
        /// </summary>
        msiReinstallModeFileMissing = 2,
        
        /// <summary>
        /// <para>File is present, but has an older version. Set differently for DLL files.</para>
        /// </summary>
        msiReinstallModeFileOlderVersion = 4,
        
        /// <summary>
        /// <para>File is present, but has an equal version.</para>
        /// </summary>
        msiReinstallModeFileEqualVersion = 8,
        
        /// <summary>
        /// <para>File is present, but has a different version.</para>
        /// </summary>
        msiReinstallModeFileExact = 16,
        
        /// <summary>
        /// <para>Verify the file checksum and reinstall if it is missing or corrupt.</para>
        /// </summary>
        msiReinstallModeFileVerify = 32,
        
        /// <summary>
        /// <para>Reinstall all files regardless of version.</para>
        /// </summary>
        msiReinstallModeFileReplace = 64,
        
        /// <summary>
        /// <para>Registry settings only that are required for a program to function.</para>
        /// </summary>
        msiReinstallModeMachineData = 128,
        
        /// <summary>
        /// <para>Registry settings only that are customizable by the user.</para>
        /// </summary>
        msiReinstallModeUserData = 256,
        
        /// <summary>
        /// <para>Shortcuts and icons for Advertised packages.</para>
        /// </summary>
        msiReinstallModeShortcut = 512,
        
        /// <summary>
        /// <para>Recache the installation package.</para>
        /// </summary>
        msiReinstallModePackage = 1024,
    }
    
    /// <summary>
    /// The MsiRunMode enumeration
    /// </summary>
    public enum MsiRunMode
    {
        
        /// <summary>
        /// <para>Administrative mode.</para>
        /// </summary>
        msiRunModeAdmin = 0,
        
        /// <summary>
        /// <para>Advertise mode.</para>
        /// </summary>
        msiRunModeAdvertise = 1,
        
        /// <summary>
        /// <para>Set to true if in maintenance mode.</para>
        /// </summary>
        msiRunModeMaintenance = 2,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to true if rollback is enabled.</para>
        /// </summary>
        msiRunModeRollbackEnabled = 3,
        
        /// <summary>
        /// <para>Read/write. Set to true if there is a logging object. Defaults to false.</para>
        /// </summary>
        msiRunModeLogEnabled = 4,
        
        /// <summary>
        /// <para>Set to true if operations are being executed or spooled.</para>
        /// </summary>
        msiRunModeOperations = 5,
        
        /// <summary>
        /// <para>Read/write. Set to true if there might be a reboot at the end of the run.</para>
        /// </summary>
        msiRunModeRebootAtEnd = 6,
        
        /// <summary>
        /// <para>Set to true if there will be an immediate reboot at the end of the run.</para>
        /// </summary>
        msiRunModeRebootNow = 7,
        
        /// <summary>
        /// <para>Set to true if files are being installed from cabinets.</para>
        /// </summary>
        msiRunModeCabinet = 8,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to true if the source paths are to be given in the 8.3 short format.</para>
        /// </summary>
        msiRunModeSourceShortNames = 9,
        
        /// <summary>
        /// <para>Set to true if the Windows Installer must target paths are to be given in the 8.3 short format.</para>
        /// </summary>
        msiRunModeTargetShortNames = 10,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to true if the operating system is Windows 95 or Windows 98. False otherwise.</para>
        /// </summary>
        msiRunModeWindows9x = 12,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to True if Zero-Administration Windows is in effect.</para>
        /// </summary>
        msiRunModeZawEnabled = 13,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to True if Scheduled mode is in effect; otherwise, set to False.</para>
        /// </summary>
        msiRunModeScheduled = 16,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to True if Rollback mode is in effect; otherwise, set to False.</para>
        /// </summary>
        msiRunModeRollback = 17,
        
        /// <summary>
        /// <para>Read only, but not changeable. Set to True if Commit mode is in effect; otherwise, set to False.</para>
        /// </summary>
        msiRunModeCommit = 18,
    }
    
    /// <summary>
    /// The MsiSignatureInfo enumeration
    /// </summary>
    public enum MsiSignatureInfo
    {
        
        /// <summary>
        /// <para>Binary digital signature certificate in PKCS #7 format.</para>
        /// </summary>
        msiSignatureInfoCertificate = 0,
        
        /// <summary>
        /// <para>Binary unique hash value of the uncompressed file. </para>
        /// </summary>
        msiSignatureInfoHash = 1,
    }
    
    /// <summary>
    /// The MsiSignatureOption enumeration
    /// </summary>
    public enum MsiSignatureOption
    {
        
        /// <summary>
        /// <para>Flag to treat an invalid hash as a fatal error.</para>
        /// </summary>
        msiSignatureOptionInvalidHashFatal = 1,
    }
    
    /// <summary>
    /// The MsiColumnInfo enumeration
    /// </summary>
    public enum MsiColumnInfo
    {
        
        /// <summary>
        /// <para>Null-delimited list, without brackets, of the column names.</para>
        /// </summary>
        msiColumnInfoNames = 0,
        
        /// <summary>
        /// <para>Null-delimited list, without brackets, of the column definitions.</para>
        /// </summary>
        msiColumnInfoTypes = 1,
    }
    
    /// <summary>
    /// The MsiCostTree enumeration
    /// </summary>
    public enum MsiCostTree
    {
        
        /// <summary>
        /// <para>Only consider the costs for the object and its costs, excluding any children.</para>
        /// </summary>
        msiCostTreeSelfOnly = 0,
        
        /// <summary>
        /// <para>Return the total costs for the object including the costs of its children.</para>
        /// </summary>
        msiCostTreeChildren = 1,
        
        /// <summary>
        /// <para>Return the total costs for the object including the costs of its parent.</para>
        /// </summary>
        msiCostTreeParents = 2,
    }
    
    /// <summary>
    /// The MsiUILevel enumeration
    /// </summary>
    public enum MsiUILevel
    {
        
        /// <summary>
        /// <para>Keep the UI level unchanged.</para>
        /// </summary>
        msiUILevelNoChange = 0,
        
        /// <summary>
        /// <para>Let the installer choose the user interface level.</para>
        /// </summary>
        msiUILevelDefault = 1,
        
        /// <summary>
        /// <para>No modal dialog boxes, and no user input .</para>
        /// </summary>
        msiUILevelNone = 2,
        
        /// <summary>
        /// <para>Show simple installation user interface without prompting, and with a modal dialog box displayed at the end of installation.</para>
        /// </summary>
        msiUILevelBasic = 3,
        
        /// <summary>
        /// <para>Show simple installation user interface without prompting.</para>
        /// <para>When an error occurs, display a message, and prompt the user for the appropriate action.</para>
        /// </summary>
        msiUILevelReduced = 4,
        
        /// <summary>
        /// <para>Show complete installation user interface.</para>
        /// <para>When an error occurs, display a message, and prompt the user for the appropriate action.</para>
        /// </summary>
        msiUILevelFull = 5,
        
        /// <summary>
        /// From this member on, the values are bit flags that are ORed onto one of the base levels
        /// 0 to 5 above. They are not levels by themselves. For example, Basic (3) | HideCancel
        /// (32) = 35, and Reduced (4) | ProgressOnly (64) = 68. Read the base level with value
        /// &amp; 0x0F before comparing it with the named levels.
        /// </summary>
        msiUILevelHideCancel = 32,
        
        /// <summary>
        /// <para>Show only the progress dialog box.</para>
        /// </summary>
        msiUILevelProgressOnly = 64,
        
        /// <summary>
        /// <para>Show the modal dialog box at the end of installation.</para>
        /// </summary>
        msiUILevelEndDialog = 128,
        
        /// <summary>
        /// <para>Show source resolution in addition to default or basic user interface.</para>
        /// </summary>
        msiUILevelSourceResOnly = 256,
    }
    
    /// <summary>
    /// The MsiDatabaseState enumeration
    /// </summary>
    public enum MsiDatabaseState
    {
        
        /// <summary>
        /// <para>Read.</para>
        /// </summary>
        msiDatabaseStateRead = 0,
        
        /// <summary>
        /// <para>Write.</para>
        /// </summary>
        msiDatabaseStateWrite = 1,
    }
    
    /// <summary>
    /// The MsiAssemblyType enumeration
    /// </summary>
    public enum MsiAssemblyType
    {
        
        /// <summary>
        /// <para>For all .Net Assemblies.</para>
        /// </summary>
        msiProvideAssemblyNet = 0,
        
        /// <summary>
        /// <para>For all Win32 Assemblies.</para>
        /// </summary>
        msiProvideAssemblyWin32 = 1,
    }
    
    /// <summary>
    /// The MsiInstallSourceType enumeration
    /// </summary>
    public enum MsiInstallSourceType
    {
        
        /// <summary>
        /// <para>Unknown parameter.</para>
        /// </summary>
        msiInstallSourceTypeUnknown = 0,
        
        /// <summary>
        /// <para>Network image.</para>
        /// </summary>
        msiInstallSourceTypeNetwork = 1,
        
        /// <summary>
        /// <para>Uniform Resource Locator.</para>
        /// </summary>
        msiInstallSourceTypeURL = 2,
        
        /// <summary>
        /// <para>Media of distribution.</para>
        /// </summary>
        msiInstallSourceTypeMedia = 4,
    }
    
    /// <summary>
    /// <para>This interface represents an installable patch to an existing product.</para>
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.GuidAttribute("000C10A1-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface Patch
    {
        
        /// <summary>
        /// <para>Gets the &lt;PatchCode&gt; element, which is a string enclosed in braces that is the GUID associated with this patch.</para>
        /// </summary>
        /// <param name="retval">The PatchCode property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void PatchCode([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets the &lt;ProductCode&gt; element, which is a string enclosed in braces that is the GUID associated with this product. </para>
        /// </summary>
        /// <param name="retval">The ProductCode property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ProductCode([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets the &lt;UserSID&gt; element, which is a string that identifies the per-user SID of the user that will be using the product.</para>
        /// </summary>
        /// <param name="retval">The UserSid property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void UserSid([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets an MsiInstallContext value that indicates the product context.</para>
        /// </summary>
        /// <param name="retval">The Context property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Context(out WindowsInstaller.MsiInstallContext retval);
        
        /// <summary>
        /// <para>Gets an MsiInstallState value that indicates the current install state for this product, feature, or component.</para>
        /// </summary>
        /// <param name="retval">The State property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void State(out WindowsInstaller.MsiInstallState retval);
        
        /// <summary>
        /// <para>Gets a StringList object that contains all the sources.</para>
        /// </summary>
        /// <param name="SourceType">An integer that indicates the installation source type. This should be one of the MsiInstallSourceType values.</param>
        /// <param name="retval">The Sources method.</param>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Sources([System.Runtime.InteropServices.InAttribute()] int SourceType, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WindowsInstaller.StringList retval);
        
        /// <summary>
        /// <para>Gets a RecordList object that contains all of the MediaDisks.</para>
        /// </summary>
        /// <param name="retval">The MediaDisks method.</param>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void MediaDisks([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WindowsInstaller.RecordList retval);
        
        /// <summary>
        /// <para>Adds a new installation source to the list of sources known to the Windows Installer.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType parameter indicating the installation-source type.</param>
        /// <param name="Source">A Basic String parameter indicating the new source.</param>
        /// <param name="dwIndex">An integer parameter indicating the slot in the list of sources to add a new source.</param>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListAddSource([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Source, [System.Runtime.InteropServices.InAttribute()] int dwIndex);
        
        /// <summary>
        /// <para>Adds a new media disk to the list of disks for use by the Windows Installer.</para>
        /// </summary>
        /// <param name="dwDiskId">An integer parameter indicating the disk's identification number.</param>
        /// <param name="VolumeLabel">A string parameter indicating the volume label of the volume that resides in the source path.</param>
        /// <param name="DiskPrompt">A string parameter indicating the text to be displayed in the dialog boxes named in the cabinet field of the File table.</param>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListAddMediaDisk([System.Runtime.InteropServices.InAttribute()] int dwDiskId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string VolumeLabel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string DiskPrompt);
        
        /// <summary>
        /// <para>Clears a network source from the list of sources.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType value indicating the type of source to clear.</param>
        /// <param name="Source">A string parameter indicating the source to be cleared.</param>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearSource([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Source);
        
        /// <summary>
        /// <para>Clears one or more disks from the list of media disks.</para>
        /// </summary>
        /// <param name="iDiskId">An integer parameter indicating the media disk to be cleared.</param>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearMediaDisk([System.Runtime.InteropServices.InAttribute()] int iDiskId);
        
        /// <summary>
        /// <para>Clears all sources from the list of installation sources that are known to the Windows Installer.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType value parameter indicating the installation-source type.</param>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearAll([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType);
        
        /// <summary>
        /// <para>Forces the next resolution of installation sources to be treated as though it were the first resolution.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListForceResolution();

        /// <summary>
        /// <para>Gets information about a specified application or user installation source to an installed product.</para>
        /// </summary>
        /// <param name="Property">A string parameter.</param>
        /// <param name="retval">The SourceListInfo property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Property, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);

        /// <summary>
        /// <para>Sets information about a specified network or URL installation source to an installed product.</para>
        /// </summary>
        /// <param name="Property">A string parameter.</param>
        /// <param name="retval">The SourceListInfo property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Property, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string retval);

        /// <summary>
        /// <para>Gets specified property information about a patch file.</para>
        /// </summary>
        /// <param name="Property">A string parameter indicating the property name.</param>
        /// <param name="Value">A string parameter. The value of the property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void PatchProperty([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Property, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string Value);
    }
    
    /// <summary>
    /// <para>This interface represents an installed product.</para>
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.GuidAttribute("000C10A0-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface Product
    {
        
        /// <summary>
        /// <para>Gets the &lt;ProductCode&gt; element, which is a string enclosed in braces that is the GUID associated with this product.</para>
        /// </summary>
        /// <param name="retval">The ProductCode property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ProductCode([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets the &lt;UserSID&gt; element, which is a string that identifies the per-user SID of the user that will be using the product.</para>
        /// </summary>
        /// <param name="retval">The UserSid property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void UserSid([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets an MsiInstallContext value that indicates the product context.</para>
        /// </summary>
        /// <param name="retval">The Context property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Context(out WindowsInstaller.MsiInstallContext retval);
        
        /// <summary>
        /// <para>Gets an MsiInstallState value that indicates the current install state for this product, feature, or component.</para>
        /// </summary>
        /// <param name="retval">The State property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void State(out WindowsInstaller.MsiInstallState retval);
        
        /// <summary>
        /// <para>Gets the values of installed-product properties.</para>
        /// </summary>
        /// <param name="Name">A string parameter representing a property name.</param>
        /// <param name="retval">The InstallProperty method.</param>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void InstallProperty([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);
        
        /// <summary>
        /// <para>Gets a component state.</para>
        /// </summary>
        /// <param name="Component">A string parameter representing a component name.</param>
        /// <param name="retval">The ComponentState property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ComponentState([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Component, out WindowsInstaller.MsiInstallState retval);
        
        /// <summary>
        /// <para>Gets the feature installation state.</para>
        /// </summary>
        /// <param name="Feature">A string parameter representing a feature name.</param>
        /// <param name="retval">The FeatureState property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void FeatureState([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Feature, out WindowsInstaller.MsiInstallState retval);
        
        /// <summary>
        /// <para>Gets a StringList object that contains all the sources.</para>
        /// </summary>
        /// <param name="SourceType">An integer that indicates the installation source type. This should be one of the MsiInstallSourceType values.</param>
        /// <param name="retval">The Sources method.</param>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Sources([System.Runtime.InteropServices.InAttribute()] int SourceType, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WindowsInstaller.StringList retval);
        
        /// <summary>
        /// <para>Gets a RecordList object that contains all of the MediaDisks.</para>
        /// </summary>
        /// <param name="retval">The MediaDisks method.</param>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void MediaDisks([System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] out WindowsInstaller.RecordList retval);
        
        /// <summary>
        /// <para>Adds a new installation source to the list of sources known to the Windows Installer.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType parameter indicating the installation-source type.</param>
        /// <param name="Source">A Basic String parameter indicating the new source.</param>
        /// <param name="dwIndex">An integer parameter indicating the slot in the list of sources to add a new source.</param>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListAddSource([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Source, [System.Runtime.InteropServices.InAttribute()] int dwIndex);
        
        /// <summary>
        /// <para>Adds a new media disk to the list of disks for use by the Windows Installer.</para>
        /// </summary>
        /// <param name="dwDiskId">An integer parameter indicating the disk's identification number.</param>
        /// <param name="VolumeLabel">A string parameter indicating the volume label of the volume that resides in the source path.</param>
        /// <param name="DiskPrompt">A string parameter indicating the text to be displayed in the dialog boxes named in the cabinet field of the File table.</param>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListAddMediaDisk([System.Runtime.InteropServices.InAttribute()] int dwDiskId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string VolumeLabel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string DiskPrompt);
        
        /// <summary>
        /// <para>Clears a network source from the list of sources.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType value indicating the type of source to clear.</param>
        /// <param name="Source">A string parameter indicating the source to be cleared.</param>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearSource([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Source);
        
        /// <summary>
        /// <para>Clears one or more disks from the list of media disks.</para>
        /// </summary>
        /// <param name="iDiskId">An integer parameter indicating the media disk to be cleared.</param>
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearMediaDisk([System.Runtime.InteropServices.InAttribute()] int iDiskId);
        
        /// <summary>
        /// <para>Clears all sources from the list of installation sources that are known to the Windows Installer.</para>
        /// </summary>
        /// <param name="iSourceType">An MsiInstallSourceType value parameter indicating the installation-source type.</param>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListClearAll([System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiInstallSourceType iSourceType);
        
        /// <summary>
        /// <para>Forces the next resolution of installation sources to be treated as though it were the first resolution.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListForceResolution();

        /// <summary>
        /// <para>Gets information about a specified application or user installation source to an installed product.</para>
        /// </summary>
        /// <param name="Property">A string parameter.</param>
        /// <param name="retval">The SourceListInfo property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Property, [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] out string retval);

        /// <summary>
        /// <para>Sets information about a specified network or URL installation source to an installed product.</para>
        /// </summary>
        /// <param name="Property">A string parameter.</param>
        /// <param name="retval">The SourceListInfo property.</param>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SourceListInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Property, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string retval);
    }
    
    /// <summary>
    /// <para>This interface represents a group of records.</para>
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("000C1096-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface RecordList : System.Collections.IEnumerable
    {
        
        /// <summary>
        /// <para>Return the enumerator for this object.</para>
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        new System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// <para>Gets the record at the given index.</para>
        /// </summary>
        /// <param name="Index">An integer typed parameter indicating the index.</param>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        WindowsInstaller.Record this[int Index] {
            // The getter uses the same dispatch id, 0, as the indexer. Dispatch id 0 is the
            // default member, so callers that use the default property reach this item lookup. The
            // call goes through IDispatch, so a failing lookup, such as an index outside the list,
            // reaches managed code as an exception and not as a null record.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// <para>Gets the number of items contained within the list.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int Count {
            // Count is fetched through IDispatch on every read, not cached on the managed side. A
            // loop that tests Count on each pass makes one cross-boundary call per pass. Read it
            // once into a local when you iterate.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }
    
    /// <summary>
    /// <para>This interface represents a group of fields containing data.</para>
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("000C1093-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface Record
    {
        
        /// <summary>
        /// <para>Gets or sets data as a null-terminated string.</para>
        /// </summary>
        /// <param name="Field">An integer typed parameter indicating the Record object's field parameters.</param>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("StringData")]
        string this[[System.Runtime.InteropServices.InAttribute()] int Field] {
            // IndexerName exposes this indexer as StringData to reflection and to languages that
            // cannot use C# indexer syntax. The getter and setter share dispatch id 1, so they map
            // to one dispatch property with a get and a put. Renaming the indexer in C# does not
            // change the dispatch binding.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The setter is dispatched as a property put on id 1, and the string is marshalled as
            // a BSTR. A null string is passed across as a null BSTR.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// <para>Gets or sets integer data by index.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number to be set.</param>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        int get_IntegerData([System.Runtime.InteropServices.InAttribute()] int Field);
        
        /// <summary>
        /// <para>Gets or sets integer data by index.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number to be set.</param>
        /// <param name="p1">An integer value representing the data to be set for the given field.</param>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        void set_IntegerData([System.Runtime.InteropServices.InAttribute()] int Field, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)] int p1);
        
        /// <summary>
        /// <para>Sets the contents from a file (whose FilePath is specified) into the data of given index.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number being set.</param>
        /// <param name="FilePath">A string parameter indicating the file path of the file to set its contents as data.</param>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        void SetStream([System.Runtime.InteropServices.InAttribute()] int Field, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string FilePath);
        
        /// <summary>
        /// <para>Gets the contents of the data at the given index.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number being set.</param>
        /// <param name="Length">An integer typed parameter indicating the length of the file from which the stream data is being read.</param>
        /// <param name="Format">An integer typed parameter indicating the MsiReadStream enumeration constant, specifying the format in which the data needs to be read from the stream.</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        string ReadStream([System.Runtime.InteropServices.InAttribute()] int Field, [System.Runtime.InteropServices.InAttribute()] int Length, [System.Runtime.InteropServices.InAttribute()] WindowsInstaller.MsiReadStream Format);
        
        /// <summary>
        /// <para>Gets the field count of the data record.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        int FieldCount {
            // FieldCount uses dispatch id 0, so it is this record's default member. A late-bound
            // caller that reads the record's default value gets the field count, not field data.
            // Field data lives on dispatch id 1 through StringData.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
            [System.Runtime.InteropServices.PreserveSigAttribute()]
            get;
        }
        
        /// <summary>
        /// <para>Gets whether the object's data is null or empty.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number being checked.</param>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        bool get_IsNull([System.Runtime.InteropServices.InAttribute()] int Field);
        
        /// <summary>
        /// <para>Returns the total size, in bytes, of the object's data.</para>
        /// </summary>
        /// <param name="Field">An integer typed value indicating the field number being checked.</param>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        int get_DataSize([System.Runtime.InteropServices.InAttribute()] int Field);
        
        /// <summary>
        /// <para>Clears all the data in the record.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        void ClearData();
        
        /// <summary>
        /// <para>Return a formatted string representing any data in the record.</para>
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.PreserveSigAttribute()]
        string FormatText();
    }

    #pragma warning restore 1591
}
