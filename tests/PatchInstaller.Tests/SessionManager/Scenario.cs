using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.PatchInstaller.Tests.SessionManager
{
    /// <summary>
    /// A machine of the test's own: registry, MSI store and temp folder in a fresh folder; products seeded with the
    /// ProductSetup stand-in, a patch built with stubs/tools, the program run as a child process (under the tests' Xvfb).
    /// </summary>
    internal sealed class Scenario : IDisposable
    {
        public const string Family = "0A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C40", Msi = "1A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4";

        private static readonly string Bin = Path.GetDirectoryName(Path.GetDirectoryName(new Uri(typeof(Scenario).Assembly.CodeBase).LocalPath));

        public readonly string Root = Path.Combine(Path.GetTempPath(), "sm-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>The patch's code (also its .msp's): the uninstaller folder is "/torneTec/Setup/{code}" on this host.</summary>
        public readonly string PatchGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();

        public Scenario()
        {
            foreach (string dir in new[] { "reg", "store", "tmp", "payload", "out" })
            {
                Directory.CreateDirectory(Path.Combine(Root, dir));
            }
        }

        /// <summary>What the last command wrote to stderr.</summary>
        public string Output { get; private set; }

        public string Log => File.ReadAllText(Path.Combine(Root, "tmp", "torneTecInstallerUpdate", "torneTecInstaller.log"));

        public static string Code(char instance) => "{" + Family.Substring(0, 35) + instance + "}";

        public string InstallDir(char instance) => Path.Combine(Root, Code(instance));

        /// <summary>Seeds instance <paramref name="instance"/> (0-F) of the product family, version 23.1.0.0.</summary>
        public void Seed(char instance, params string[] options) =>
            SeedProduct(Code(instance), "{" + Msi + instance + "}", new[] { "--version", "23.1.0.0" }.Concat(options).ToArray());

        /// <summary>Seeds a product with the ProductSetup stand-in into a folder named after its code.</summary>
        public void SeedProduct(string productCode, string msiProductCode, params string[] options)
        {
            string args = $"\"{Bin}/ProductSetup/ProductSetup.exe\" --product-code {productCode} --msi-product-code {msiProductCode} --install-dir \"{Root}/{productCode}\" " + string.Join(" ", options);
            Assert(Run("mono", args, Root) == 0, "seed failed: " + Output);
        }

        /// <summary>Builds Patch.exe (without AllowPatchInactiveSetup) for the seeded instances given, with the locks given.</summary>
        public void BuildPatch(string locks, params char[] instances)
        {
            string payload = Path.Combine(Root, "payload");
            File.WriteAllText(Path.Combine(payload, "PatchDescription.xml"), $@"<PatchDescription>
  <PatchVersion MainPatchGuid=""{PatchGuid}"" MainPatchVersion=""23.1.1.0"" InstallationInfoName=""Update 1"" Kind=""Patch"" AllowPatchInactiveSetup=""false""/>
  <Arp Visible=""true"" DisplayName=""Product 23.1"" DisplayPostfix=""Update 1"" DisplayVersion=""23.1.1.0"" Publisher=""torneTec"" Comments=""""/>
  <SetupInfo PreRelease=""false"" CreationTimeStamp=""""/>
  <Locks>{locks}</Locks>
  <Patch>
    {string.Concat(instances.Select(i => $@"<MainProductCode MainProductCode=""{Code(i)}""/>"))}
    <MainProductVersion MinVersion=""23.1.0.0"" MaxVersion=""23.2.0.0""/>
    <Files><MsiPatchFile PatchGuid=""{PatchGuid}"" FileName=""Update.msp"">
      {string.Concat(instances.Select(i => $@"<ProductCode ProductCode=""{{{Msi}{i}}}""/>"))}
    </MsiPatchFile></Files>
  </Patch>
</PatchDescription>");
            string tools = Tools();
            string targets = string.Join(";", instances.Select(i => "{" + Msi + i + "}"));
            Assert(Run("bash", $"\"{tools}/make-msp.sh\" \"{payload}/Update.msp\" \"{PatchGuid}\" \"{targets}\"", Root) == 0, "make-msp failed: " + Output);
            Assert(Run("bash", $"\"{tools}/build-patch.sh\" \"{payload}\" \"{Root}/out\"", Root) == 0, "build-patch failed: " + Output);
        }

        /// <summary>Runs the patch with --install --nogui; the exit code as the host reports it (low byte).</summary>
        public int Install() => Run("mono", "Patch.exe --install --nogui", Path.Combine(Root, "out"));

        /// <summary>Runs the uninstaller that the install registered (the patch ARP entry's UninstallString) with --nogui.</summary>
        public int Uninstall()
        {
            string exe = Directory.GetFiles(Path.Combine(Root, "reg"), "values.xml", SearchOption.AllDirectories)
                .Select(f => Regex.Match(File.ReadAllText(f), @">([^<>]*MergedPatchInstaller\.exe)")).First(m => m.Success).Groups[1].Value;
            return Run("mono", $"\"{exe}\" --uninstall --nogui", Path.GetDirectoryName(exe));
        }

        /// <summary>The patch codes applied to instance <paramref name="instance"/> in the MSI store.</summary>
        public string[] AppliedPatches(char instance)
        {
            string dir = Path.Combine(Root, "store", "{" + Msi + instance + "}", "patches");
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.ini").Select(Path.GetFileNameWithoutExtension).ToArray() : new string[0];
        }

        public void Dispose()
        {
            foreach (string dir in new[] { Root, "/torneTec/Setup/" + PatchGuid, "/usr/share/torneTec/" + PatchGuid }.Where(Directory.Exists))
            {
                Directory.Delete(dir, true);
            }
        }

        private int Run(string file, string args, string dir)
        {
            var start = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            start.EnvironmentVariables["MSI_STANDIN_STORE"] = Path.Combine(Root, "store");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["BIN"] = Bin;
            using (Process process = Process.Start(start))
            {
                var output = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                Assert(process.WaitForExit(60000), file + " " + args + " did not end");
                Output = output.Result;
                return process.ExitCode;
            }
        }

        private static string Tools([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../stubs/tools"));

        private static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
