// Stand-in for the product's own setup (its bootstrapper installs the product's MSI and writes the main ARP entry).
// It seeds an installed product instance for the patch installer, with mono, MONO_REGISTRY_PATH and MSI_STANDIN_STORE set:
//   ProductSetup.exe --product-code {GUID} --version 23.1.0.0 --install-dir DIR [--msi-product-code {GUID}]
//     [--display-name NAME] [--inactive] [--prerelease] [--creation-timestamp TS] [--product UniqueName=Version ...]
//     [--extension UniqueName:Kind=Version ...] [--session-manager-version V] [--tools]
// It writes
//  - DIR/Setup/<name>.msi, a real package (msitools' msibuild) with ProductCode (--msi-product-code, default
//    --product-code), ProductVersion, ProductName and CreationTimestamp, installed into the msi.dll stand-in's store
//    with MsiInstallProductW (so VersionString and LocalPackage answer from there);
//  - the main ARP entry HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\<product code> through the project's
//    ArpMainEntry (torneTecCreated listing the MSI product code, DisplayName, DisplayVersion, InstallLocation=DIR (in
//    Windows form when DIR is given so, e.g. "\tmp\m\product": the program's --install takes no value starting with '/'),
//    UninstallString naming DIR/Setup/BootStrapper.exe, InstallProperties with DSTOOLSDIR, InactiveInstance
//    with --inactive, PreRelease, CreationTimestamp);
//  - DIR/Setup/BootStrapper.exe (an empty placeholder) and DIR/Setup/SetupInfo.xml with PreRelease "1"/"0" (as the
//    patch installer reads it) and the products and extensions given;
//  - with --tools: the product's Tools programs DIR/Tools/DSPInstExec.exe and RegFreeApplicationManifestCollector.exe
//    (the stand-ins of stubs/ProductTools) and the collector's config file DIR/InstallationSet/Info/RFAMCCFG.dat;
//  - with --session-manager-version V: the Session Manager's MSI product {D71E17C0-D641-4A0F-9AA3-2DFD600CB15D}, version V.
// Exit code 0, or 1 with the reason on stderr.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Logging;

namespace ProductSetupStandIn
{
    internal static class Program
    {
        private const string SessionManagerProductCode = "{D71E17C0-D641-4A0F-9AA3-2DFD600CB15D}";

        [DllImport("msi.dll", EntryPoint = "MsiInstallProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiInstallProduct(string packagePath, string commandLine);

        private static int Main(string[] args)
        {
            try
            {
                var single = new Dictionary<string, string>();
                var flags = new HashSet<string>();
                var products = new List<string>();
                var extensions = new List<string>();
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--inactive":
                        case "--prerelease":
                        case "--tools":
                            flags.Add(args[i]);
                            break;
                        case "--product":
                            products.Add(args[++i]);
                            break;
                        case "--extension":
                            extensions.Add(args[++i]);
                            break;
                        default:
                            if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                            {
                                throw new ArgumentException("unknown option " + args[i]);
                            }
                            single[args[i]] = args[++i];
                            break;
                    }
                }
                string Need(string o) => single.TryGetValue(o, out string v) ? v : throw new ArgumentException("missing " + o);
                string productCode = new Guid(Need("--product-code")).ToString("B").ToUpperInvariant();
                string msiProductCode = single.TryGetValue("--msi-product-code", out string m) ? new Guid(m).ToString("B").ToUpperInvariant() : productCode;
                string version = Need("--version");
                string dir = Path.GetFullPath(Need("--install-dir").Replace('\\', '/'));
                string name = single.TryGetValue("--display-name", out string n) ? n : "torneTec Product " + version;
                string timestamp = single.TryGetValue("--creation-timestamp", out string ts) ? ts : "";
                bool preRelease = flags.Contains("--prerelease");

                Directory.CreateDirectory(Path.GetTempPath());
                Logger.Instance.Init(Logger.Modes.File, Path.Combine(Path.GetTempPath(), "ProductSetup.log"), "ProductSetup");

                string setupDir = Path.Combine(dir, "Setup");
                Directory.CreateDirectory(setupDir);
                Directory.CreateDirectory(Path.Combine(dir, "Tools"));
                if (flags.Contains("--tools"))
                {
                    foreach (string tool in new[] { "DSPInstExec.exe", "RegFreeApplicationManifestCollector.exe" })
                    {
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool), Path.Combine(dir, "Tools", tool), true);
                    }
                    Directory.CreateDirectory(Path.Combine(dir, "InstallationSet", "Info"));
                    File.WriteAllLines(Path.Combine(dir, "InstallationSet", "Info", "RFAMCCFG.dat"), new[] { @"Bin\Product.exe", @"Bin\Product.Tools.dll" });
                }

