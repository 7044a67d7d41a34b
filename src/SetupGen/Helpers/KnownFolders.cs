/*
 * Resolves a CSIDL special folder to its file-system path through shell32's SHGetFolderPath,
 * passing no owner window, no access token and flags 0.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace torneTec.SetupGen.Helpers
{
    public static class KnownFolders
    {
        /// <summary>
        /// The buffer capacity in characters, matching the Windows MAX_PATH limit for the path the
        /// native call writes.
        /// </summary>
        private const int MaxPath = 260;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] System.Text.StringBuilder pszPath);

        public static string DsHGetKnownFolderPath(KnownFolder.SpecialFolderCSIDL knownFolderType)
        {
            System.Text.StringBuilder folderPath = new System.Text.StringBuilder(MaxPath);
            SHGetFolderPath(IntPtr.Zero, (int)knownFolderType, IntPtr.Zero, 0, folderPath);
            return folderPath.ToString();
        }
    }
}
