using System;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// The version of the running Windows.
    /// </summary>
    public static class OsInfo
    {
        /// <summary>
        /// Windows 10 and later.
        /// </summary>
        public static readonly Version Win10 = new Version(10, 0);

        /// <summary>
        /// Gets the version of the running Windows. Windows 10 and later report their real version only in the registry.
        /// </summary>
        public static Version GetOS()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                if (key?.GetValue("CurrentMajorVersionNumber") is int major)
                {
                    return new Version(major, (key.GetValue("CurrentMinorVersionNumber") as int?) ?? 0);
                }
            }

            // Not Windows (Mono): there is no older Windows to tell apart, so it counts as the current one.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? Environment.OSVersion.Version : Win10;
        }

        /// <summary>
        /// Gets the name of the running Windows: "Windows2000", "WindowsXP", "Windows2003Server", "WindowsVista",
        /// "Windows7", "Windows8", "Windows81" or "Windows10".
        /// </summary>
        public static string GetOSString()
        {
            Version version = GetOS();
            switch (version.Major * 10 + version.Minor)
            {
                case 50: return "Windows2000";
                case 51: return "WindowsXP";
                case 52: return "Windows2003Server";
                case 60: return "WindowsVista";
                case 61: return "Windows7";
                case 62: return "Windows8";
                case 63: return "Windows81";
                default: return "Windows10";
            }
        }
    }
}
