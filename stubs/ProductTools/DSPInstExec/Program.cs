// Stand-in for DSPInstExec.exe, the product's own program starter in its Tools folder (put there by
// ProductSetup --tools). "/xns "<program>" <arguments>" starts the program (its path in Windows form is read with
// slashes) with the arguments, waits for it and returns its exit code; 1 with a message for another command line.
using System;
using System.Diagnostics;
using System.Linq;

namespace DSPInstExecStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("/xns", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("DSPInstExec stand-in: usage: DSPInstExec /xns \"<program>\" <arguments>");
                return 1;
            }
            // each quoted: Mono reads a backslash outside quotes as an escape
            string arguments = string.Join(" ", args.Skip(2).Select(a => "\"" + a + "\""));
            using (Process program = Process.Start(new ProcessStartInfo(args[1].Replace('\\', '/'), arguments) { UseShellExecute = false }))
            {
                program.WaitForExit();
                return program.ExitCode;
            }
        }
    }
}
