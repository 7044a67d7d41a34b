/*
 * Static helpers that copy, delete and create files and folders, and that build FileInfo and
 * DirectoryInfo objects from a base folder plus a list of names. Most failures are reported
 * through the ISteerer passed in rather than thrown. Every file copy ends in the four-argument
 * CopyFileWithRename, which applies an optional filter, makes sure the target folder exists
 * through CreateDirectory and overwrites any existing target. CopyDirectory recurses through
 * subfolders and then files along the same path, with an optional folder filter. Path building
 * goes through CreateDirectoryInfo1, which can also create the folders it names. Further helpers
 * check Windows reserved device names and read the startup folder, the entry assembly version,
 * folders named by environment variables and the process bit width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    ///<summary>
    ///==============================================================================
    ///Description
    ///Helper functions to copy, create and delete files and directories
    ///
    ///==============================================================================
    ///</summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public static class FileHelper
    {
        /// <summary>
        /// Copies fI into dI under its own name, with no filter.
        /// </summary>
        static public FileInfo CopyFile(ISteerer steerer, FileInfo fI, DirectoryInfo dI)
        {
            return CopyFile(steerer, fI, dI, (Functor<ISteerer, FileInfo, bool>)null);
        }

        static public FileInfo CopyFile(ISteerer steerer, FileInfo fI, DirectoryInfo dI, Functor<ISteerer, FileInfo, bool> filterFileFunctor)
        {
            // A null source returns null without any report, unlike CopyFileWithRename.
            if (fI == null)
            {
                return null;
            }
            // The target keeps the source file name and sits directly in dI; CreateFileInfo with
            // one entry does not create dI, which happens later inside the copy.
            FileInfo targetFile = CreateFileInfo(steerer, dI, new string[] { fI.Name });
            return CopyFileWithRename(steerer, fI, targetFile, filterFileFunctor);
        }

        static public FileInfo CopyFileWithRename(ISteerer steerer, FileInfo sourceFile, FileInfo targetFile)
        {
            // Null and missing sources are reported here at Info level, so through this overload a
            // missing source is not reported as an error, while the four-argument overload reports
            // it with Error.
            if (sourceFile == null || targetFile == null)
            {
                steerer.Info("File not copied, because source or target is null", new object[] { sourceFile, targetFile });
                return null;
            }
            if (!sourceFile.Exists)
            {
                steerer.Info("File not copied, because source file does not exist", new object[] { sourceFile, targetFile });
                return null;
            }
            return CopyFileWithRename(steerer, sourceFile, targetFile, (Functor<ISteerer, FileInfo, bool>)null);
        }

        /// <summary>
        /// Builds the target as targetDir plus fileName so the copy can take a new name, e.g. a.txt
        /// copied into D:\out as b.txt.
        /// </summary>
        static public FileInfo CopyFileWithRename(ISteerer steerer, FileInfo sourceFile, DirectoryInfo targetDir, string fileName)
        {
            FileInfo targetFile = CreateFileInfo(steerer, targetDir, new string[] { fileName });
            return CopyFileWithRename(steerer, sourceFile, targetFile);
        }

        /// <summary>
        /// Returns the FileInfo of the new copy, or null when either side is null, the filter
        /// rejects the source, the source is missing or the copy throws.
        /// </summary>
        static public FileInfo CopyFileWithRename(ISteerer steerer, FileInfo sourceFile, FileInfo targetFile, Functor<ISteerer, FileInfo, bool> filterFileFunctor)
        {
            if (sourceFile == null || targetFile == null)
            {
                steerer.Info("File not copied, because source or target is null", new object[] { sourceFile, targetFile });
                return null;
            }
            // The filter runs before the existence check, so a rejected source is never looked up
            // on disk.
            if (filterFileFunctor != null && !filterFileFunctor(steerer, sourceFile))
            {
                steerer.Trace("Copying of file suppressed by filter", new object[] { sourceFile, filterFileFunctor });
                return null;
            }
            steerer.Trace("Copy file", new object[] { sourceFile, targetFile });
            if (!sourceFile.Exists)
            {
                steerer.Error("File to copy does not exist", new object[] { sourceFile, targetFile });
                return null;
            }

            DirectoryInfo targetDir = targetFile.Directory;
            // Creates the target folder and any missing parents; failures there are only reported,
            // so the copy below then fails and is reported as well.
            CreateDirectory(steerer, targetDir);

            // FileInfo caches its state, so Refresh re-reads the disk before Exists is trusted.
            targetFile.Refresh();
            if (targetFile.Exists)
            {
                // CopyTo with overwrite throws on a read-only target, so the flag is cleared
                // first.
                targetFile.IsReadOnly = false;
            }

            try
            {
                return sourceFile.CopyTo(targetDir.FullName + "\\" + targetFile.Name, true);
            }
            catch (Exception ex)
            {
                steerer.Error("Failed to copy file", new object[] { sourceFile, targetFile, ex });
                return null;
            }
        }

        static public void CopyDirectory(ISteerer steerer, DirectoryInfo from, DirectoryInfo to)
        {
            CopyDirectory(steerer, from, to, (Functor<ISteerer, DirectoryInfo, bool>)null, (Functor<ISteerer, FileInfo, bool>)null);
        }

        static public void CopyDirectory(ISteerer steerer, DirectoryInfo from, DirectoryInfo to, Functor<ISteerer, DirectoryInfo, bool> filterDirFunctor, Functor<ISteerer, FileInfo, bool> filterFileFunctor)
        {
            // A null or missing source, or a null target, ends the copy silently.
            if (from == null || to == null || !from.Exists)
            {
                return;
            }
            // Applied to every folder in the recursion, the top one included.
            if (filterDirFunctor != null && !filterDirFunctor(steerer, from))
            {
                steerer.Trace("Copying of directory suppressed by filter", new object[] { from, filterDirFunctor });
                return;
            }

            CreateDirectory(steerer, to);

            // Subfolders are copied before the files of this folder; each entry has its own try,
            // so one failure is reported and the rest still copy.
            foreach (DirectoryInfo subDir in from.GetDirectories())
            {
                try
                {
                    // The default forceExist creates the target subfolder here, before the
                    // recursive call checks filterDirFunctor, so a rejected subfolder still leaves
                    // an empty folder in the target.
                    DirectoryInfo targetSubDir = CreateDirectoryInfo(steerer, to, new string[] { subDir.Name });
                    CopyDirectory(steerer, subDir, targetSubDir, filterDirFunctor, filterFileFunctor);
                }
                catch (Exception ex)
                {
                    steerer.Error("Could not copy directory", new object[] { subDir, to, ex });
                }
            }

            foreach (FileInfo file in from.GetFiles())
            {
                try
                {
                    // A file rejected by the filter makes CopyFile return null without an
                    // exception.
                    CopyFile(steerer, file, to, filterFileFunctor);
                }
                catch (Exception ex)
                {
                    steerer.Error("Could not copy file", new object[] { file, to, ex });
                }
            }
        }

        /// <summary>
        /// Returns true when the file is gone afterwards or was never there, null included; false
        /// only when deletion threw.
        /// </summary>
        static public bool DeleteFile(ISteerer steerer, FileInfo fI)
        {
            if (fI == null || !fI.Exists)
            {
                return true;
            }
            steerer.Trace("DeleteFile", new object[] { fI });
            try
            {
                // Delete fails on read-only files, so the flag is cleared first.
                fI.IsReadOnly = false;
                fI.Delete();
                return true;
            }
            catch (Exception ex)
            {
                steerer.Error("File was not deleted", new object[] { ex });
                return false;
            }
        }

        static public bool DeleteDirectory(ISteerer steerer, DirectoryInfo dI)
        {
            if (dI == null || !dI.Exists)
            {
                return true;
            }
            steerer.Trace("DeleteDirectory", new object[] { dI });
            try
            {
                // true deletes recursively, so a non-empty folder is removed with all its
                // contents.
                dI.Delete(true);
                return true;
            }
            catch (Exception ex)
            {
                steerer.Error("Directory was not deleted", new object[] { ex });
                return false;
            }
        }

        /// <summary>
        /// Creates the directory together with all missing parent directories
        /// </summary>
        static public void CreateDirectory(ISteerer steerer, DirectoryInfo dI)
        {
            if (dI == null)
            {
                steerer.Error("Cannot create null directory", new object[0]);
                return;
            }
            // Refresh so a folder created since this object was built is seen as existing.
            dI.Refresh();
            if (dI.Exists)
            {
                return;
            }

            // Recurses up through Parent so ancestors are created outermost first, stopping at the
            // first existing one; a missing root has a null Parent, which is reported as an error.
            CreateDirectory(steerer, dI.Parent);

            try
            {
                // Errors are reported, not thrown, so callers that need the folder must check
                // Exists themselves.
                dI.Create();
                dI.Refresh();
                steerer.Trace("Created directory", new object[] { dI });
            }
            catch (Exception ex)
            {
                steerer.Error("Could not create directory", new object[] { dI, ex });
            }
        }

        /// <summary>
        /// The last entry of hierFileName is the file name, the entries before are sub directories of dI
        /// </summary>
        static public FileInfo CreateFileInfo(ISteerer steerer, DirectoryInfo dI, params string[] hierFileName)
        {
            // hierFileName needs at least one entry; with none, lastIndex is -1 and indexing
            // throws. Example: dI C:\data with "a", "b", "x.txt" gives dirNames a and b, dI
            // C:\data\a\b, and the file x.txt in it.
            int lastIndex = hierFileName.Length - 1;
            if (hierFileName.Length > 1)
            {
                string[] dirNames = new string[lastIndex];
                Array.Copy(hierFileName, dirNames, lastIndex);
                // forceExist is false, so the subfolders are only named and nothing on disk
                // changes.
                dI = CreateDirectoryInfo(steerer, false, dI, dirNames);
            }

            string fileName = hierFileName[lastIndex];
            if (dI == null)
            {
                // With no base folder the name is resolved against the current working directory.
                return new FileInfo(fileName);
            }
            return new FileInfo(dI.FullName + "/" + fileName);
        }

        /// <summary>
        /// Uses the default forceExist of true, so the resulting folder is created.
        /// </summary>
        static public DirectoryInfo CreateDirectoryInfo(ISteerer steerer, DirectoryInfo dI, params string[] dirNames)
        {
            return CreateDirectoryInfo1(steerer, dI, (IEnumerable<string>)dirNames);
        }

        static public DirectoryInfo CreateDirectoryInfo1(ISteerer steerer, DirectoryInfo dI, IEnumerable<string> dirNames)
        {
            return CreateDirectoryInfo1(steerer, true, dI, dirNames);
        }

        static public DirectoryInfo CreateDirectoryInfo(ISteerer steerer, bool forceExist, DirectoryInfo dI, params string[] dirNames)
        {
            return CreateDirectoryInfo1(steerer, forceExist, dI, (IEnumerable<string>)dirNames);
        }

        static public DirectoryInfo CreateDirectoryInfo1(ISteerer steerer, bool forceExist, DirectoryInfo dI, IEnumerable<string> dirNames)
        {
            // This branch treats dirNames as a single name taken from index 0; the loop below
            // turns longer lists into calls of this branch, one name per level.
            if (CompareEnumerables.HasInRangeCountValues<string>(dirNames, 1L, 1L))
            {
                string dirName = CompareEnumerables.AccessIndex<string>(dirNames, 0);
                if (dI != null)
                {
                    dI.Refresh();
                    // A null or empty name leaves dI unchanged, so the result is the base folder
                    // itself.
                    if (!string.IsNullOrEmpty(dirName))
                    {
                        dI = new DirectoryInfo(dI.FullName + "\\" + dirName);
                    }
                }
                else
                {
                    // With no base folder, the single name is taken as a whole path, absolute or
                    // relative, as ApplicationStartupDirectoryInfo relies on.
                    dI = new DirectoryInfo(dirName);
                }
            }
            else
            {
                foreach (string dirName in dirNames)
                {
                    // Each step only names its folder; creation happens once below when
                    // forceExist is true.
                    dI = CreateDirectoryInfo(steerer, false, dI, new string[] { dirName });
                }
            }

            // Creation happens once, on the final folder; CreateDirectory adds any missing
            // parents.
            if (forceExist)
            {
                CreateDirectory(steerer, dI);
            }
            return dI;
        }

        /// <summary>
        /// True when dI has at least one direct subfolder matching subDirPattern, which may use *
        /// and ? wildcards; a null dI gives false.
        /// </summary>
        static public bool DirectoryHasSubDirectory(ISteerer steerer, DirectoryInfo dI, string subDirPattern)
        {
            if (dI == null)
            {
                return false;
            }
            return dI.GetDirectories(subDirPattern, SearchOption.TopDirectoryOnly).Length != 0;
        }

        /// <summary>
        /// Checks if the file name (without extension) is a device name reserved by Windows
        /// </summary>
        static public bool IsReservedFilename(string fileName)
        {
            if (fileName == null)
            {
                return false;
            }

            // GetFileNameWithoutExtension drops folders and the last extension, so "C:\x\con.txt"
            // gives "con", which counts as reserved because comparisons ignore case.
            string name = Path.GetFileNameWithoutExtension(fileName);
            bool reserved = IsNamed(name, "CON") || IsNamed(name, "PRN") || IsNamed(name, "AUX") || IsNamed(name, "NUL") || IsNamed(name, "CLOCK$");

            // Only four-character names can be COMn or LPTn: "COM1" and "lpt9" are reserved,
            // "COM0" is not because the digit lies outside 1 to 9, and "COM10" has length 5 and is
            // not.
            if (!reserved && name.Length == 4)
            {
                string prefix = name.Substring(0, 3);
                char digit = name[3];
                reserved = (IsNamed(prefix, "COM") || IsNamed(prefix, "LPT")) && digit >= '1' && digit <= '9';
            }
            return reserved;
        }

        static private bool IsNamed(string name, string reservedName)
        {
            return string.Equals(name, reservedName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// steerer is not used; returns the folder the runtime loaded the application from.
        /// </summary>
        static public string ApplicationStartupPath(ISteerer steerer)
        {
            return AppContext.BaseDirectory;
        }

        static public DirectoryInfo ApplicationStartupDirectoryInfo(ISteerer steerer)
        {
            // A null base and one name turn the path itself into the DirectoryInfo, and the
            // default forceExist creates the folder if it is missing.
            return CreateDirectoryInfo(steerer, (DirectoryInfo)null, new string[] { ApplicationStartupPath(steerer) });
        }

        static public string GetProgramVersion()
        {
            // Reads the file version resource of the entry assembly's file on disk.
            string location = Assembly.GetEntryAssembly().Location;
            return FileVersionInfo.GetVersionInfo(location).FileVersion;
        }

        static public DirectoryInfo DirectoryInfoForEnvVar(ISteerer steerer, string envVar)
        {
            string path = Environment.GetEnvironmentVariable(envVar);
            // An unset variable gives null; a set one is wrapped as given, without checking that
            // the folder exists.
            if (path == null)
            {
                return null;
            }
            return new DirectoryInfo(path);
        }

        static public int GetBitArchitecture()
        {
            // Only the exact value "x86" gives 32; any other value, unset included, gives 64, as
            // seen by the current process.
            if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "x86")
            {
                return 32;
            }
            return 64;
        }
    }
}
