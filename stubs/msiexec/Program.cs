// Stand-in for msiexec.exe, the Windows Installer command line (Linux has none). It installs,
// repairs and removes packages in the msi.dll stand-in's store (stubs/msi/msi.c, folder
// MSI_STANDIN_STORE) through that library's MsiInstallProductW, MsiReinstallProductW and
// MsiConfigureProductExW. Options: /i <package>, /x <package|product code>, /f[modes] <package|product code>,
// /l[modes] <log file> (a '*' or 'v' in the modes logs verbosely), /quiet, /qn, /norestart, NAME=value ...
// The product code of a package is read from its Property table with msitools (msiinfo export).
// Exit code: the Windows Installer result (0 success, 1605 unknown product, 1619 package not found, 1639 bad command line).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MsiExecStandIn
{
    internal static class Program
    {
        private const uint ERROR_INVALID_COMMAND_LINE = 1639;
        private const uint ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
        private const int INSTALLSTATE_ABSENT = 2;
        private const int INSTALLLEVEL_DEFAULT = 0;
        private const uint INSTALLLOGMODE_ALL = 0x3FFF;
        private const uint INSTALLLOGMODE_VERBOSE = 0x1000;

        [DllImport("msi.dll", EntryPoint = "MsiInstallProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiInstallProduct(string packagePath, string commandLine);

        [DllImport("msi.dll", EntryPoint = "MsiConfigureProductExW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiConfigureProductEx(string product, int installLevel, int installState, string commandLine);

        [DllImport("msi.dll", EntryPoint = "MsiReinstallProductW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiReinstallProduct(string product, uint reinstallMode);

        [DllImport("msi.dll", EntryPoint = "MsiEnableLogW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiEnableLog(uint logMode, string logFile, uint attributes);

        private static int Main(string[] args)
        {
            string action = null, target = null, repairModes = null;
            var properties = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string lower = a.ToLowerInvariant();
                if ((lower == "/i" || lower == "/x" || lower.StartsWith("/f")) && i + 1 < args.Length)
                {
                    action = lower.Substring(0, 2);
                    repairModes = lower.Substring(2);
                    target = args[++i].Trim('"');
                }
                else if (lower.StartsWith("/l") && i + 1 < args.Length)
                {
                    string modes = lower.Substring(2);
                    // Here the letters do not choose which message kinds are logged, as they do in
                    // msiexec (i, w, e and the like): every kind in INSTALLLOGMODE_ALL is logged,
                    // and apart from '+' for appending only v and x are looked at.
                    uint mode = INSTALLLOGMODE_ALL | (modes.Contains("v") || modes.Contains("x") ? INSTALLLOGMODE_VERBOSE : 0);
                    MsiEnableLog(mode, args[++i].Trim('"'), modes.Contains("+") ? 1u : 0u);
                }
                else if (lower == "/quiet" || lower == "/norestart" || lower.StartsWith("/q") || lower == "/passive")
                {
                    // no user interface here in any case
                }
                else if (a.Contains("="))
                {
                    properties.Add(a);
                }
                else
                {
                    // msiexec shows its help in a window on an unknown option; this prints one
                    // line and returns the same code.
                    Console.Error.WriteLine("msiexec stand-in: unknown option " + a);
                    return (int)ERROR_INVALID_COMMAND_LINE;
                }
            }
            if (action == null)
            {
                Console.Error.WriteLine("usage: msiexec /i <package> | /x <package|product code> | /f[modes] <package|product code> [/l*v <log>] [/quiet] [/norestart] [NAME=value ...]");
                return (int)ERROR_INVALID_COMMAND_LINE;
            }
            string commandLine = string.Join(" ", properties);
            string package = target.Replace('\\', '/');
            if (action == "/i")
            {
                return (int)MsiInstallProduct(package, commandLine);
            }
            string productCode = target;
            if (!target.StartsWith("{"))
            {
                if (!File.Exists(package))
                {
                    return (int)ERROR_INSTALL_PACKAGE_OPEN_FAILED;
                }
                productCode = ProductCode(package);
            }
            if (action == "/x")
            {
                return (int)MsiConfigureProductEx(productCode, INSTALLLEVEL_DEFAULT, INSTALLSTATE_ABSENT, commandLine);
            }
            uint reinstallMode = 0;
            foreach (char c in repairModes)
            {
                int bit = " poecdamusv".IndexOf(c);
                if (bit > 0)
                {
                    reinstallMode |= 1u << bit;
                }
            }
            return (int)MsiReinstallProduct(productCode, reinstallMode);
        }

        private static string ProductCode(string package)
        {
            var psi = new ProcessStartInfo("msiinfo", "export \"" + package + "\" Property")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                string row = p.StandardOutput.ReadToEnd().Split('\n').FirstOrDefault(l => l.StartsWith("ProductCode\t"));
                p.WaitForExit();
                return row?.Split('\t')[1].Trim() ?? "";
            }
        }
    }
}
