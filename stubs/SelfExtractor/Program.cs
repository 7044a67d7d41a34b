// Stand-in for the 7-Zip console self-extracting module (7zCon.sfx) at the end of a patch file.
// The archive appended to this exe is a zip archive (stubs/tools/build-patch.sh: cat SelfExtractor.exe payload.zip);
// its start is found from the zip's end-of-central-directory record. Command line as the console SFX takes it:
// "x -y" extracts every entry, with its folders, into the working folder, overwriting existing files.
// Exit codes as 7-Zip's: 0 done, 2 fatal error (no archive, bad archive), 7 command line error.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace SelfExtractorStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0 || args[0] != "x")
            {
                Console.Error.WriteLine("usage: <sfx>.exe x [-y]");
                return 7;
            }
            bool overwrite = Array.IndexOf(args, "-y") > 0;
            try
            {
                byte[] image = File.ReadAllBytes(Assembly.GetExecutingAssembly().Location);
                long start = ArchiveStart(image);
                if (start < 0)
                {
                    Console.Error.WriteLine("No archive is appended to this file.");
                    return 2;
                }
                string target = Directory.GetCurrentDirectory();
                using (var zip = new ZipArchive(new MemoryStream(image, (int)start, image.Length - (int)start), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string path = Path.GetFullPath(Path.Combine(target, entry.FullName.Replace('\\', '/')));
                        if (!path.StartsWith(target + Path.DirectorySeparatorChar))
                        {
                            Console.Error.WriteLine("Skipping entry outside the folder: " + entry.FullName);
                            continue;
                        }
                        if (entry.FullName.EndsWith("/"))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        if (File.Exists(path) && !overwrite)
                        {
                            Console.Error.WriteLine("File exists, not overwritten: " + entry.FullName);
                            continue;
                        }
                        entry.ExtractToFile(path, true);
                        Console.WriteLine("Extracting  " + entry.FullName);
                    }
                }
                Console.WriteLine("Everything is Ok");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                return 2;
            }
        }

        /// <summary>
        /// The offset of the appended zip: end-of-central-directory position minus the central directory's size and offset.
        /// </summary>
        private static long ArchiveStart(byte[] image)
        {
            for (int i = image.Length - 22; i >= Math.Max(0, image.Length - 22 - 65535); i--)
            {
                if (BitConverter.ToUInt32(image, i) == 0x06054b50)
                {
                    long size = BitConverter.ToUInt32(image, i + 12);
                    long offset = BitConverter.ToUInt32(image, i + 16);
                    long start = i - size - offset;
                    return start > 0 ? start : -1;
                }
            }
            return -1;
        }
    }
}
