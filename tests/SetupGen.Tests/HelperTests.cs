/*
 * Exercises the SetupGen helper classes one at a time: INI parsing, property parsing, file-lock
 * waits, registry-backed state (RunOnce, uninstall entries, pending reboots, repair levels, log
 * folder), XML version filling, the pipe handshake, progress counting and MSI GUIDs. Most tests
 * first call TestEnv, which supplies a directory and sets up the Logger the helpers write to. The
 * registry tests read and write the machine's HKEY_LOCAL_MACHINE directly, so they create the keys
 * they need and remove the ones they must find missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Communication;
using torneTec.SetupGen.Helpers.IniFile;
using torneTec.SetupGen.Helpers.InstallationSetInstanceHelpers;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsiGuid;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.Helpers.Progress;
using torneTec.SetupGen.Helpers.Repair;
using torneTec.SetupGen.Helpers.RunOnce;
using Xunit;

namespace SetupGen.Tests
{
    public class HelperTests
    {
        [Fact]
        public void IniFile_ReadsSectionsAndWritesThemBack()
        {
            string file = Path.Combine(TestEnv.NewDir(), "setup.ini");
            // Covers a comment line, spaces around "=", a repeated key and a value that itself
            // contains "=".
            File.WriteAllText(file, "; comment\n[Processes]\nKill = a.exe\nKill=b.exe\n\n[Setup]\nPath=C:\\x=y\n");
            var ini = new IniFileHandler();
            Assert.True(ini.ReadFile(file));
            // A repeated key keeps every value in file order, and the spaces around "=" are
            // trimmed.
            Assert.Equal(new[] { "a.exe", "b.exe" }, ini.GetSection("Processes").AllSettings("Kill"));
            // Only the first "=" splits key from value, so the rest stays in the value.
            Assert.Equal("C:\\x=y", ini.GetSection("Setup").Setting("Path"));

            ini.WriteFile(file);
            var again = new IniFileHandler();
            Assert.True(again.ReadFile(file));
            // Writing and reading back must give the same text, so the written form is one the
            // parser accepts.
            Assert.Equal(ini.ToString(), again.ToString());
            Assert.True(again.ReadFile(file)); // a second read replaces the content
            Assert.Equal(ini.ToString(), again.ToString());
        }

        [Fact]
        public void IniFile_RejectsSettingsOutsideSectionsAndEmptyNames()
        {
            string missing = Path.Combine(TestEnv.Root, "none.ini"); // TestEnv first: it initialises the Logger
            // Each string breaks one rule: a setting before any section, an empty key, a line with
            // no "=", and a blank section name. FromString reports these by returning false.
            Assert.False(new IniFileHandler().FromString("Key=value\n[S]\n"));
            Assert.False(new IniFileHandler().FromString("[S]\n=value\n"));
            Assert.False(new IniFileHandler().FromString("[S]\nno pair\n"));
            Assert.False(new IniFileHandler().FromString("[ ]\n"));
            // A bad path is not reported through the return value; it throws instead.
            Assert.Throws<ArgumentNullException>(() => new IniFileHandler().ReadFile(null));
            Assert.Throws<FileNotFoundException>(() => new IniFileHandler().ReadFile(missing));
        }

        [Fact]
        public void Parser_ReadsAnEmptyQuotedValueBeforeAnotherProperty()
        {
            TestEnv.NewDir();
            // The empty quoted value must end at its closing quote rather than running on into B's
            // value.
            Assert.Equal("", Parser.GetPropertyFromString("A", "A=\"\" B=\"x\""));
        }

        [Fact]
        public void LockedFiles_AFreeFileIsNotWaitedFor()
        {
            var file = new FileInfo(Path.Combine(TestEnv.NewDir(), "free.txt"));
            File.WriteAllText(file.FullName, "x");
            DateTime start = DateTime.Now;
            Assert.False(LockedFiles.WaitForFileUnlock(file));
            // The time bound shows an unlocked file returns at once instead of waiting out a
            // timeout.
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void RunOnce_WritesTheValueUnderAnExistingRunOnceKey()
        {
            TestEnv.NewDir();
            const string runOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            Registry.LocalMachine.DeleteSubKeyTree(runOnce, false);
            // With the RunOnce key deleted the call returns false, so the helper does not create
            // the key itself.
            Assert.False(RunOnce.MakeOneRunceEntry("torneTecInstallAfterReboot1", "setup.exe /repair"));

            Registry.LocalMachine.CreateSubKey(runOnce).Close();
            // An empty value name is refused even when the key exists.
            Assert.False(RunOnce.MakeOneRunceEntry("", "setup.exe"));
            Assert.True(RunOnce.MakeOneRunceEntry("torneTecInstallAfterReboot1", "setup.exe /repair"));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(runOnce))
            {
                Assert.Equal("setup.exe /repair", key.GetValue("torneTecInstallAfterReboot1"));
            }
        }

        [Fact]
        public void ArpPatchEntry_QuotesTheInstallerPathInTheUninstallString()
        {
            string installer = Path.Combine(TestEnv.NewDir(), "Setup Files", "MergedPatchInstaller.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            File.WriteAllText(installer, "");
            // The Uninstall parent key is created first so the entry has somewhere to go.
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            var values = new Dictionary<string, string> { { "DisplayName", "Update 1" } };
            var entry = new ArpPatchEntry("MAIN", "1.0.0.0", values, new[] { new MsiProductCodePatchGuidPair("{12345678-ABCD-EF01-2345-6789ABCDEF01}", "{87654321-ABCD-EF01-2345-6789ABCDEF01}") });
            entry.WriteArpEntryToRegistry(installer);
            // A second entry built only from product name and version reads the string back. The
            // installer path sits in "Setup Files", and its space is why the quotes are needed.
            Assert.Equal("\"" + installer + "\" --uninstall \"MAIN\" --version \"1.0.0.0\"", new ArpPatchEntry("MAIN", "1.0.0.0").UninstallString);
        }

        [Fact]
        public void RebootRequired_IsReadFromThePendingRebootKeyAndTheRenameOperations()
        {
            TestEnv.NewDir();
            const string pending = @"SOFTWARE\torneTec\_PendingReboot", session = @"System\CurrentControlSet\Control\Session Manager";
            Registry.LocalMachine.DeleteSubKeyTree(pending, false);
            Registry.LocalMachine.DeleteSubKeyTree(session, false);
            // With no pending-reboot key and no rename list, all three checks report nothing
            // pending.
            Assert.False(RebootRequired.CheckIsPreviousRebootRequired());
            Assert.Equal(0, RebootRequired.CheckIsPreviousRebootRequiredEx());
            Assert.False(RebootRequired.FindPendingFileRenameOperationsKeyValue());

            Registry.LocalMachine.CreateSubKey(pending).Close();
            Assert.True(RebootRequired.CheckIsPreviousRebootRequired());
            // The Ex variant grades the state: 0 for no key, 1 for the key alone, 2 once
            // AdminRebootRequired is "True".
            Assert.Equal(1, RebootRequired.CheckIsPreviousRebootRequiredEx());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(pending))
            {
                key.SetValue("AdminRebootRequired", "True");
            }
            Assert.Equal(2, RebootRequired.CheckIsPreviousRebootRequiredEx());

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(session))
            {
                // A multi-string value, as Windows stores queued renames, with an empty string
                // after the path.
                key.SetValue("PendingFileRenameOperations", new[] { @"\??\C:\a.tmp", "" }, RegistryValueKind.MultiString);
            }
            Assert.True(RebootRequired.FindPendingFileRenameOperationsKeyValue());
            // Removes the key so later runs start with no pending reboot.
            Registry.LocalMachine.DeleteSubKeyTree(pending, false);
        }

        [Fact]
        public void RepairLevelsAndTheTempLogDir_AreKeptInTheRegistry()
        {
            TestEnv.NewDir();
            RepairOptimization.AddRegValue("ProductA", ActionLevel.Installed);
            Assert.Equal(ActionLevel.Installed, RepairOptimization.GetRegValue("ProductA"));
            // A product never stored reads as UnKnown, not as an error.
            Assert.Equal(ActionLevel.UnKnown, RepairOptimization.GetRegValue("ProductB"));
            RepairOptimization.RemoveRepairNode();
            // RemoveRepairNode drops the stored levels of all products, so ProductA falls back to
            // UnKnown.
            Assert.Equal(ActionLevel.UnKnown, RepairOptimization.GetRegValue("ProductA"));

            LogInfoForRegistry.SetRegistryInfoForLog(@"C:\Temp");
            // The folder comes back with a trailing backslash added.
            Assert.Equal(@"C:\Temp\", LogInfoForRegistry.GetRegistryInfoForLog());
            LogInfoForRegistry.RemoveRegistryInfoForLog();
            // Once removed, the folder reads back as an empty string rather than null.
            Assert.Equal("", LogInfoForRegistry.GetRegistryInfoForLog());
        }

        [Fact]
        public void InstallationSetInstance_FillsEmptyProductVersionsFromTheNewestExtension()
        {
            string file = Path.Combine(TestEnv.NewDir(), "InstallationSetInfo.xml");
            File.WriteAllText(file,
                "<InstallationSet>" +
                "<Product Version=\"\" MajorVersion=\"5\" MinorVersion=\"2\" MaintenanceVersion=\"0\" BuildVersion=\"7\">" +
                "<Binary Date=\"2020-01-01\" Version=\"SP1\" /><Binary Date=\"2021-06-30\" Version=\"SP2\" /><Binary Date=\"2019-01-01\" Version=\"HF\" /></Product>" +
                "<Product Version=\"\" MajorVersion=\"6\" MinorVersion=\"1\" MaintenanceVersion=\"3\" BuildVersion=\"0\" />" +
                "<Product Version=\"9.9\" />" +
                "</InstallationSet>");

            // Only products with an empty Version are rewritten. The third product's "9.9" is
            // kept.
            Assert.True(new InstallationSetInstanceHelper().WriteVersionStringForISIxml(file));
            string xml = File.ReadAllText(file);
            // The first product has no build or maintenance part here. It takes 5.2 plus the
            // Version of its newest Binary: 2021-06-30 beats 2020-01-01 and 2019-01-01, giving
            // SP2.
            Assert.Contains("Version=\"5.2SP2\"", xml);
            // With no Binary children the version is major.minor.maintenance, 6.1.3, and build 0
            // is left out.
            Assert.Contains("Version=\"6.1.3\"", xml);
            Assert.Contains("Version=\"9.9\"", xml);
            // A missing file gives false instead of an exception.
            Assert.False(new InstallationSetInstanceHelper().WriteVersionStringForISIxml(Path.Combine(TestEnv.Root, "none.xml")));
        }

        [Fact]
        public void PipeCommunication_AnswersTheSyncOfTheParentProcess()
        {
            TestEnv.NewDir();
            using (var toChild = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            using (var fromChild = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
            {
                // The child gets the client ends as handle strings. It reads what the test writes
                // to toChild and answers through fromChild.
                string childRead = toChild.GetClientHandleAsString(), childWrite = fromChild.GetClientHandleAsString();
                var child = new Thread(() => PipeCommunication.Instance.ConnectToPipes(childWrite, childRead));
                child.Start();
                using (var writer = new StreamWriter(toChild))
                {
                    writer.WriteLine("noise");
                    // Lines before "SYNC" are ignored. "SYNC" is the cue the child must answer.
                    writer.WriteLine("SYNC");
                    writer.WriteLine("setup data");
                }
                // Disposing the writer has already flushed the lines and closed the outgoing pipe.
                // The child's one answer is expected to be "SYNCToMs".
                Assert.Equal("SYNCToMs", new StreamReader(fromChild).ReadLine());
                // The child thread must finish after answering, or the test fails after ten
                // seconds.
                Assert.True(child.Join(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void Progress_OnlyMovesForwardAndReservesTheLongRunningSteps()
        {
            PropertyInfo current = typeof(Progress).GetProperty(nameof(Progress.CurrentOverAllProgress));
            // The property is static, so the target is null. Setting 100 and then 50 shows a lower
            // value is ignored.
            current.SetValue(null, 100);
            current.SetValue(null, 50);
            Assert.Equal(100, Progress.CurrentOverAllProgress);
            Assert.Equal(110, Progress.IncrementLongRunningStepUntilMaxLogRunningActionLimit);
            current.SetValue(null, Progress.PROGRESS_LONG_RUNNING_BS_ACTIONS_RESERVED + Progress.PROGRESS_BOOT_STRAPPER_POST_PROCESSING_RESERVED);
            // Once the overall progress reaches the two reserved amounts combined, no further
            // long-running step is allowed.
            Assert.Equal(0, Progress.IncrementLongRunningStepUntilMaxLogRunningActionLimit);
        }

        [Fact]
        public void MsiGuid_RecognisesGuidsAndGivesTheCompressedForm()
        {
            // The MSI compressed form reverses the first three groups (12345678→87654321,
            // ABCD→DCBA, EF01→10FE). It swaps the hex digits within each byte of the rest
            // (2345→3254, 6789ABCDEF01→7698BADCFE10). Braces and dashes are dropped.
            Assert.Equal("87654321DCBA10FE32547698BADCFE10", MsiGuid.GetCompressedGUID("{12345678-ABCD-EF01-2345-6789ABCDEF01}"));
            Assert.True(MsiGuid.IsGuid("{12345678-ABCD-EF01-2345-6789ABCDEF01}", out Guid guid));
            Assert.Equal(new Guid("12345678-ABCD-EF01-2345-6789ABCDEF01"), guid);
            // The compressed 32-digit form without braces or dashes is not taken as a GUID, and
            // the out value is reset to Guid.Empty.
            Assert.False(MsiGuid.IsGuid("12345678ABCDEF0123456789ABCDEF01", out guid));
            Assert.Equal(Guid.Empty, guid);
            Assert.False(MsiGuid.IsGuid(null, out guid));
        }
    }
}
