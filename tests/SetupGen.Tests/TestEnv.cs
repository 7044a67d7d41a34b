using System;
using System.IO;
using torneTec.SetupGen.Logging;
using Xunit;

// NLog has one process-wide configuration, and the registry one store: run the tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupGen.Tests
{
    /// <summary>
    /// A temp folder of the test run, a registry of its own (Mono) and an initialised Logger.
    /// </summary>
    internal static class TestEnv
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "SetupGen.Tests." + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            ResetLogger();
        }

        /// <summary>Points the Logger (and NLog) back to the run's log file.</summary>
        internal static void ResetLogger()
        {
            Logger.Instance.Init(Logger.Modes.File, Path.Combine(Root, "setupgen.log"), "SetupGen.Tests");
        }

        /// <summary>A new empty folder under the run's temp folder.</summary>
        internal static string NewDir()
        {
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
