using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using torneTec.SetupGen.PatchInstaller.Tests.EndToEnd;
using Xunit;

namespace torneTec.SetupGen.PatchInstaller.Tests.SessionManager
{
    /// <summary>
    /// The jobs of the active-set check and the patch locks, end to end through the program on the stand-ins.
    /// </summary>
    public class SessionManagerTests
    {
        /// <summary>
        /// This GUID is the second setup seeded by SeedLockLayout. Trimmed of its braces, it is the
        /// SetupGuid of the NotInstalled setup lock.
        /// </summary>
        private const string Other = "{7B1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C50}";

        /// <summary>
        /// This is the main GUID of instance 0 without braces, the form the SetupGuid attributes in
        /// Locks use.
        /// </summary>
        private static readonly string Family = Machine.Main(0).Trim('{', '}');

        // Locks of the grouped test: the set seeded by SeedLockLayout passes the ones without "!" in their message.
        private static readonly string[] Locks =
        {
            $@"Level=""Setup"" Action=""Installed"" SetupGuid=""{Family}"" Version=""0"" Message=""setup installed""",
            $@"Level=""Setup"" Action=""NotInstalled"" SetupGuid=""{Other.Trim('{', '}')}"" Version=""0"" Message=""other setup installed!""",
            $@"Level=""Setup"" Action=""ExactVersion"" SetupGuid=""{Family}"" Version=""0"" Message=""unknown action!""",
            $@"Level=""Product"" Action=""Installed"" UniqueName=""Core"" SetupGuid=""{Family}"" Version=""0"" Message=""product installed""",
            $@"Level=""Product"" Action=""NotInstalled"" UniqueName=""Other"" SetupGuid=""{Family}"" Version=""0"" Message=""product of another setup!""",
            $@"Level=""Product"" Action=""ExactVersion"" UniqueName=""Aux"" SetupGuid=""{Family}"" Version=""23.1.2.0"" Message=""extension exact""",
            $@"Level=""Product"" Action=""LSVersion"" UniqueName=""Tool"" SetupGuid=""{Family}"" Version=""23.1"" Message=""extension at least""",
            $@"Level=""Product"" Action=""MSVersion"" UniqueName=""Docs"" SetupGuid=""{Family}"" Version=""23.1.0.0"" Message=""extension newer than allowed!""",
            $@"Level=""Patch"" Action=""Installed"" SetupGuid=""{Family}"" Version=""23.1.2.0"" Message=""patch installed""",
            $@"Level=""Patch"" Action=""NotInstalled"" SetupGuid=""{Family}"" Version=""23.1.2.0"" Message=""patch installed already!""",
            $@"Level=""Patch"" Action=""NotExactVersion"" SetupGuid=""{Family}"" Version=""23.1.2.0"" Message=""patch exact!""",
            $@"Level=""Patch"" Action=""LSVersion"" SetupGuid=""{Family}"" Version=""23.1.3.0"" Message=""patch older than needed!""",
            $@"Level=""Patch"" Action=""MSVersion"" SetupGuid=""{Family}"" Version=""23.2.0.0"" Message=""patch not newer""",
            @"Level=""All"" Action=""Custom"" Binary=""Locks/CustomLock.dll"" Execute=""Allow"" Message=""custom""",
        };

        [Fact]
        public void PatchReachesOnlyTheActiveSetAndListsTheInactiveOne()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                // The second instance is seeded as inactive. Build targets both instances 0 and 1,
                // yet only MSI 0 receives the patch, and the log names instance 1's directory.
                m.Seed(1, "23.1.0.0", "--inactive");
                Build(m, "", 0, 1);

