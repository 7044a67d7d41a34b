using torneTec.SetupGen.Logging;

// ReSharper disable once CheckNamespace
namespace torneTec.SetupGen.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    /// <summary>
    /// Helper to indicate a found reboot registry key
    /// </summary>
    public class RebootRequired
    {
        /// <summary>
        /// access modes for registry access
        /// </summary>
        private const int KEY_WOW64_64KEY = 0x0100;

        /// <summary>
        /// access modes for registry access
        /// </summary>
        private const int KEY_WOW64_32KEY = 0x0200;

        /// <summary>
        /// access modes for registry access
        /// </summary>
        private const int KEY_READ = 0x20019;

        /// <summary>
        /// Method is used to determine a pending reboot
        /// </summary>
        /// <returns>A value indicating if a pending reboot was detected</returns>
        public static bool CheckIsPreviousRebootRequired()
        {
            // The 32-bit view is checked first; the 64-bit view is read only if the first found
            // nothing.
            var isRebootRequired = false;

            try
            {
                // check for 32 bit
                using (var localKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // This key handle is closed but not disposed by a using block, unlike the
                    // 64-bit branch.
                    var keyToCheck32 = localKey32.OpenSubKey(@"SOFTWARE\torneTec\_PendingReboot", false);
                    if (null != keyToCheck32)
                    {
                        // found
                        isRebootRequired = true;
                        keyToCheck32.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Failed to open 32 WOW64-Node
            }

            if (!isRebootRequired)
            {
                try
                {
                    // check for 64 bit
                    using (var localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        using (var keyToCheck64 = localKey64.OpenSubKey(@"SOFTWARE\torneTec\_PendingReboot", false))
                        {
                            if (null != keyToCheck64)
                            {
                                // found
                                isRebootRequired = true;
                                keyToCheck64.Close();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Failed to open 64 WOW64-Node
                }
            }

            return isRebootRequired;
        }

        /// <summary>
        /// Method is used to determine a pending reboot
        /// </summary>
        /// <returns>A value indicating if a pending reboot was detected</returns>
        public static int CheckIsPreviousRebootRequiredEx()
        {
            var isRebootRequired = false;
            try
            {
                // check for 32 bit
                using (var localKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var keyToCheck32 = localKey32.OpenSubKey(@"SOFTWARE\torneTec\_PendingReboot", false))
                    {
                        if (null != keyToCheck32)
                        {
                            // found
                            isRebootRequired = true;
                            // The cast throws for a non-string value; the catch below then treats
                            // that view as unreadable, even though isRebootRequired may already be
                            // set.
                            var key32ValueData = (string)keyToCheck32.GetValue("AdminRebootRequired");
                            if (!string.IsNullOrEmpty(key32ValueData) && key32ValueData.Equals("true", StringComparison.OrdinalIgnoreCase))
                            {
                                return 2; // admin required
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Failed to open WOW64-Node
            }

            try
            {
                // check for 64 bit
                using (var localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var keyToCheck64 = localKey64.OpenSubKey(@"SOFTWARE\torneTec\_PendingReboot", false))
                    {
                        if (null != keyToCheck64)
                        {
                            // found
                            isRebootRequired = true;
                            var key64ValueData = (string)keyToCheck64.GetValue("AdminRebootRequired");
                            if (!string.IsNullOrEmpty(key64ValueData) && key64ValueData.Equals("true", StringComparison.OrdinalIgnoreCase))
                            {
                                return 2; // admin required
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Failed to open WOW64-Node
            }

            // Reached only when no admin flag was found, so 1 means a plain marker in at least one
            // view.
            if (isRebootRequired)
            {
                return 1; // user
            }

            return 0; // no
        }

        /// <summary>
        /// Set reboot required registry key
        /// </summary>
        /// <returns>Status of setting the key</returns>
        public static int SetIsPrevRebootRequired()
        {
            return SetIsPrevRebootRequired(false);
        }

        /// <summary>
        /// Set reboot required registry key
        /// </summary>
        /// <param name="adminRebootRequired">Determines if a reboot is guaranteed</param>
        /// <returns>Status of setting the key</returns>
        public static int SetIsPrevRebootRequired(bool adminRebootRequired)
        {
            // ensure torneTec key exist
            RegistryKey localKey32 = null;
            // The parent key is created with the managed API first because RegCreateKeyEx below
            // creates only the last path segment; a missing parent would make the volatile create
            // fail.
            try
            {
                localKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // The returned subkey handle is neither kept nor closed.
                localKey32.CreateSubKey(@"SOFTWARE\torneTec");
            }
            catch
            {
                // Error ignored
            }
            finally
            {
                if (null != localKey32)
                {
                    localKey32.Close();
                }
            }

            RegistryKey localKey64 = null;
            try
            {
                localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                localKey64.CreateSubKey(@"SOFTWARE\torneTec");
            }
            catch
            {
                // Error ignored
            }
            finally
            {
                if (null != localKey64)
                {
                    localKey64.Close();
                }
            }

            int retVal1 = 0;

            try
            {
                // create (Software64 WOW64)
                var sa1 = new SECURITY_ATTRIBUTES();

                var subKeyPath1 = @"SOFTWARE\torneTec\_PendingReboot";
                UIntPtr hkResult1;
                // This handle is overwritten by the create call below without being closed, and
                // the open's result is never checked.
                RegOpenKeyEx(RegistryHive.LocalMachine, "Software", 0, KEY_READ | KEY_WOW64_32KEY, out hkResult1);

                RegResult lpdwDisposition1;
                // The RegistryHive value is passed as the predefined HKEY handle. Without a WOW64
                // flag in this access mask, the 32-bit view applies only when the process itself
                // is 32-bit.
                retVal1 = RegCreateKeyEx(RegistryHive.LocalMachine, subKeyPath1, 0, string.Empty, RegOption.Volatile, RegSAM.AllAccess, sa1, out hkResult1, out lpdwDisposition1);
                if (adminRebootRequired)
                {
                    var value1 = "true";
                    // With the LPStr marshalling, the byte count is the character count, so the
                    // terminating null is not included: 4 bytes for "true".
                    RegSetValueEx(hkResult1, "AdminRebootRequired", 0, RegistryValueKind.String, "true", value1.Length);
                }

                // When the create fails, the handle may be invalid; this close result is ignored.
                RegCloseKey(hkResult1);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Failed to create key: {0}", ex.Message);
            }

            try
            {
                // create (Software64)
                var sa2 = new SECURITY_ATTRIBUTES();

                var subKeyPath2 = @"SOFTWARE\torneTec\_PendingReboot";
                UIntPtr hkResult2;
                RegOpenKeyEx(RegistryHive.LocalMachine, "Software", 0, KEY_READ | KEY_WOW64_64KEY, out hkResult2);

                RegResult lpdwDisposition2;
                // The WOW64_64Key flag forces the 64-bit view whatever the process bitness.
                retVal1 = RegCreateKeyEx(RegistryHive.LocalMachine, subKeyPath2, 0, string.Empty, RegOption.Volatile, RegSAM.WOW64_64Key | RegSAM.AllAccess, sa2, out hkResult2, out lpdwDisposition2);
                if (adminRebootRequired)
                {
                    var value2 = "true";
                    RegSetValueEx(hkResult2, "AdminRebootRequired", 0, RegistryValueKind.String, "true", value2.Length);
                }

                RegCloseKey(hkResult2);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Failed to create key: {0}", ex.Message);
            }

            return retVal1;
        }

        /// <summary>
        /// Detect pending file rename operations
        /// </summary>
        /// <returns>A value indicating if pending file rename operations were detected</returns>
        public static bool FindPendingFileRenameOperationsKeyValue()
        {
            var retVal = false;
            RegistryKey regKey = null;
            string[] curFiles = null;
            try
            {
                // The verbatim string keeps the doubled backslashes as written; the registry
                // tolerates them as empty separators here.
                regKey = Registry.LocalMachine.OpenSubKey(@"System\\CurrentControlSet\\Control\\Session Manager", false);

                // A missing Session Manager key throws a NullReferenceException, and a
                // non-multi-string value throws on the cast; both are caught and reported as no
                // pending renames.
                curFiles = (string[])regKey.GetValue("PendingFileRenameOperations");

                // An empty multi-string value counts as none.
                if (null != curFiles && 0 < curFiles.Length)
                {
                    Logger.Instance.LogWarningMessage("PendingFileRenameOperations found!");
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // nothing to do
            }
            finally
            {
                if (null != regKey)
                {
                    regKey.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Ensures that pending file operations are handled
        /// </summary>
        /// <returns>Status if was necessary to set the reboot key</returns>
        public static bool CheckPendingFileRenameOperationsKeyValue()
        {
            var setIsPrevRebootRequired = false;
            string[] currentPendingFileRenameOperations32 = null;
            string[] currentPendingFileRenameOperations64 = null;
            string[] currentPendingFileRenameOperations = null;
            RegistryKey regKey = null;
            RegistryKey pendingAdviseKey32 = null;
            RegistryKey pendingAdviseKey64 = null;
            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"System\\CurrentControlSet\\Control\\Session Manager", false);

                if (null != regKey)
                {
                    var valueNames = regKey.GetValueNames();

                    // Enumerating names instead of reading directly makes the existence check
                    // case-insensitive.
                    foreach (var valueName in valueNames)
                    {
                        if (valueName.Equals("PendingFileRenameOperations", StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Instance.LogTraceMessage("PendingFileRenameOperations found.");
                            currentPendingFileRenameOperations = (string[])regKey.GetValue("PendingFileRenameOperations");
                        }
                    }

                    // The key is closed here and again in finally; closing twice is harmless for
                    // RegistryKey.
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogTraceMessage("Error while reading PendingFileOperations value: {0}", ex.Message);
                // nothing to do
            }

            // 32-bit
            try
            {
                pendingAdviseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                // Reassignment leaks the base key handle; only the subkey is closed in finally.
                // CreateSubKey needs write access to HKLM, so without elevation this throws and
                // leaves the variable holding the base key.
                pendingAdviseKey32 = pendingAdviseKey32.CreateSubKey(@"SOFTWARE\torneTec\Tools\Install");

                currentPendingFileRenameOperations32 = (string[])pendingAdviseKey32.GetValue("PendingFileRenameOperationsBackup");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogTraceMessage("Error while reading PendingFileOperations 32-bit backup value: {0}", ex.Message);
                // nothing to do
            }

            // 64-bit
            try
            {
                pendingAdviseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                pendingAdviseKey64 = pendingAdviseKey64.CreateSubKey(@"SOFTWARE\torneTec\Tools\Install");
                currentPendingFileRenameOperations64 = (string[])pendingAdviseKey64.GetValue("PendingFileRenameOperationsBackup");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogTraceMessage("Error while reading PendingFileOperations 64-bit backup value: {0}", ex.Message);
                // nothing to do
            }

            try
            {
                if (null != currentPendingFileRenameOperations32)
                {
                    Logger.Instance.LogTraceMessage("PendingFileRenameOperations backup found.");
                }

                if (null != currentPendingFileRenameOperations64)
                {
                    Logger.Instance.LogTraceMessage("PendingFileRenameOperations backup 64-bit found.");
                }

                // With no live value, the stored copies are cleared so a later appearance is
                // treated as new.
                if (null == currentPendingFileRenameOperations)
                {
                    // current = null
                    Logger.Instance.LogTraceMessage("PendingFileRenameOperations key not exists.");
                    if (null != pendingAdviseKey32)
                    {
                        /* remove value */
                        pendingAdviseKey32.DeleteValue("PendingFileRenameOperationsBackup");
                        // DeleteValue throws if the value is absent; the catch swallows it, and
                        // the 64-bit delete is skipped when the 32-bit one fails.
                        pendingAdviseKey64.DeleteValue("PendingFileRenameOperationsBackup");
                    }

                    return false;
                }

                // The first time the live list is seen, it is stored and the reboot marker is set
                // unconditionally.
                if (null == currentPendingFileRenameOperations32 && null == currentPendingFileRenameOperations64)
                {
                    // backup = null
                    pendingAdviseKey32.SetValue("PendingFileRenameOperationsBackup", currentPendingFileRenameOperations, RegistryValueKind.MultiString);
                    pendingAdviseKey64.SetValue("PendingFileRenameOperationsBackup", currentPendingFileRenameOperations, RegistryValueKind.MultiString);

                    SetIsPrevRebootRequired();

                    return true;
                }

                // current != null && backup != null
                var curBackupKeysAreDifferent = false;
                if (null != currentPendingFileRenameOperations32)
                {
                    // A length mismatch marks the copy as different; equal lengths fall through to
                    // the element-wise case-insensitive comparison.
                    if (currentPendingFileRenameOperations.Length != currentPendingFileRenameOperations32.Length)
                    {
                        // cnt of subkeys
                        Logger.Instance.LogTraceMessage("Keys have different count of sub-strings (32-bit).");
                        curBackupKeysAreDifferent = true;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("Comparing keys (32-bit).");
                        // same cnt, test for same values
                        var i = 0;
                        foreach (var curFile in currentPendingFileRenameOperations)
                        {
                            // Comparison keeps going after the first difference; only the flag
                            // matters.
                            if (!curFile.Equals(currentPendingFileRenameOperations32[i], StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Instance.LogTraceMessage("Keys are different (32-bit).");

                                // one key is different
                                curBackupKeysAreDifferent = true;
                            }

                            i++;
                        }
                    }
                }

                var curBackupKeysAreDifferent64 = false;
                if (null != currentPendingFileRenameOperations64)
                {
                    if (currentPendingFileRenameOperations.Length != currentPendingFileRenameOperations64.Length)
                    {
                        // cnt of subkeys
                        Logger.Instance.LogTraceMessage("Keys have different count of sub-strings (64-bit).");
                        curBackupKeysAreDifferent64 = true;
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("Comparing keys (64-bit).");
                        // same cnt, test for same values
                        var i = 0;
                        foreach (var curFile in currentPendingFileRenameOperations)
                        {
                            if (!curFile.Equals(currentPendingFileRenameOperations64[i], StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Instance.LogTraceMessage("Keys are different (64-bit).");

                                // one key is different
                                curBackupKeysAreDifferent64 = true;
                            }

                            i++;
                        }
                    }
                }

                // Stored copies are refreshed before the decision, so the same list will not set
                // the marker again on the next call. The value is written without an explicit
                // kind; a string array is stored as a multi-string.
                pendingAdviseKey32.SetValue("PendingFileRenameOperationsBackup", currentPendingFileRenameOperations);
                pendingAdviseKey64.SetValue("PendingFileRenameOperationsBackup", currentPendingFileRenameOperations);

                // The marker is set only when both copies differ. A null copy leaves its flag
                // false, so a missing copy in one view suppresses the marker.
                if (curBackupKeysAreDifferent)
                {
                    if (curBackupKeysAreDifferent64)
                    {
                        SetIsPrevRebootRequired();
                        setIsPrevRebootRequired = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogTraceMessage(ex.Message);
            }
            finally
            {
                if (null != regKey)
                {
                    regKey.Close();
                }

                if (null != pendingAdviseKey32)
                {
                    pendingAdviseKey32.Close();
                }

                if (null != pendingAdviseKey64)
                {
                    pendingAdviseKey64.Close();
                }
            }

            return setIsPrevRebootRequired;
        }

        /// <summary>
        /// SECURITY_ATTRIBUTES structure for registry access
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Default constructor
            /// </summary>
            public SECURITY_ATTRIBUTES()
            {
            }

            /// <summary>
            /// Length of the SECURITY_ATTRIBUTES
            /// </summary>
            public int nLength;

            /// <summary>
            /// Pointer to descriptor of security
            /// </summary>
            public IntPtr lpSecurityDescriptor;

            /// <summary>
            /// Inheritance-Flag
            /// </summary>
            public int bInheritHandle;
        }

        /// <summary>
        /// Registry options
        /// </summary>
        [Flags]
        public enum RegOption
        {
            /// <summary>
            /// Creating non-volatile
            /// </summary>
            NonVolatile = 0x0000,

            /// <summary>
            /// Creating volatile
            /// </summary>
            Volatile = 0x0001,

            /// <summary>
            /// Creating link key
            /// </summary>
            CreateLink = 0x0002,

            /// <summary>
            /// Create backup of key
            /// </summary>
            BackupRestore = 0x0004,

            /// <summary>
            /// Create symbolic link
            /// </summary>
            OpenLink = 0x0008
        }

        /// <summary>
        /// Registry access flags
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            /// <summary>
            /// Query values
            /// </summary>
            QueryValue = 0x0001,

            /// <summary>
            /// Set values
            /// </summary>
            SetValue = 0x0002,

            /// <summary>
            /// Create sub-keys
            /// </summary>
            CreateSubKey = 0x0004,

            /// <summary>
            /// Enumerate sub-keys
            /// </summary>
            EnumerateSubKeys = 0x0008,

            /// <summary>
            /// Give notifications
            /// </summary>
            Notify = 0x0010,

            /// <summary>
            /// Create link
            /// </summary>
            CreateLink = 0x0020,

            /// <summary>
            /// Access 32-bit sub-key
            /// </summary>
            WOW64_32Key = 0x0200,

            /// <summary>
            /// Access 64-bit sub-key
            /// </summary>
            WOW64_64Key = 0x0100,

            /// <summary>
            /// Access as 64-bit restricted
            /// </summary>
            WOW64_Res = 0x0300,

            /// <summary>
            /// Access with read rights
            /// </summary>
            Read = 0x20019,

            /// <summary>
            /// Access with write rights
            /// </summary>
            Write = 0x20006,

            /// <summary>
            /// Access with execution rights
            /// </summary>
            Execute = 0x20019,

            /// <summary>
            /// Access with all access rights
            /// </summary>
            AllAccess = 0xF003F
        }

        /// <summary>
        /// Registry action result
        /// </summary>
        public enum RegResult
        {
            /// <summary>
            /// Key was created
            /// </summary>
            CreatedNewKey = 0x00000001,

            /// <summary>
            /// A key was opened
            /// </summary>
            OpenedExistingKey = 0x00000002
        }

        /// <summary>
        /// System-API Call to create a registry key
        /// </summary>
        /// <param name="hKey">Predefined registry key</param>
        /// <param name="lpSubKey">The name of the sub-key relative to the hKey parameter. This sub-key must be opened with KEY_CREATE_SUB_KEY access.</param>
        /// <param name="Reserved">Must be 0.</param>
        /// <param name="lpClass">Class string</param>
        /// <param name="dwOptions">Flag. Backup and volatile-keys.</param>
        /// <param name="samDesired">Access rights for key. See RegSam.</param>
        /// <param name="lpSecurityAttributes">Security attribute structure.</param>
        /// <param name="phkResult">Returns a pointer to a key, if succeeded.</param>
        /// <param name="lpdwDisposition">Returns to tell the caller if a new subkey was created.</param>
        /// <returns>Returns nonzero error code if function has not succeeded.</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCreateKeyEx(
            RegistryHive hKey,
            string lpSubKey,
            int Reserved,
            string lpClass,
            RegOption dwOptions,
            RegSAM samDesired,
            SECURITY_ATTRIBUTES lpSecurityAttributes,
            out UIntPtr phkResult,
            out RegResult lpdwDisposition);

        /// <summary>
        /// System-API Call to create a registry key-value
        /// </summary>
        /// <param name="hKey">Predefined registry key</param>
        /// <param name="lpValueName">Value-name</param>
        /// <param name="Reserved">Variable (unused)</param>
        /// <param name="dwType">Value-type</param>
        /// <param name="lpData">Value-data</param>
        /// <param name="cbData">Value size in byte</param>
        /// <returns>Returns the status of the operation</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegSetValueEx(
            UIntPtr hKey,
            [MarshalAs(UnmanagedType.LPStr)] string lpValueName,
            int Reserved,
            RegistryValueKind dwType,
            [MarshalAs(UnmanagedType.LPStr)] string lpData,
            int cbData);

        /// <summary>
        /// System-API to open a registry key
        /// </summary>
        /// <param name="hKey">Predefined registry key</param>
        /// <param name="subKey">The name of the sub-key to be opened</param>
        /// <param name="options">Specifies the option to apply when opening the key. Reserved; must be 0.</param>
        /// <param name="sam">Access - (see System.Security.RegistryPermissionAccess in .NET?</param>
        /// <param name="phkResult">The opened registry key</param>
        /// <returns>0 if the function succeeded, else return code</returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int RegOpenKeyEx(RegistryHive hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        /// <summary>
        /// System-API to close a registry handle to its corresponding key
        /// </summary>
        /// <param name="hKey">Predefined registry key</param>
        /// <returns>0 if the function succeeded, else return code</returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);
    }
}