                // the product's package, installed into the store
                var properties = new List<string>();
                if (timestamp.Length > 0)
                {
                    properties.Add("CreationTimestamp\t" + timestamp);
                }
                string package = Path.Combine(setupDir, "Product.msi");
                BuildPackage(package, msiProductCode, version, name, properties);
                Install(package);

                // BootStrapper.exe and SetupInfo.xml
                string bootstrapper = Path.Combine(setupDir, "BootStrapper.exe");
                File.WriteAllBytes(bootstrapper, new byte[0]);
                var setupInfo = new XElement("SetupInfo",
                    new XAttribute("PreRelease", preRelease ? "1" : "0"),
                    new XAttribute("CreationTimeStamp", timestamp),
                    products.Select(p => new XElement("Product",
                        new XAttribute("UniqueName", p.Split('=')[0]),
                        new XAttribute("DisplayName", p.Split('=')[0]),
                        new XAttribute("Version", p.Split('=')[1]),
                        extensions.Where(e => e.Split(':')[0] == p.Split('=')[0]).Select(e => new XElement("Extension",
                            new XAttribute("Kind", e.Split(':')[1].Split('=')[0]),
                            new XAttribute("Version", e.Split('=')[1]),
                            new XAttribute("IssueId", ""),
                            new XAttribute("HotfixLevel", "0"))))));
                setupInfo.Save(Path.Combine(setupDir, "SetupInfo.xml"));

                // the main ARP entry, written by the project's own ArpMainEntry
                // a folder given in Windows form ("\tmp\m\product", which MONO_IOMAP=all maps) is registered in that form,
                // so it can be named on the program's command line, where a leading '/' reads as an option
                string winDir = Need("--install-dir").Contains("\\") ? dir.Replace('/', '\\') : dir;
                Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall").Close();
                var values = new Dictionary<string, string>
                {
                    ["DisplayName"] = name,
                    ["DisplayVersion"] = version,
                    ["InstallLocation"] = winDir,
                    ["Publisher"] = "torneTec",
                    ["MAINPRODUCTCODE"] = productCode,
                    ["InstallProperties"] = "MAINPRODUCTCODE=\"" + productCode + "\" DSTARGETDIR=\"" + winDir + "\" DSTOOLSDIR=\"" + winDir + "\\Tools\"",
                    ["PreRelease"] = preRelease ? "1" : "0",
                    ["CreationTimestamp"] = timestamp,
                };
                if (flags.Contains("--inactive"))
                {
                    values["InactiveInstance"] = "1";
                }
                new ArpMainEntry(productCode, values, new[] { msiProductCode }).WriteArpEntryToRegistry(bootstrapper);

                if (single.TryGetValue("--session-manager-version", out string smVersion))
                {
                    string smPackage = Path.Combine(Path.GetTempPath(), "SessionManager-" + Guid.NewGuid().ToString("N") + ".msi");
                    BuildPackage(smPackage, SessionManagerProductCode, smVersion, "torneTec Session Manager", new List<string>());
                    Install(smPackage);
                    File.Delete(smPackage);
                }
                Console.WriteLine("Seeded " + productCode + " (" + version + ") in " + dir);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ProductSetup: " + e.Message);
                return 1;
            }
        }

        private static void Install(string package)
        {
            uint res = MsiInstallProduct(package, "ALLUSERS=1");
            if (res != 0)
            {
                throw new InvalidOperationException("installing " + package + " into the MSI store failed: " + res);
            }
        }

        /// <summary>
        /// A real .msi with a Property table, built by msitools' msibuild.
        /// </summary>
        private static void BuildPackage(string package, string code, string version, string name, List<string> extraRows)
        {
            string idt = Path.Combine(Path.GetTempPath(), "Property-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(idt);
            var rows = new List<string> { "Property\tValue", "s72\tl0", "Property\tProperty",
                "ProductCode\t" + code, "ProductVersion\t" + version, "ProductName\t" + name, "Manufacturer\ttorneTec" };
            rows.AddRange(extraRows);
            File.WriteAllText(Path.Combine(idt, "Property.idt"), string.Join("\n", rows) + "\n");
            File.Delete(package);
            Run("msibuild", "\"" + package + "\" -i \"" + Path.Combine(idt, "Property.idt") + "\"");
            Run("msibuild", "\"" + package + "\" -s \"" + name + "\" torneTec \"x64;1033\" \"" + Guid.NewGuid().ToString("B").ToUpperInvariant() + "\"");
            Directory.Delete(idt, true);
        }

        private static void Run(string file, string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(file + " " + arguments + " failed: " + p.ExitCode);
                }
            }
        }
    }
}
