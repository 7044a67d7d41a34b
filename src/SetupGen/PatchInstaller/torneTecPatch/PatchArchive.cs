/*
 * Unpacks a patch archive in two stages. First, the input file is searched for a marker byte
 * sequence, and every byte after it is copied out as sfxArchive.exe in the destination directory.
 * Second, that file is run with the arguments " x -y" on a background task. The entry method
 * checks its arguments, chains these two steps and finally requires MergedPatchInstaller.exe to
 * exist in the destination. While a background task runs, the calling thread pumps Windows Forms
 * messages with Application.DoEvents instead of blocking. Failures while copying or running the
 * archive surface as PatchArchiveExtractException, and the entry checks throw standard exceptions.
 * A separate method deletes PatchInstaller.TempExtractionDirectory with the same waiting pattern.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PatchInstaller.torneTecPatch.Exceptions;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch
{
    /// <summary>
    /// Encapsulate functions upzipping the patch archive
    /// </summary>
    public static class PatchArchive
    {
        /// <summary>
        /// Extract the given archive
        /// </summary>
        /// <param name="archiveFile">Name of the archive to extract</param>
        /// <param name="destinationDirectory">Directory in which to extract</param>
        /// <returns>Success of operation</returns>
        public static bool ExtractAndUnpackPatchArchive(FileInfo archiveFile, DirectoryInfo destinationDirectory)
        {
            // Each null check runs before the matching Exists check, because reading Exists on a
            // null reference would throw NullReferenceException instead of the
            // ArgumentNullException raised here.
            if (archiveFile == null)
            {
                Logger.Instance.LogFatalMessage("Parameter archiveFile must not be null.");
                throw new ArgumentNullException("archiveFile", "Parameter archiveFile must not be null.");
            }
            if (!archiveFile.Exists)
            {
                Logger.Instance.LogFatalMessage("The archive file \"{0}\" does not exist.", archiveFile.FullName);
                throw new InvalidOperationException("The archive file \"" + archiveFile.FullName + "\" does not exist.");
            }
            if (destinationDirectory == null)
            {
                Logger.Instance.LogFatalMessage("Parameter destinationDirectory must not be null.");
                throw new ArgumentNullException("destinationDirectory", "Parameter destinationDirectory must not be null.");
            }
            if (!destinationDirectory.Exists)
            {
                Logger.Instance.LogFatalMessage("The destination directory \"" + destinationDirectory.FullName + "\" does not exist.");
                throw new InvalidOperationException("The destination directory \"" + destinationDirectory.FullName + "\" does not exist.");
            }
            // Only files count, so a directory holding only subdirectories passes. Because of this
            // check, the sfxArchive.exe later created with FileMode.Create never replaces an
            // existing file here.
            if (destinationDirectory.GetFiles().Length != 0)
            {
                Logger.Instance.LogFatalMessage("The destination directory \"" + destinationDirectory.FullName + "\" is not empty.");
                throw new InvalidOperationException("The destination directory \"" + destinationDirectory.FullName + "\" is not empty.");
            }

            // Extract self extracting archive to destination directory
            var selfExtractFile = ExtractSelfExtractingArchiveAndPatchInstaller(archiveFile, destinationDirectory);

            // Execute the self extracting archive
            DoSelfExtract(selfExtractFile);

            // Check if torneTec Setup extraction step was performed successfully.
            var pathToPatchInstaller = Path.Combine(destinationDirectory.FullName, "MergedPatchInstaller.exe");
            // DoSelfExtract already throws on a nonzero exit code. This extra check also fails an
            // archive that exits with 0 but does not produce MergedPatchInstaller.exe in the
            // destination directory.
            if (!File.Exists(pathToPatchInstaller))
            {
                // Error occurred during extraction
                var errorMessage = "Could not find the file " + pathToPatchInstaller + ". Archive is incomplete.";
                Logger.Instance.LogFatalMessage(errorMessage);

                throw new FileNotFoundException(errorMessage);
            }

            // Every failure path above throws, so callers never receive false.
            return true;
        }

        /// <summary>
        /// Extract the self extracting archive from a given patch archive file to the destination directory. Returns the extracted file.
        /// </summary>
        /// <param name="archiveFile">The patch archive FileInfo</param>
        /// <param name="destinationDirectory">The destination DirectoryInfo.</param>
        /// <returns>The FileInfo of the ssf process object to extract the msi patch archive.</returns>
        private static FileInfo ExtractSelfExtractingArchiveAndPatchInstaller(FileInfo archiveFile, DirectoryInfo destinationDirectory)
        {
            // sfxArchive is where the bytes after the marker are written. The next path is used
            // only in this method's error messages.
            string sfxArchive = Filesystem.EndWithPathSeperator(destinationDirectory.FullName) + "sfxArchive.exe";
            var torneTecSetupExtractionPath = Filesystem.EndWithPathSeperator(destinationDirectory.FullName) + "MergedPatchInstaller.exe";
            try
            {
                // Search position of separator prefix of the self extracting archive in file
                long seperatorPosition = 0;
                // The first pass only locates the marker without loading the whole file. The
                // stream is reopened later for copying, so this pass yields nothing but
                // seperatorPosition.
                using (var readSelfExtractStream = new FileStream(archiveFile.FullName, FileMode.Open, FileAccess.Read))
                {
                    // Search in chunks of 128KB, to avoid loading the whole file at once
                    var chunk = new byte[131072 + Constants.PatchArchiveSelfExtractingArchivePrefix.Length];
                    // chunkOffset is the file position of chunk[0], so chunkOffset plus a buffer
                    // index gives an absolute file offset.
                    long chunkOffset = 0;
                    var readBytes = readSelfExtractStream.Read(chunk, 0, chunk.Length);
                    while (readBytes != 0)
                    {
                        // Search in the chunk
                        bool foundSeperator = false;
                        // The bound stops the scan where fewer than prefix-length bytes remain
                        // among those actually read. This keeps the inner comparison inside valid
                        // data.
                        for (int chunkArchiveIndex = 0; chunkArchiveIndex < readBytes - (Constants.PatchArchiveSelfExtractingArchivePrefix.Length - 1); ++chunkArchiveIndex)
                        {
                            int chunkSeperatorIndex = 0;
                            // Compares byte by byte from this start index. chunkSeperatorIndex
                            // reaches the prefix length only on a full match.
                            while (chunkSeperatorIndex < Constants.PatchArchiveSelfExtractingArchivePrefix.Length
                                   && chunk[chunkArchiveIndex + chunkSeperatorIndex] == Constants.PatchArchiveSelfExtractingArchivePrefix[chunkSeperatorIndex])
                            {
                                ++chunkSeperatorIndex;
                            }

                            if (chunkSeperatorIndex == Constants.PatchArchiveSelfExtractingArchivePrefix.Length)
                            {
                                // Stores the offset just past the marker, where the embedded
                                // archive begins. Example with a hypothetical 8-byte prefix: a
                                // match at buffer index 5 while chunkOffset is 131073 gives 131073
                                // + 5 + 8 = 131086.
                                seperatorPosition = chunkOffset + chunkArchiveIndex + Constants.PatchArchiveSelfExtractingArchivePrefix.Length;
                                foundSeperator = true;
                                break;
                            }
                        }

                        if (foundSeperator)
                        {
                            break;
                        }

                        // Preserve some bytes in case the separator is split between two chunks
                        Array.Copy(chunk, 131073, chunk, 0, Constants.PatchArchiveSelfExtractingArchivePrefix.Length - 1);
                        // Call the prefix length L. The buffer holds 131072 + L bytes, and its
                        // last L − 1 bytes, starting at index 131073, were just moved to the
                        // front. The new chunk[0] therefore lies 131073 bytes further into the
                        // file, and the carried bytes let a marker that straddles two reads still
                        // match.
                        chunkOffset += 131073;
                        // Fills the buffer after the carried bytes: L − 1 + 131073 = 131072 + L,
                        // exactly the buffer length.
                        readBytes = readSelfExtractStream.Read(chunk, Constants.PatchArchiveSelfExtractingArchivePrefix.Length - 1, 131073);
                        // At end of file only the L − 1 carried bytes remain, which are too few to
                        // hold a whole marker, so the search stops.
                        if (readBytes == 0)
                        {
                            break;
                        }

                        // Adjust for extra bytes at the beginning
                        readBytes += (Constants.PatchArchiveSelfExtractingArchivePrefix.Length - 1);
                    }
                }

                // Zero works as the not-found value because a real match always yields a position
                // at least L bytes into the file.
                if (seperatorPosition == 0)
                {
                    Logger.Instance.LogFatalMessage(string.Format("The separator prefix for the self extracting archive was not found in file \"{0}\".", archiveFile));
                    throw new PatchArchiveExtractException(string.Format("The separator prefix for the self extracting archive was not found in file \"{0}\".", archiveFile));
                }

                // This inner try covers the copy step, so its catch can name writing as the
                // failing step. The outer catch covers the search.
                try
                {
                    // The second pass opens a fresh stream, seeks to just after the marker and
                    // copies the rest of the file.
                    using (var selfExtractingArchiveReadStream = new FileStream(archiveFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        // Move the file pointer to the position after the separator prefix
                        selfExtractingArchiveReadStream.Seek(seperatorPosition, SeekOrigin.Begin);

                        // Extract the self extracting archive from the patch archive file
                        using (var extractingTorneTecSetupFileReadStream = new BinaryReader(selfExtractingArchiveReadStream))
                        {
                            // Write the content to the destination file
                            using (var torneTecSetupFileWriteStream = new FileStream(sfxArchive, FileMode.Create, FileAccess.Write))
                            using (var binaryWriter = new BinaryWriter(torneTecSetupFileWriteStream))
                            {
                                byte[] chunk;
                                // Copies in 1 MB pieces. BinaryReader.ReadBytes returns an empty
                                // array only at end of stream, which ends the loop.
                                while ((chunk = extractingTorneTecSetupFileReadStream.ReadBytes(1048576)).Length != 0)
                                {
                                    binaryWriter.Write(chunk);
                                }
                            }

                            // Check if the self extracting archive was completely read
                            if (selfExtractingArchiveReadStream.Position != selfExtractingArchiveReadStream.Length)
                            {
                                // Could not read the whole self extracting archive
                                Logger.Instance.LogFatalMessage(string.Format(
                                    "Extracting the self extracting archive: could not read to the end of file \"{0}\". Read position: \"{1}\", length: \"{2}\" ",
                                    selfExtractingArchiveReadStream.Name, selfExtractingArchiveReadStream.Position,
                                    selfExtractingArchiveReadStream.Length));
                                // Reached only if the copy loop stopped before the end of the
                                // source stream. The message carries the read position and the
                                // length for diagnosis.
                                throw new PatchArchiveExtractException(string.Format(
                                    "Extracting the self extracting archive: could not read to the end of file \"{0}\". Read position: \"{1}\", length: \"{2}\" ",
                                    selfExtractingArchiveReadStream.Name, selfExtractingArchiveReadStream.Position,
                                    selfExtractingArchiveReadStream.Length));
                            }
                        }
                    }

                    // The returned FileInfo points at the written copy, which the entry method
                    // passes to DoSelfExtract next.
                    return new FileInfo(sfxArchive);
                }
                catch (PatchArchiveExtractException)
                {
                    // Errors already of this type, such as the incomplete-read error above, pass
                    // through unchanged instead of being wrapped again.
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other failure while opening, reading or writing is wrapped with the
                    // source exception as inner exception. It is then logged with the full stack
                    // trace and rethrown.
                    var e = new PatchArchiveExtractException(
                        "Error writing the self extracting archive \"" + sfxArchive + "\" or the torneTec Setup \"" + torneTecSetupExtractionPath + "\" to directory \"" + destinationDirectory.FullName + "\". Reason: " + exception.Message, exception);
                    Logger.Instance.LogErrorMessage(e.Message);
                    Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(exception));
                    throw e;
                }
            }
            catch (PatchArchiveExtractException)
            {
                // Lets the not-found error and the inner catch's wrapped exceptions leave the
                // method without being wrapped and logged a second time.
                throw;
            }
            catch (Exception exception)
            {
                // Covers failures outside the copy step, such as opening the archive for the
                // marker search.
                var e = new PatchArchiveExtractException(
                    "Error extracting the self extracting archive \"" + sfxArchive + "\" or the torneTec Setup \"" + torneTecSetupExtractionPath + "\" from file \"" + archiveFile.FullName + "\" to directory \"" + destinationDirectory.FullName + "\". Reason: " + exception.Message, exception);
                Logger.Instance.LogErrorMessage(e.Message);
                Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(exception));
                throw e;
            }
        }

        /// <summary>
        /// Execute the self extracting archive in the given file
        /// </summary>
        /// <param name="selfExtractingFile">The Sfx archive file to extract</param>
        internal static void DoSelfExtract(FileInfo selfExtractingFile)
        {
            // Every exception here ends in the catch below, including the one thrown for a nonzero
            // exit code and a faulted task. Each is rethrown as a new PatchArchiveExtractException
            // carrying only message text.
            try
            {
                // The external process runs on the thread pool so the calling thread can keep
                // processing window messages.
                var task = Task.Run(() =>
                {
                    // Self extract to the current folder
                    var output = string.Empty;
                    // The copied archive runs as a program with the arguments " x -y". Only its
                    // exit code decides success, and the captured output is not used.
                    var exitCode = Execute.ExecuteCommandEx(selfExtractingFile, " x -y", true, out output);
                    // A nonzero exit is logged here, then logged again and wrapped once more by
                    // the outer catch.
                    if (exitCode != 0)
                    {
                        var e = "Could not extract the MSI patch files from self extracting archive \"" +
                                selfExtractingFile.FullName + "\".";
                        Logger.Instance.LogErrorMessage(e);
                        throw new PatchArchiveExtractException(e);
                    }
                });
                // Busy-waits by calling Application.DoEvents until the task finishes, so window
                // messages are processed on this thread while extraction runs.
                while (!task.IsCompleted)
                {
                    Application.DoEvents();
                }
                // A faulted task stores its exceptions in an AggregateException. Rethrowing it
                // sends control to the catch below, which builds its message from the
                // AggregateException's Message.
                if (task.Exception != null)
                {
                    throw task.Exception;
                }
            }
            catch (Exception ex)
            {
                var e = string.Format(@"Could not execute the self extracting archive ""{0}"". Reason: {1}",
                    selfExtractingFile, ex.Message);
                Logger.Instance.LogErrorMessage(e);
                Logger.Instance.LogTraceMessage(Logger.Instance.GetFullStackTrace(ex));
                // The new exception has no inner exception, so the original details exist only in
                // the trace log written just above.
                throw new PatchArchiveExtractException(e);
            }
        }

        /// <summary>
        /// Local delete console application folder, containing the PatchInstaller executables in recursive fashion.
        /// </summary>
#pragma warning disable CA1822
        public static void LocalDeleteDirectoryRecursiveWrapper()
        {
            // Deletes the temporary extraction directory on a background task while the calling
            // thread pumps messages, in the same pattern as DoSelfExtract.
            var task = Task.Run(() =>
            {
                if (PatchInstaller.TempExtractionDirectory != null)
                {
                    Logger.Instance.LogTraceMessage("Deleting temporary folder \"" +
                    PatchInstaller.TempExtractionDirectory.FullName + "\".");
                    // Nothing is deleted when the property is null, its path is empty or Exists
                    // reports false.
                    if ((!string.IsNullOrEmpty(PatchInstaller.TempExtractionDirectory.FullName)) &&
                        (PatchInstaller.TempExtractionDirectory.Exists))
                    {
                        Filesystem.DeleteDirectoryRecursive(PatchInstaller.TempExtractionDirectory);
                    }
                }
            });
            // Unlike DoSelfExtract, this method does not read task.Exception after the wait, so a
            // failure during deletion does not reach the caller.
            while (!task.IsCompleted)
            {
                Application.DoEvents();
            }
        }
#pragma warning restore CA1822
    }
}
