using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace torneTec.SetupGen.PatchInstaller.Tests.EndToEnd
{
    /// <summary>
    /// A machine of the test's own (registry, MSI store, temp folder) on which products are seeded with the
    /// ProductSetup stand-in, a patch file is built with stubs/tools/build-patch.sh and the program runs as a child
    /// process from the patch's folder (Locks and AllowPatchInactiveSetup go into its description). The uninstaller
    /// folder lies under "\torneTec\Setup\{patch}" (Common Files is "" under Mono), so every machine uses a patch code
    /// of its own and removes that folder again.
    /// </summary>
    internal sealed class Machine : IDisposable
    {
        /// <summary>
        /// Exit codes as the host reports them (the low byte). A refused target (none compatible, several and none
        /// named) sets the error and the cancel flag (PatchInstaller.cs, --nogui branch); Main reports the cancel.
        /// </summary>
        public const int Success = 0, Failure = 1603 & 0xFF, Refused = 1602 & 0xFF;

        private static readonly string Bin = Path.GetDirectoryName(Path.GetDirectoryName(new Uri(typeof(Machine).Assembly.CodeBase).LocalPath));

        public readonly string Root = Path.Combine(Path.GetTempPath(), "e2e-" + Guid.NewGuid().ToString("N"));
        public readonly string PatchGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public readonly List<string> Dialogs = new List<string>();
        public string Locks = "";
        public bool AllowPatchInactiveSetup = true;

        public Machine()
        {
            foreach (string dir in new[] { "reg", "store", "tmp", "payload", "out" })
            {
                Directory.CreateDirectory(Path.Combine(Root, dir));
            }
        }

        public string Payload => Path.Combine(Root, "payload");

        public string Uninstaller => "/torneTec/Setup/" + PatchGuid + "/PatchInstaller";

        public string Log => File.ReadAllText(Path.Combine(Root, "tmp", "torneTecInstallerUpdate", "torneTecInstaller.log"));

        public static string Main(int i) => "{0A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4" + i + "}";

        public static string Msi(int i) => "{1A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4" + i + "}";

        /// <summary>The install folder of instance i in Windows form, as the program's --install takes a folder.</summary>
        public string Dir(int i) => (Root + "/product" + i).Replace('/', '\\');

        /// <summary>Seeds instance i of the product (ARP key Main(i), MSI product Msi(i)) in version v.</summary>
        public void Seed(int i, string version, params string[] options) => Seed(Main(i), Msi(i), Dir(i), version, options);

        /// <summary>Seeds a product (of any family) into dir; the Session Manager in 23.1.0.0 unless options name another version.</summary>
        public void Seed(string main, string msi, string dir, string version, params string[] options) =>
            Check(Run("mono", $"\"{Bin}/ProductSetup/ProductSetup.exe\" --product-code {main} --msi-product-code {msi} --version {version} --install-dir \"{dir}\" --session-manager-version 23.1.0.0 " + string.Join(" ", options), Root), "seed");

        /// <summary>A sub-patch for instances of versions [min, max) applying the .msp with code mspGuid to them.</summary>
        public string SubPatch(string min, string max, string mspGuid, params int[] instances)
        {
            string msp = mspGuid.Trim('{', '}') + ".msp";
            Check(Run("bash", $"\"{Tools()}/make-msp.sh\" \"{Payload}/{msp}\" \"{mspGuid}\" \"{string.Join(";", instances.Select(Msi))}\"", Root), "make-msp");
            return $@"<Patch>{string.Concat(instances.Select(i => $@"<MainProductCode MainProductCode=""{Main(i)}""/>"))}
  <MainProductVersion MinVersion=""{min}"" MaxVersion=""{max}""/>
  <Files><MsiPatchFile PatchGuid=""{mspGuid}"" FileName=""{msp}"">{string.Concat(instances.Select(i => $@"<ProductCode ProductCode=""{Msi(i)}""/>"))}</MsiPatchFile></Files></Patch>";
        }

        /// <summary>Writes PatchDescription.xml with the sub-patches given and builds out/Patch.exe.</summary>
        public void Build(bool preRelease, params string[] subPatches)
        {
            File.WriteAllText(Path.Combine(Payload, "PatchDescription.xml"), $@"<PatchDescription>
  <PatchVersion MainPatchGuid=""{PatchGuid}"" MainPatchVersion=""23.1.1.0"" InstallationInfoName=""Update 1"" Kind=""Patch"" AllowPatchInactiveSetup=""{AllowPatchInactiveSetup.ToString().ToLowerInvariant()}""/>
  <Arp Visible=""true"" DisplayName=""Product 23.1"" DisplayPostfix=""Update 1"" DisplayVersion=""23.1.1.0"" Publisher=""torneTec""/>
  <SetupInfo PreRelease=""{preRelease.ToString().ToLowerInvariant()}"" CreationTimeStamp=""""/>
  <Locks>{Locks}</Locks>{string.Concat(subPatches)}
</PatchDescription>");
            Check(Run("bash", $"\"{Tools()}/build-patch.sh\" \"{Payload}\" \"{Root}/out\"", Root), "build-patch");
        }

        /// <summary>Builds a global resource setup GRSetups/Win10/name.msi into the payload.</summary>
        public void GlobalResource(string name, string productCode)
        {
            Directory.CreateDirectory(Path.Combine(Payload, "GRSetups", "Win10"));
            Check(Run("bash", $"\"{Tools()}/make-msi.sh\" \"{Payload}/GRSetups/Win10/{name}.msi\" \"{productCode}\" 1.0.0.0 {name}", Root), "make-msi");
        }

        /// <summary>Runs the patch file with the arguments given; with gui, answers every dialog with Next, Install or OK.</summary>
        public int Patch(string args, bool gui = false) => Program(Path.Combine(Root, "out", "Patch.exe"), args, gui);

        /// <summary>Runs the uninstaller the install left in the uninstaller folder.</summary>
        public int Uninstall(string args, bool gui = false) => Program(Uninstaller + "/MergedPatchInstaller.exe", args, gui);

        public int Program(string exe, string args, bool gui) => Run("mono", $"\"{exe}\" {args}", Path.GetDirectoryName(exe), gui);

        /// <summary>The patch codes applied to MSI product code in the store.</summary>
        public string[] Patches(string code)
        {
            string dir = Path.Combine(Root, "store", code, "patches");
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.ini").Select(Path.GetFileNameWithoutExtension).ToArray() : new string[0];
        }

        public bool Installed(string code) => File.Exists(Path.Combine(Root, "store", code, "product.ini"));

        /// <summary>Whether HKLM\...\Uninstall\key exists (Mono keeps sub-key names lower-case).</summary>
        public bool ArpKey(string key) => Directory.Exists(Path.Combine(Root, "reg", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", key.ToLowerInvariant()));

        public void Dispose()
        {
            Directory.Delete(Root, true);
            foreach (string dir in new[] { "/torneTec/Setup/" + PatchGuid, "/usr/share/torneTec/" + PatchGuid })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>Notes the windows of the process and clicks its Next, Install or OK button, until it ends.</summary>
        private void Answer(Process process)
        {
            string last = null;
            while (!process.WaitForExit(700))
            {
                string[] names = Output($"search --onlyvisible --pid {process.Id} --name . getwindowname %@").Split('\n');
                lock (Dialogs)
                {
                    Dialogs.AddRange(names.Where(n => n.Length > 0 && !Dialogs.Contains(n)));
                }
                // Clicks only once the windows read the same in two polls, so a dialog's texts are noted before it goes.
                if (string.Join("\n", names) != last)
                {
                    last = string.Join("\n", names);
                    continue;
                }
                string button = Output($"search --onlyvisible --pid {process.Id} --name \"^(&Next >|&Install|OK)$\"").Split('\n')[0];
                if (button.Length > 0)
                {
                    Output($"mousemove --window {button} 5 5 click 1");
                }
            }
        }

        private static string Output(string xdotoolArgs)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", xdotoolArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        private int Run(string file, string args, string dir, bool gui = false)
        {
            var start = new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            start.EnvironmentVariables["MSI_STANDIN_STORE"] = Path.Combine(Root, "store");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["BIN"] = Bin;
            start.EnvironmentVariables["ComSpec"] = Path.Combine(Bin, "cmd", "cmd.exe");
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEndAsync();
                Task clicker = gui ? Task.Run(() => Answer(process)) : Task.CompletedTask;
                if (!process.WaitForExit(60000) || !clicker.Wait(5000))
                {
                    process.Kill();
                    throw new TimeoutException(file + " " + args + " did not end");
                }
                return process.ExitCode;
            }
        }

        private static string Tools([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../stubs/tools"));

        private static void Check(int exitCode, string step)
        {
            if (exitCode != 0)
            {
                throw new InvalidOperationException(step + " failed: " + exitCode);
            }
        }

        /// <summary>Sets, or with null removes, a string value of HKLM\...\Uninstall\key in the registry's files.</summary>
        public void SetArpValue(string key, string name, string value)
        {
            string file = Path.Combine(Root, "reg", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", key.ToLowerInvariant(), "values.xml");
            var values = System.Xml.Linq.XDocument.Load(file);
            values.Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Remove();
            values.Root.Add(value == null ? null : new System.Xml.Linq.XElement("value", new System.Xml.Linq.XAttribute("name", name), new System.Xml.Linq.XAttribute("type", "string"), value));
            values.Save(file);
        }
    }
}
