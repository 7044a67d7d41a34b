using System;
using System.Runtime.InteropServices;
using System.Text;

namespace torneTec.SetupGen.Helpers.LocalizedFolderName
{
    /// <summary>
    /// Class to get the localized folder names that are set by the user.
    /// </summary>
    public class GetLocalizedName
    {
        /// <summary>
        /// These two flags let the DLL be mapped only to read its resources, without running its
        /// code or loading its dependencies.
        /// </summary>
        internal const uint DONT_RESOLVE_DLL_REFERENCES = 0x00000001;
        internal const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        /// <summary>
        /// Get localized name method.
        /// </summary>
        /// <param name="pszPath">The directory path.</param>
        /// <param name="pszResModule">The localized language.</param>
        /// <param name="cch">The number of folder strings.</param>
        /// <param name="pidsRes">Specifies whether the resource identifier is valid.</param>
        /// <returns>integer return value.</returns>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHGetLocalizedName(string pszPath, StringBuilder pszResModule, ref int cch, out int pidsRes);

        /// <summary>
        /// Load string method.
        /// </summary>
        /// <param name="hModule">The module.</param>
        /// <param name="resourceID">ID of the resource.</param>
        /// <param name="resourceValue">Value of the resource.</param>
        /// <param name="len">The length of the object.</param>
        /// <returns>integer value.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int LoadString(IntPtr hModule, int resourceID, StringBuilder resourceValue, int len);

        /// <summary>
        /// Load the library extension.
        /// </summary>
        /// <param name="lpFileName">Name of the file.</param>
        /// <param name="hFile">File handle.</param>
        /// <param name="dwFlags">The operating system flags.</param>
        /// <returns>An integer pointer.</returns>
        [DllImport("Kernel32", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        /// <summary>
        /// Free the Library method.
        /// </summary>
        /// <param name="hModule">The module.</param>
        /// <returns>An integer value.</returns>
        [DllImport("Kernel32")]
        internal static extern int FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Expand the environment strings method.
        /// </summary>
        /// <param name="lpSrc">The LpSrc.</param>
        /// <param name="lpDst">Destination path.</param>
        /// <param name="nSize">returns the size.</param>
        /// <returns>An unsigned integer value.</returns>
        [DllImport("Kernel32", CharSet = CharSet.Unicode)]
        internal static extern uint ExpandEnvironmentStrings(string lpSrc, StringBuilder lpDst, int nSize);

        /// <summary>
        /// Get the localized foldername for the passed path.
        /// </summary>
        /// <param name="path">The directory path.</param>
        /// <returns>Get the localized folder name.</returns>
        public static string GetLocalizedFoldername(string path)
        {
            // Older systems always return an empty string without calling into the shell.
            string osString = OsInfo.GetOSString();

            if (osString.Equals("Windows2000", StringComparison.OrdinalIgnoreCase) ||
                osString.Equals("WindowsXP", StringComparison.OrdinalIgnoreCase) ||
                osString.Equals("Windows2003Server", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            string foldername = string.Empty;

            //// connect to the message help dll for the respective idx.
            const int initialStringBuilderMemorySize = 500;
            var resourceFilePath = new StringBuilder(initialStringBuilderMemorySize);
            // cch is passed in as the buffer size in characters and is updated by the call.
            int resourceFilePathSize = resourceFilePath.Capacity;
            //// Get the Resource dll path and the Id of the foldername.

            try
            {
                var idx = 0;
                // A return value of 0 means S_OK: the buffer holds a resource module path, which
                // may contain environment variables, and idx holds a string resource id.
                if (SHGetLocalizedName(path, resourceFilePath, ref resourceFilePathSize, out idx) == 0)
                {
                    // The same buffer is used as input and output; its text is copied out first by
                    // ToString.
                    ExpandEnvironmentStrings(resourceFilePath.ToString(), resourceFilePath, resourceFilePath.Capacity);
                    IntPtr libraryPath = LoadLibraryEx(resourceFilePath.ToString(), IntPtr.Zero, DONT_RESOLVE_DLL_REFERENCES | LOAD_LIBRARY_AS_DATAFILE);
                    if (libraryPath != IntPtr.Zero)
                    {
                        // LoadString returns the number of characters copied, so 0 means the
                        // resource string was not found.
                        if (LoadString(libraryPath, idx, resourceFilePath, resourceFilePath.Capacity) != 0)
                        {
                            foldername = resourceFilePath.ToString();
                        }

                        // The library is freed whether or not the string was found.
                        FreeLibrary(libraryPath);
                    }
                }
            }
            catch (Exception)
            {
            }

            // Empty means no localized name was found or an error occurred; the catch swallows all
            // exceptions.
            return foldername;
        }
    }
}
