using System;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Repair
{
    using Microsoft.Win32;
    using System.Security;

    /// <summary>
    /// Helper to optimize the registry usage during repair with non DAC configs
    /// </summary>
    public static class RepairOptimization
    {
        /// <summary>
        /// Gets/sets the registry root node of the package
        /// </summary>
        public const string RepairNode = @"SOFTWARE\torneTec\torneTec Master Setup\Repair";
        /// <summary>
        /// Gets/sets the base node where repair node will be created
        /// </summary>
        public const string RepairBaseNode = @"SOFTWARE\torneTec\torneTec Master Setup";
        /// <summary>
        /// Gets/sets the repair sub key
        /// </summary>
        public const string RepairSubKey = @"Repair";

        #region Mementer

        /// <summary>
        /// The view depends on the OS, not on the process bitness, so 32-bit and 64-bit callers
        /// share the same key.
        /// </summary>
        private static RegistryView RegView
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return RegistryView.Registry64;
                }
                return RegistryView.Registry32;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Creates the repair node.
        /// </summary>
        public static void CreateRepairNode()
        {
            try
            {
                using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegView))
                {
                    using (RegistryKey repairKey = rootKey.OpenSubKey(RepairNode, true))
                    {
                        if (repairKey == null)
                        {
                            // The base node is created as a normal persistent key first, and then
                            // the Repair key as a volatile child of it.
                            rootKey.CreateSubKey(RepairBaseNode);
                            using (RegistryKey baseKey = rootKey.OpenSubKey(RepairBaseNode, true))
                            {
                                // A volatile key is discarded when the system restarts, so stored
                                // action levels never survive a reboot.
                                baseKey.CreateSubKey(RepairSubKey, true, RegistryOptions.Volatile);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // key already exists do nothing here
            }
        }

        /// <summary>
        /// Removes the repair node.
        /// </summary>
        public static void RemoveRepairNode()
        {
            try
            {
                using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegView))
                {
                    using (RegistryKey repairKey = rootKey.OpenSubKey(RepairNode, true))
                    {
                        if (repairKey != null)
                        {
                            // Only the Repair key is deleted; the base node stays. DeleteSubKey
                            // throws if Repair has subkeys, and that exception is swallowed here.
                            rootKey.DeleteSubKey(RepairNode);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the reg value.
        /// The action level will be stored in registry
        /// </summary>
        /// <param name="name">A string that contains the action name like ProductName for their child components</param>
        /// <param name="level">The level which is determined from the bootstrapper during initialization</param>
        public static void AddRegValue(string name, ActionLevel level)
        {
            try
            {
                using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegView))
                {
                    // The first handle is null when the node is missing, so after CreateRepairNode
                    // the key is opened again.
                    using (RegistryKey root = rootKey.OpenSubKey(RepairNode, true))
                    {
                        if (root == null)
                        {
                            CreateRepairNode();
                        }
                    }

                    // If creation failed, this is null and the value is silently not written.
                    using (RegistryKey repairKey = rootKey.OpenSubKey(RepairNode, true))
                    {
                        if (repairKey != null)
                        {
                            Logger.Instance.LogTraceMessage(String.Format("Set ActionLevel for <{0}>: {1}", name, level));
                            // Stored as a DWORD so that GetRegValue can cast the read value
                            // straight back to ActionLevel.
                            repairKey.SetValue(name, level, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets an registered action level.
        /// </summary>
        /// <param name="name">A string that contains the name of the wanted child component</param>
        /// <returns>Return the action level which is stored from the package during its installation</returns>
        public static ActionLevel GetRegValue(string name)
        {
            // Stays UnKnown when the Repair node does not exist.
            ActionLevel actionLevel = ActionLevel.UnKnown;

            try
            {
                using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegView))
                {
                    using (RegistryKey productKey = rootKey.OpenSubKey(RepairNode, false))
                    {
                        if (productKey != null)
                        {
                            try
                            {
                                // A missing value comes back as null, and a value of another
                                // registry kind does not unbox to the enum. Both throw and yield
                                // UnKnown.
                                actionLevel = (ActionLevel)productKey.GetValue(name);
                            }
                            catch (Exception)
                            {
                                Logger.Instance.LogTraceMessage(String.Format("Get ActionLevel from <{0}>: {1}", name, ActionLevel.UnKnown));
                                return ActionLevel.UnKnown;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.Instance.LogTraceMessage(String.Format("Get ActionLevel from <{0}>: {1}", name, ActionLevel.UnKnown));
                return ActionLevel.UnKnown;
            }

            Logger.Instance.LogTraceMessage(String.Format("Get ActionLevel from <{0}>: {1}", name, actionLevel));
            return actionLevel;
        }
        #endregion Public functions
    }
}
