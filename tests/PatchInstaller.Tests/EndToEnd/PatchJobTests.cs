/*
 * Runs the patch installer's install and uninstall jobs end to end. Each test creates a Machine,
 * seeds product instances, builds a patch file from one or more sub-patches and runs it. It then
 * checks the exit code, the patches recorded per MSI product, the uninstall registry keys and the
 * log files. Build must come after the seeding and payload files it packs, and Uninstall runs the
 * copy that a successful install left in the uninstaller folder. Each Machine is disposed by its
 * using block, which deletes its folders, so no test sees another's products.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace torneTec.SetupGen.PatchInstaller.Tests.EndToEnd
{
    /// <summary>
    /// The install and uninstall jobs of the patch installer, end to end through the patch file on the stand-ins.
    /// </summary>
    public class PatchJobTests
    {
        /// <summary>
        /// The .msp codes that sub-patches apply; Msp2 lets
        /// TheSubPatchOfTheInstalledVersionIsApplied tell which of two sub-patches was used.
        /// </summary>
        private const string Msp = "{2A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D}", Msp2 = "{2A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4E}";

        /// <summary>
        /// The uninstall key of the patch on instance i is the instance's main product code
        /// followed by the patch version that Build writes.
        /// </summary>
        private static string PatchKey(int i) => Machine.Main(i) + "23.1.1.0";

        [Fact]
        public void GuiInstallShowsTheDialogsAppliesThePatchAndLeavesItsUninstaller()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Seed(1, "23.1.0.0");
                File.WriteAllText(Path.Combine(m.Payload, "readme.txt"), "Readme of the update");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0, 1));

                // With gui the Machine clicks through every dialog, so no target is named, and
                // both instances are expected to be patched.
                Assert.Equal(Machine.Success, m.Patch("", gui: true));

                // Dialogs holds every window name seen during the run; the readme text from the
                // payload appears as one of them.
                Assert.Contains("Readme of the update", m.Dialogs);
                Assert.Contains("Select product installations", m.Dialogs);
                Assert.Contains("torneTec Setup finished", m.Dialogs);
                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(0)));
                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(1)));
                // One uninstall key is expected for each patched instance, named as PatchKey
                // builds it.
                Assert.True(m.ArpKey(PatchKey(0)) && m.ArpKey(PatchKey(1)));
                Assert.True(File.Exists(m.Uninstaller + "/MergedPatchInstaller.exe"));
                Assert.True(File.Exists(m.Uninstaller + "/PatchDescription.xml"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SilentInstallPatchesOnlyTheNamedTarget(bool byProductCode)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Seed(1, "23.1.0.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0, 1));

                // The target is named by its main product code or by its install folder; only
                // instance 1 is patched, although instance 0 is compatible too.
                Assert.Equal(Machine.Success, m.Patch($"--install \"{(byProductCode ? Machine.Main(1) : m.Dir(1))}\" --nogui"));

                Assert.Empty(m.Patches(Machine.Msi(0)));
                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(1)));
                Assert.False(m.ArpKey(PatchKey(0)));
                Assert.True(m.ArpKey(PatchKey(1)));
            }
        }

        /// <summary>The folder named by --install matches an install location stored with a trailing backslash.</summary>
        [Fact]
        public void SilentInstallFindsTheNamedFolderStoredWithATrailingBackslash()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                // Stores instance 0's install location with a trailing backslash, while the
                // command line names the folder without one.
                m.SetArpValue(Machine.Main(0), "InstallLocation", m.Dir(0) + "\\");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Success, m.Patch($"--install \"{m.Dir(0)}\" --nogui"));

                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(0)));
            }
        }

        [Fact]
        public void SilentInstallWithSeveralTargetsAndNoneNamedFails()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Seed(1, "23.1.0.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0, 1));

                // --install with no target and two compatible instances ends with the Refused code
                // and patches neither instance.
                Assert.Equal(Machine.Refused, m.Patch("--install --nogui"));

                Assert.Empty(m.Patches(Machine.Msi(0)).Concat(m.Patches(Machine.Msi(1))));
            }
        }

        /// <summary>Uninstall with the uninstaller left by the install: with the GUI and with --nogui.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallRemovesThePatchAndItsArpEntry(bool gui)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));
                // The uninstaller exists only after this install, so both variants install first.
                Assert.Equal(Machine.Success, m.Patch("--install --nogui"));

                // With gui the Machine answers the uninstaller's dialogs; with --nogui none are
                // shown.
                Assert.Equal(Machine.Success, m.Uninstall(gui ? "--uninstall" : "--uninstall --nogui", gui));

                Assert.Empty(m.Patches(Machine.Msi(0)));
                Assert.False(m.ArpKey(PatchKey(0)));
                // The product's own uninstall key stays; only the patch's key is removed.
                Assert.True(m.ArpKey(Machine.Main(0)));
            }
        }

        [Fact]
        public void MergedPatchInstallerWithoutUninstallRefuses()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));
                string merged = Path.Combine(m.Root, "out", "MergedPatchInstaller.exe");
                // The patch file is copied under the uninstaller's name into out. Asked to
                // install, this copy fails, patches nothing and logs its own file name.
                File.Copy(Path.Combine(m.Root, "out", "Patch.exe"), merged);

                Assert.Equal(Machine.Failure, m.Program(merged, "--install --nogui", false));

                Assert.Empty(m.Patches(Machine.Msi(0)));
                Assert.Contains("MergedPatchInstaller.exe", m.Log);
            }
        }

        [Fact]
        public void GlobalResourceSetupsAreInstalledThroughMsiexec()
        {
            using (var m = new Machine())
            {
                // The product code given to the global resource MSI, checked afterwards as an
                // installed product in the store.
                const string resource = "{3A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C40}";
                m.Seed(0, "23.1.0.0");
                // Places GlobalResource.msi under GRSetups/Win10 in the payload, which Build then
                // packs.
                m.GlobalResource("GlobalResource", resource);
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Success, m.Patch("--install --nogui"));

                Assert.True(m.Installed(resource));
                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(0)));
            }
        }

        [Fact]
        public void VerboseWritesAVerboseMsiLog()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Success, m.Patch("--install --nogui --verbose"));

                // --verbose must leave exactly one MSI_*.log in the update temp folder; Single
                // fails if there are none or several.
                string log = File.ReadAllText(Directory.GetFiles(Path.Combine(m.Root, "tmp", "torneTecInstallerUpdate"), "MSI_*.log").Single());
                Assert.Contains("verbose", log);
                Assert.Contains("Applying patch", log);
                Assert.Contains("Adding REINSTALL property. Its value is 'ALL'", log);
            }
        }

        /// <summary>
        /// After the patch and after its removal the reg-free manifest collector runs (through the product's DSPInstExec)
        /// and CustomInstall.bat runs with the installation's properties exported (DS_ prefixed).
        /// </summary>
        [Fact]
        public void PostInstallStepsRunAfterThePatchAndAfterItsRemoval()
        {
            using (var m = new Machine())
            {
                // Two files that the follow-up steps write into the Tools folder, which seeding
                // with --tools creates.
                string code = Path.Combine(m.Root, "product0", "Tools", "code.txt"), log = Path.Combine(m.Root, "product0", "Tools", "RegFreeApplicationManifestCollector.log");
                m.Seed(0, "23.1.0.0", "--tools");
                // The batch file writes DS_MAINPRODUCTCODE into code.txt in the folder that
                // DS_DSTOOLSDIR names, so the file's content shows that the variables were
                // exported.
                File.WriteAllText(Path.Combine(m.Payload, "CustomInstall.bat"), "@echo off\r\necho %DS_MAINPRODUCTCODE%> \"%DS_DSTOOLSDIR%\\code.txt\"\r\n");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Success, m.Patch("", gui: true));

                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(0)));
                Assert.Equal(Machine.Main(0), File.ReadAllText(code).Trim());
                Assert.Contains("RFAMCCFG.dat", File.ReadAllText(log));
                // Deleting both files lets the checks after uninstall show that the steps ran
                // again.
                File.Delete(code);
                File.Delete(log);

                Assert.Equal(Machine.Success, m.Uninstall("--uninstall --nogui"));

                Assert.Empty(m.Patches(Machine.Msi(0)));
                Assert.Equal(Machine.Main(0), File.ReadAllText(code).Trim());
                Assert.Contains("RFAMCCFG.dat", File.ReadAllText(log));
            }
        }

        /// <summary>A failing follow-up step fails the run after the patch was applied.</summary>
        [Theory]
        [InlineData(true, "@echo off", "No dSPInstExec installed")]
        [InlineData(false, "exit /b 3", "Can't execute post action")]
        public void AFailingPostInstallStepFailsTheRun(bool withoutDspInstExec, string script, string logged)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0", "--tools");
                // There are two ways to fail: DSPInstExec.exe is removed, so the manifest
                // collector can't run through it, or CustomInstall.bat exits with 3.
                if (withoutDspInstExec)
                {
                    File.Delete(Path.Combine(m.Root, "product0", "Tools", "DSPInstExec.exe"));
                }
                File.WriteAllText(Path.Combine(m.Payload, "CustomInstall.bat"), script + "\r\n");
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Failure, m.Patch("--install --nogui"));

                // The patch stays recorded as applied although the exit code reports failure,
                // because the failing step comes after it.
                Assert.Equal(new[] { Msp }, m.Patches(Machine.Msi(0)));
                Assert.Contains(logged, m.Log);
            }
        }

        /// <summary>The version range of a sub-patch: MinVersion &lt;= v &lt; MaxVersion; outside it nothing is compatible.</summary>
        [Theory]
        [InlineData("23.0.9.0")]
        [InlineData("23.2.0.0")]
        public void ProductOutsideTheVersionRangeIsRefused(string version)
        {
            using (var m = new Machine())
            {
                m.Seed(0, version);
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Refused, m.Patch("--install --nogui"));

                Assert.Empty(m.Patches(Machine.Msi(0)));
                Assert.False(m.ArpKey(PatchKey(0)));
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void PreReleaseMismatchIsRefused(bool productPreRelease, bool patchPreRelease)
        {
            using (var m = new Machine())
            {
                // Product and patch differ in their pre-release flag, in one direction per case.
                m.Seed(0, "23.1.0.0", productPreRelease ? "--prerelease" : "");
                m.Build(patchPreRelease, m.SubPatch("23.1.0.0", "23.2.0.0", Msp, 0));

                Assert.Equal(Machine.Refused, m.Patch("--install --nogui"));

                Assert.Empty(m.Patches(Machine.Msi(0)));
            }
        }

        [Fact]
        public void TheSubPatchOfTheInstalledVersionIsApplied()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.5.0");
                m.Build(false, m.SubPatch("23.1.0.0", "23.1.5.0", Msp, 0), m.SubPatch("23.1.5.0", "23.2.0.0", Msp2, 0));

                Assert.Equal(Machine.Success, m.Patch("--install --nogui"));

                Assert.Equal(new[] { Msp2 }, m.Patches(Machine.Msi(0)));
            }
        }
    }
}