                Assert.Equal(0, Install(m));
                Assert.Equal(new[] { m.PatchGuid }, m.Patches(Machine.Msi(0)));
                Assert.Empty(m.Patches(Machine.Msi(1)));
                // Regex.Escape is needed because the directory path holds characters such as
                // backslashes and dots that regex would otherwise read as syntax.
                Assert.Matches("belongs to an inactive installation set and cannot be updated:\\s*\"" + Regex.Escape(m.Dir(1)) + "\"", m.Log);
            }
        }

        [Theory]
        [InlineData("24.3.0.0", 0)]
        [InlineData("23.1.0.0", Machine.Refused)]
        public void SessionManagerMinimumVersionLock(string installedVersion, int exitCode)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0", "--session-manager-version", installedVersion);
                Build(m, @"<Lock UniqueName=""SessionManager"" Version=""24.2"" Level=""Product"" Action=""MSVersion""/>", 0);

                // The exit code also picks the rest of the expectations. With 0, the patch is
                // registered and no message is logged; otherwise the opposite holds.
                Assert.Equal(exitCode, Install(m));
                Assert.Equal(exitCode == 0, m.Patches(Machine.Msi(0)).Any());
                Assert.Equal(exitCode != 0, m.Log.Contains("At least version 24.2 of torneTec Installation Manager must be installed."));
            }
        }

        [Fact]
        public void LocksThatHoldAllowTheInstall()
        {
            using (var m = SeedLockLayout())
            {
                // Each unmarked lock is wrapped as <Lock .../>, and the results are joined into
                // one string for Build.
                Build(m, string.Concat(Locks.Where(l => !l.Contains("!")).Select(l => "<Lock " + l + "/>")), 0);

                Assert.Equal(0, Install(m));
                Assert.NotEmpty(m.Patches(Machine.Msi(0)));
            }
        }

        [Theory]
        [InlineData("Allow", 0)]
        [InlineData("Refuse", Machine.Failure)]
        public void CustomLockFromThePatchDecides(string method, int exitCode)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                WriteCustomLock(m);
                // Execute names a static method of the compiled plugin: Allow returns true and
                // Refuse returns false. Both add "answered by the lock", which the log shows after
                // ":" + method + ":".
                Build(m, $@"<Lock Level=""All"" Action=""Custom"" Binary=""Locks/CustomLock.dll"" Execute=""{method}"" Message=""Refused by the custom lock""/>", 0);

                Assert.Equal(exitCode, Install(m));
                Assert.Equal(exitCode == 0, m.Patches(Machine.Msi(0)).Any());
                Assert.Contains(":" + method + ": answered by the lock", m.Log);
                // The "- " prefix marks a line of the refusal list, so the message shows there
                // only when the lock refuses.
                Assert.Equal(exitCode != 0, m.Log.Contains("- Refused by the custom lock"));
            }
        }

        /// <summary>The uninstall of a patch without AllowPatchInactiveSetup from a set that is active, and from one made inactive since.</summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, Machine.Refused)]
        public void UninstallChecksTheActiveSet(bool inactive, int exitCode)
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                Build(m, "", 0);
                Assert.Equal(0, Install(m));
                if (inactive)
                {
                    // The set is marked inactive only after the install. Uninstall is then
                    // refused, the log says the set is not active, and the patch stays on MSI 0.
                    m.SetArpValue(Machine.Main(0), "InactiveInstance", "1");
                }

                Assert.Equal(exitCode, m.Uninstall("--uninstall --nogui"));
                Assert.Equal(!inactive, m.Log.Contains("Installation set is active or inactive installation set can be modified."));
                Assert.Equal(inactive, m.Log.Contains("is not active"));
                Assert.Equal(inactive, m.Patches(Machine.Msi(0)).Any());
            }
        }

        /// <summary>
        /// Each LevelAction once and an action the level does not know: the refusal lists exactly the locks that fail.
        /// </summary>
        [Fact]
        public void LockRulesRefuseAsEachRuleSays()
        {
            using (var m = SeedLockLayout())
            {
                Build(m, string.Concat(Locks.Select(l => "<Lock " + l + "/>")), 0);

                Assert.Equal(Machine.Failure, Install(m));
                // Only the text from the last "Reason:" onward is taken. Each "- " line in it is
                // the message of one failing lock.
                string reason = m.Log.Substring(m.Log.LastIndexOf("Reason:"));
                // The comparison keeps order, so the failures must come in the same order as the
                // Locks table. With Multiline, $ matches before \n, so TrimEnd strips a trailing
                // \r.
                Assert.Equal(
                    Locks.Where(l => l.Contains("!")).Select(l => Regex.Match(l, @"Message=""([^""]*)""").Groups[1].Value),
                    Regex.Matches(reason, @"^- (.*)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value.TrimEnd()));
                // This is the Setup-level lock with ExactVersion, marked "unknown action!".
                // Besides its refusal line, it also logs that the action is not allowed at that
                // level.
                Assert.Contains("Action: ExactVersion not allowed in Level: Setup", m.Log);
                Assert.Empty(m.Patches(Machine.Msi(0)));
            }
        }

        /// <summary>
        /// The target set (four products, each with a hotfix 23.1.2.0), another instance of it (whose newer hotfix the
        /// rules must not see) and another setup.
        /// </summary>
        private static Machine SeedLockLayout()
        {
            var m = new Machine();
            // Instance 0 gets four products, each with a Hotfix extension at 23.1.2.0.
            m.Seed(0, "23.1.0.0",
                "--product", "Core=23.1.0.0", "--product", "Aux=23.1.0.0", "--product", "Tool=23.1.0.0", "--product", "Docs=23.1.0.0",
                "--extension", "Core:Hotfix=23.1.2.0", "--extension", "Aux:Hotfix=23.1.2.0", "--extension", "Tool:Hotfix=23.1.2.0", "--extension", "Docs:Hotfix=23.1.2.0");
            // Instance 1 is inactive and holds only Core, whose hotfix is at 23.3.0.0.
            m.Seed(1, "23.1.0.0", "--inactive", "--product", "Core=23.1.0.0", "--extension", "Core:Hotfix=23.3.0.0");
            m.Seed(Other, "{7C1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C50}", m.Root + "/other", "5.0.0.0", "--product", "Other=5.0.0.0");
            WriteCustomLock(m);
            return m;
        }

        /// <summary>Builds the patch (without AllowPatchInactiveSetup) for the instances given, with the locks given.</summary>
        private static void Build(Machine m, string locks, params int[] instances)
        {
            m.Locks = locks;
            m.AllowPatchInactiveSetup = false;
            // The patch's own code is m.PatchGuid, which the tests then look for among the patches
            // of MSI 0.
            m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", m.PatchGuid, instances));
        }

        private static int Install(Machine m) => m.Patch("--install --nogui");

        /// <summary>
        /// A custom lock DLL in the patch payload, compiled now: CustomLockPlugin.Plugin with Allow and Refuse.
        /// </summary>
        private static void WriteCustomLock(Machine m)
        {
            // This path under the payload matches the Binary attribute "Locks/CustomLock.dll" that
            // the custom locks use.
            string dll = Path.Combine(m.Payload, "Locks", "CustomLock.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            // CSharpCodeProvider compiles the source straight to the DLL. Both methods have the
            // same shape: a ref List<string> of messages and a bool answer.
            CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = dll }, @"
                namespace CustomLockPlugin {
                  public static class Plugin {
                    public static bool Allow(ref System.Collections.Generic.List<string> m) { m.Add(""answered by the lock""); return true; }
                    public static bool Refuse(ref System.Collections.Generic.List<string> m) { m.Add(""answered by the lock""); return false; }
                  }
                }");
            // Compile errors fail the test here, instead of turning up later as a lock that cannot
            // be loaded.
            Assert.Empty(result.Errors);
        }
    }
}
