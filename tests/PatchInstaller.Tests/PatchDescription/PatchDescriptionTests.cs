/*
 * Each test writes a description XML, and optionally an empty patch file, into a fresh temporary
 * folder. It then calls the program's private static GetPatchDescriptionAndFiles on that folder
 * through reflection. A description the schema rejects comes back as null. The sample text is read
 * once from the test output folder, and the static constructor sets up file logging once, before
 * any test runs.
 */
using System;
using System.IO;
using System.Reflection;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PatchInstaller.CommandLine;
using Xunit;

namespace torneTec.SetupGen.PatchInstaller.Tests.PatchDescriptionFile
{
    /// <summary>
    /// Reads stubs/tools/PatchDescription.sample.xml and variants of it the way the program reads an extracted
    /// patch: GetPatchDescriptionAndFiles validates against the embedded schema, then deserialises.
    /// </summary>
    public class PatchDescriptionTests
    {
        /// <summary>
        /// CodeBase is a file URI. Uri.LocalPath turns it into a path whose directory holds the
        /// copied sample.
        /// </summary>
        private static readonly string Sample = File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(PatchDescriptionTests).Assembly.CodeBase).LocalPath), "PatchDescription.sample.xml"));

        static PatchDescriptionTests()
        {
            Logger.Instance.Init(Logger.Modes.File, Path.Combine(Path.GetTempPath(), "PatchDescriptionTests.log"), "tests");
        }

        [Fact]
        public void SampleIsValidAndFindsItsPatchFile()
        {
            // The empty file is written under the name the test passes. MsiPatchFilesOnDisk maps
            // the first MsiPatchFile entry to it, inside the temporary folder.
            PatchDescription description = Read(Sample, "Update_23.1.1.msp");

            Assert.Equal("23.1.1.0", description.PatchVersion.MainPatchVersion);
            Assert.Equal(LevelLevel.Product, description.Locks[0].Level1);
            Assert.True(description.MsiPatchFilesOnDisk.TryGetValue(description.Patch[0].Files.MsiPatchFile[0], out FileInfo msp));
            Assert.Equal(description.TemporaryDirectory.FullName, msp.DirectoryName);
        }

        [Fact]
        public void MissingPatchFileIsLeftOutAndAbsentCreatorVersionStaysNull()
        {
            // The sample is changed to drop every tag that starts with <PatchCreatorVersion. No
            // patch file is written, so no MsiPatchFile entry is found on disk.
            PatchDescription description = Read(System.Text.RegularExpressions.Regex.Replace(Sample, "<PatchCreatorVersion[^>]*>", ""));

            Assert.Empty(description.MsiPatchFilesOnDisk);
            Assert.Null(description.PatchCreatorVersion);
        }

        [Theory]
        [InlineData("MainPatchGuid=\"{5E0C2F11-7A3B-4C9D-8E21-3F4A5B6C7D8E}\"", "MainPatchGuid=\"5E0C2F11\"")]
        [InlineData("MainPatchVersion=\"23.1.1.0\"", "MainPatchVersion=\"23.1\"")]
        [InlineData("Action=\"MSVersion\"", "Action=\"Newer\"")]
        [InlineData("<Lock ", "<Lock UniqueName=\"SessionManager\" Level=\"All\" Action=\"Custom\"/><Lock ")]
        public void DescriptionAgainstTheSchemaIsRejected(string valid, string invalid)
        {
            // This guard proves the replacement really changes the sample. Without it, a pattern
            // that never matched would leave a valid sample, and the null check would test
            // nothing.
            Assert.Contains(valid, Sample);
            // Each InlineData pair swaps one valid piece of the sample for one the schema rejects.
            // The method then returns null rather than a description.
            Assert.Null(Read(Sample.Replace(valid, invalid)));
        }

        private static PatchDescription Read(string xml, string patchFile = null)
        {
            DirectoryInfo directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            try
            {
                File.WriteAllText(Path.Combine(directory.FullName, "PatchDescription.xml"), xml);
                if (patchFile != null)
                {
                    File.WriteAllText(Path.Combine(directory.FullName, patchFile), "");
                }

                // Uninstall mode reads the description already in the folder instead of extracting this executable.
                MsCmdLineStates.Uninstall = string.Empty;
                // The method is private and static, so it is found by the type's full name in the
                // assembly that holds PatchDescription. Invoke passes the folder as its only
                // argument.
                return (PatchDescription)typeof(PatchDescription).Assembly.GetType("torneTec.SetupGen.PatchInstaller.PatchInstaller")
                    .GetMethod("GetPatchDescriptionAndFiles", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { directory });
            }
            finally
            {
                // The recursive delete runs whether Invoke returns or throws, so no temporary
                // folder is left behind.
                directory.Delete(true);
            }
        }
    }
}
