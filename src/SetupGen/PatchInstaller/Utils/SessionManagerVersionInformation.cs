/*
 * Reads the installed version of the product registered under a fixed MSI product code and
 * compares it with a minimum. InitializeSessionManagerInfo queries InstallationInformation only
 * when this check passes.
 */
using System;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.PatchInstaller.Utils
{
    public static class SessionManagerVersionInformation
    {
        private const string SessionManagerArpGuid = "{D71E17C0-D641-4A0F-9AA3-2DFD600CB15D}";

        public static MsiVersion GetSessionManagerVersion()
        {
            try
            {
                var version = Msi.GetInstalledProductVersion(SessionManagerArpGuid);
                // An empty version string yields a default MsiVersion. Any exception from the
                // query is logged and rethrown as MsiHelperException.
                return string.IsNullOrEmpty(version) ? new MsiVersion() : new MsiVersion(version);
            }
            catch (Exception exception)
            {
                var message = "Can't get installed version of \"torneTec Session Manager\". Exception: \"" + exception.Message + "\".";
                Logger.Instance.LogErrorMessage(message);
                throw new MsiHelperException(message);
            }
        }

        public static bool CheckValidSessionManagerVersion(string minimumVersion)
        {
            Logger.Instance.LogTraceMessage("Checking installed Session Manager version");

            var valid = true;
            var mgrVersion = GetSessionManagerVersion();

            // For the new methods in Installation Information Adapter, we need at least Session Manager 23.1.
            var minVersion = !string.IsNullOrEmpty(minimumVersion) ? new MsiVersion(minimumVersion) : new MsiVersion("23.1.0.0");

            if (mgrVersion.CompareTo(minVersion) < 0)
            {
                Logger.Instance.LogWarningMessage("The installed torneTec Installation Manager version \"{0}\" does not support Installation Information API. Install latest version of Installation Manager first.", mgrVersion.ToString());
                valid = false;
            }
            return valid;
        }
    }
}
