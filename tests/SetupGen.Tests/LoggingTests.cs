/*
 * Checks where the logging classes put their messages: the console, a tab-separated text file and
 * an XML file. It covers the shared Logger instance, separate LoggerNonSingleton instances, the
 * ArchiveLogger and the PackageDB version line. Each test calls NLog's LogManager.Flush before
 * reading the outputs, since targets may hold messages back until then. It then resets the logger
 * with TestEnv.ResetLogger, so no configuration carries over to the next test. Tests that capture
 * the console restore the real Console.Out in a finally block, even when Init throws.
 */
using System;
using System.IO;
using System.Linq;
using LogManager = NLog.LogManager;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PackageDB;
using Xunit;

namespace SetupGen.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggerNonSingleton_WritesToConsoleTextFileAndXmlFile()
        {
            string dir = TestEnv.NewDir();
            string file = Path.Combine(dir, "setup.log"), xml = Path.Combine(dir, "setup.xml");
            TextWriter stdout = Console.Out;
            var console = new StringWriter();
            Console.SetOut(console);
            try
            {
                var logger = new LoggerNonSingleton();
                // The mode All, with both a text file and an XML file, lets one message be checked
                // in every output.
                logger.Init(LoggerNonSingleton.Modes.All, file, "Setup", xml);
                logger.LogInfoMessage(7, "copying files");
                logger.LogDebugMessage("hidden below Info");
                LogManager.Flush();
            }
            finally
            {
                Console.SetOut(stdout);
                TestEnv.ResetLogger();
            }

            // On the console the logger name comes first, then the message id, then the text.
            Assert.Contains("Setup 7 copying files", console.ToString());
            string line = File.ReadAllLines(file).Single();
            // The first field is skipped. The rest are id, level, message and a trailing empty
            // field, so each line ends with a tab.
            Assert.Equal(new[] { "7", "Info", "copying files", "" }, line.Split('\t').Skip(1));
            Assert.Contains("copying files", File.ReadAllText(xml));
            // The debug message appears in none of the outputs, because Init without a level
            // filters below Info.
            Assert.DoesNotContain("hidden", File.ReadAllText(file) + File.ReadAllText(xml) + console);
        }

        [Fact]
        public void Logger_FileAndXmlFileModeWritesBothFiles()
        {
            string dir = TestEnv.NewDir();
            string file = Path.Combine(dir, "a.log"), xml = Path.Combine(dir, "a.xml");
            try
            {
                Logger.Instance.Init(Logger.Modes.File | Logger.Modes.XmlFile, file, "T", xml);
                Logger.Instance.LogInfoMessage("to both");
                LogManager.Flush();
                Assert.Contains("to both", File.ReadAllText(file));
                Assert.True(File.Exists(xml), "no XML log");
                Assert.Contains("to both", File.ReadAllText(xml));
            }
            finally
            {
                TestEnv.ResetLogger();
            }
        }

        [Fact]
        public void Logger_SetLogLevelKeepsConsoleAndFileLoggingBeforeTheXmlRule()
        {
            string dir = TestEnv.NewDir();
            string file = Path.Combine(dir, "a.log"), xml = Path.Combine(dir, "a.xml");
            TextWriter stdout = Console.Out;
            var console = new StringWriter();
            Console.SetOut(console);
            try
            {
                Logger.Instance.Init(Logger.Modes.All, file, "T", xml, LoggingLevel.Info);
                // Only the console and file rules are changed. The asserts show both still take
                // Info messages after the level drops to Debug.
                Logger.Instance.SetLogLevel(Logger.Modes.Console | Logger.Modes.File, LoggingLevel.Debug);
                Logger.Instance.LogInfoMessage("after the change");
                LogManager.Flush();
            }
            finally
            {
                Console.SetOut(stdout);
                TestEnv.ResetLogger();
            }

            Assert.Contains("after the change", console.ToString());
            Assert.Contains("after the change", File.ReadAllText(file));
        }

        [Fact]
        public void Logger_SecondRedirectReportsTheFileOfTheFirst()
        {
            string dir = TestEnv.NewDir();
            string a = Path.Combine(dir, "a.log"), b = Path.Combine(dir, "b.log"), c = Path.Combine(dir, "c.log");
            try
            {
                Logger.Instance.Init(Logger.Modes.File, a, "T");
                Logger.Instance.SetNewLoggingFile(b);
                Logger.Instance.SetNewLoggingFile(c);
                LogManager.Flush();
                // The second redirect's note names b, the file set by the first redirect, as its
                // source and not the file from Init.
                Assert.Contains("Logging was redirected from file <" + b + "> to <" + c + ">.", File.ReadAllText(c));
            }
            finally
            {
                TestEnv.ResetLogger();
            }
        }

        [Fact]
        public void LoggerNonSingleton_WritesToTheRedirectedFile()
        {
            string dir = TestEnv.NewDir();
            string a = Path.Combine(dir, "a.log"), b = Path.Combine(dir, "b.log");
            try
            {
                var logger = new LoggerNonSingleton();
                logger.Init(LoggerNonSingleton.Modes.File, a, "Setup", null);
                logger.SetNewLoggingFile(b);
                logger.LogInfoMessage(1, "after");
                LogManager.Flush();
                Assert.True(File.Exists(b), "no redirected log");
                Assert.Contains("after", File.ReadAllText(b));
                // The message must go only to the new file. The old file either does not exist or
                // lacks it.
                Assert.False(File.Exists(a) && File.ReadAllText(a).Contains("after"));
            }
            finally
            {
                TestEnv.ResetLogger();
            }
        }

        [Fact]
        public void LoggerNonSingleton_TwoInstancesKeepTheirOwnFiles()
        {
            string dir = TestEnv.NewDir();
            string a = Path.Combine(dir, "a.log"), b = Path.Combine(dir, "b.log");
            using (var first = new LoggerNonSingleton())
            using (var second = new LoggerNonSingleton())
            {
                first.Init(LoggerNonSingleton.Modes.File, a, "First", null);
                second.Init(LoggerNonSingleton.Modes.File, b, "Second", null);
                first.LogInfoMessage("from first");
                second.LogInfoMessage("from second");
            }
            // The files are read only after both loggers are disposed at the end of the using
            // blocks.
            Assert.Contains("from first", File.ReadAllText(a));
            Assert.DoesNotContain("from first", File.ReadAllText(b));
        }

        [Fact]
        public void LoggerNonSingleton_FileModeNeedsAFileName()
        {
            var logger = new LoggerNonSingleton();
            Assert.Throws<ArgumentNullException>(() => logger.Init(LoggerNonSingleton.Modes.File, null, "Setup", null));
            // xUnit's Assert.Throws matches the exact type, so an empty XML name must throw
            // ArgumentException itself, not a subclass such as ArgumentNullException.
            Assert.Throws<ArgumentException>(() => logger.Init(LoggerNonSingleton.Modes.XmlFile, null, "Setup", ""));
        }

        [Fact]
        public void ArchiveLogger_WritesTabSeparatedEntriesAndArchivesLastWeeksFile()
        {
            string dir = TestEnv.NewDir();
            string file = Path.Combine(dir, "history.log");
            File.WriteAllText(file, "old entry" + Environment.NewLine);
            DateTime lastWeek = DateTime.Now.AddDays(-8);
            // Dating the file eight days back makes it old enough to be moved to an archive when
            // the logger first writes.
            File.SetCreationTime(file, lastWeek);
            File.SetLastWriteTime(file, lastWeek);

            // "{#}" is NLog's placeholder for the archive number, so the archived file matches the
            // "history.*.log" search below.
            var logger = new ArchiveLogger(file, Path.Combine(dir, "history.{#}.log"), "History");
            logger.LogInfoMessageWithCategory("patch installed", "Patch");
            // The asserts expect exactly one line in the file, so this empty message adds no line.
            logger.LogInfoMessage("");
            LogManager.Flush();
            logger.Dispose();

            string[] fields = File.ReadAllLines(file).Single().Split('\t');
            // With a category the first kept field is the category instead of an id, and the level
            // is written as "INFO".
            Assert.Equal(new[] { "Patch", "INFO", "patch installed", "" }, fields.Skip(1));
            string archive = Directory.GetFiles(dir, "history.*.log").Single();
            // The archive holds only the old content, and the live file starts fresh with the new
            // entry.
            Assert.Equal("old entry", File.ReadAllText(archive).Trim());
            TestEnv.ResetLogger();
        }

        [Fact]
        public void LogApplication_LogsTheAddInVersionsOfAPackageDb()
        {
            string dir = TestEnv.NewDir();
            string packageDb = Path.Combine(dir, "PackageDB.xml"), log = Path.Combine(dir, "app.log");
            // Writes a PackageDB whose two version fields the log line must repeat.
            PackageTree.SaveToArchive(new PackageTree("Product") { AddinAssemblyVersion = "2.1.0.0", AddinFileVersion = "2.1.7.3" }, packageDb);
            Logger.Instance.Init(Logger.Modes.File, log, "App");
            try
            {
                LogApplication.LogPackageDbCreationVersions(packageDb, Logger.Instance);
                LogManager.Flush();
                // The assembly version comes first, then a tab and the file version.
                Assert.Contains("PackageDB has been created with Add-in 2.1.0.0\tFile version: 2.1.7.3.", File.ReadAllText(log));
                // A missing PackageDB throws LoggingException instead of logging nothing.
                Assert.Throws<LoggingException>(() => LogApplication.LogPackageDbCreationVersions(Path.Combine(dir, "missing.xml"), Logger.Instance));
            }
            finally
            {
                TestEnv.ResetLogger();
            }
        }
    }
}
