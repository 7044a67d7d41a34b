using System;
using System.IO;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File system helpers of the setup: paths, unique folders, copies and recursive deletion.
    /// </summary>
    public static class Filesystem
    {
        /// <summary>
        /// Returns the path with a trailing path separator.
        /// </summary>
        public static string EndWithPathSeperator(string path)
        {
            if (path.EndsWith(@"\") || path.EndsWith("/"))
            {
                return path;
            }

            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Creates a new, empty folder named prefix + unique part + suffix in the parent folder (the temporary folder when null).
        /// </summary>
        /// <returns>The folder, or null when it could not be created.</returns>
        public static DirectoryInfo CreateUniqueDirectory(string parentDirectory, string prefix, string suffix)
        {
            string parent = parentDirectory ?? Path.GetTempPath();
            try
            {
                string path;
                do
                {
                    path = Path.Combine(parent, prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + suffix);
                } while (Directory.Exists(path) || File.Exists(path));

                return Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Could not create a unique folder in \"" + parent + "\": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Deletes the folder with all its files and sub folders, read-only ones too.
        /// </summary>
        public static void DeleteDirectoryRecursive(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes = FileAttributes.Normal;
            }

            directory.Delete(true);
        }

        /// <summary>
        /// Copies the named files from the source to the destination folder, overwriting existing ones.
        /// </summary>
        /// <returns>false when a file could not be copied.</returns>
        public static bool SimpleCopyAdditionalFiles(string[] files, string sourceDirectory, string destinationDirectory)
        {
            if (files == null)
            {
                return true;
            }

            foreach (string file in files)
            {
                var source = new FileInfo(Path.Combine(sourceDirectory, file));
                var destination = new FileInfo(Path.Combine(destinationDirectory, file));
                if (!SimpleCopyAndOverwriteFile(ref source, ref destination))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the file, creating the destination folder and overwriting the destination file.
        /// </summary>
        /// <returns>false when the file could not be copied.</returns>
        public static bool SimpleCopyAndOverwriteFile(ref FileInfo source, ref FileInfo destination)
        {
            try
            {
                Directory.CreateDirectory(destination.DirectoryName);
                if (destination.Exists)
                {
                    destination.Attributes = FileAttributes.Normal;
                }

                source.CopyTo(destination.FullName, true);
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Could not copy \"" + source.FullName + "\" to \"" + destination.FullName + "\": " + e.Message);
                return false;
            }
        }
    }
}
