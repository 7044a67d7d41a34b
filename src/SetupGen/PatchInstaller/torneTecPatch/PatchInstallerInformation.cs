using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch
{
    /// <summary>
    /// Internal access parameters for the patch installer
    /// </summary>
    internal static class PatchInstallerInformation
    {
        /// <summary>
        /// Get file name of executing patch installer
        /// </summary>
        private static string patchInstallerInternalName = @"PatchInstaller";
        internal static string PatchInstallerInternalName
        {
            get
            {
                // Read fresh on every access from the running executable's version resource, so
                // the field's initial value is only a placeholder.
                patchInstallerInternalName = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).InternalName;
                return patchInstallerInternalName;
            }
        }

        /// <summary>
        /// Get file name of executing patch installer, without Microsoft-ARP-GUID brackets { and }
        /// </summary>
        private static string cleanPatchInstallerInternalName = "PatchInstaller";
        internal static string CleanPatchInstallerInternalName
        {
            get
            {
                // Trim only removes braces at the ends, so a name like "{ABC}" becomes "ABC" and
                // inner characters stay as they are.
                var bracketsCharToTrim = new char[] { '{', '}' };
                cleanPatchInstallerInternalName = PatchInstallerInternalName.Trim(bracketsCharToTrim);
                return cleanPatchInstallerInternalName;
            }
        }

        /// <summary>
        /// Get copyright line from current assembly
        /// </summary>
        private static string patchInstallerCopyRightString = @"0.0";
        internal static string PatchInstallerCopyRightString
        {
            get
            {
                var copyRightAttribute =
                    (AssemblyCopyrightAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
                patchInstallerCopyRightString = copyRightAttribute.Copyright;
                return patchInstallerCopyRightString;
            }
        }

        /// <summary>
        /// Get file version from current assembly
        /// </summary>
        private static string patchInstallerFileVersion = @"0.0";
        internal static string PatchInstallerFileVersion
        {
            get
            {
                // Same as above: the file version attribute must be present or indexing [0]
                // throws.
                var fileVersionAttribute =
                    (AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0];
                patchInstallerFileVersion = fileVersionAttribute.Version;
                return patchInstallerFileVersion;
            }
        }
    }
}
