// Stand-in for RegFreeApplicationManifestCollector.exe, the product's own tool in its Tools folder (put there by
// ProductSetup --tools) that rebuilds the reg-free application manifests from a config file. On
// "-configfile <file>" it reads the file and writes RegFreeApplicationManifestCollector.log beside itself, naming the
// file and each of its lines. Exit code 0, or 1 with a message when the option or the file is missing.
using System;
using System.IO;
using System.Linq;

namespace RegFreeApplicationManifestCollectorStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string file = args.Length == 2 && args[0] == "-configfile" ? args[1] : null;
            if (file == null || !File.Exists(file))
            {
                Console.Error.WriteLine("RegFreeApplicationManifestCollector stand-in: no config file (-configfile <file>): " + file);
                return 1;
            }
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegFreeApplicationManifestCollector.log");
            File.WriteAllLines(log, new[] { "Config file: " + file }.Concat(File.ReadAllLines(file)));
            return 0;
        }
    }
}
