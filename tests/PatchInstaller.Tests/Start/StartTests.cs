using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace torneTec.SetupGen.PatchInstaller.Tests.Start
{
    /// <summary>
    /// Runs the program's entry point in an application domain of its own (its state is static) and answers the
    /// usage window the way a user would. Mono may crash when a domain starts while other tests run, so these run alone.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class StartTests
    {
        [CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
        public class Alone
        {
        }

        [Fact]
        public void HelpShowsTheUsageWithTheOptions()
        {
            var (exitCode, usage) = RunAndCloseUsage("--help");

            Assert.Equal(0, exitCode);
            foreach (string option in new[] { "--install", "--uninstall", "--nogui", "--noreboot", "--verbose", "--version", "--ignorependingreboot", "--help" })
            {
                Assert.Contains(option, usage);
            }
        }

        [Fact]
        public void RejectedOptionShowsTheUsageAndFails()
        {
            var (exitCode, usage) = RunAndCloseUsage("/install");

            Assert.Equal(1603, exitCode);
            Assert.Contains("--install", usage);
        }

        [Fact]
        public void NoGuiWithoutACommandShowsTheUsageAndFails()
        {
            var (exitCode, usage) = RunAndCloseUsage("--nogui");

            Assert.Equal(1603, exitCode);
            Assert.Contains("Usage:", usage);
        }

        private static (int, string) RunAndCloseUsage(params string[] args)
        {
            string directory = Path.GetDirectoryName(new Uri(typeof(StartTests).Assembly.CodeBase).LocalPath);
            AppDomain domain = AppDomain.CreateDomain("PatchInstaller.exe", null, new AppDomainSetup { ApplicationBase = directory });
            try
            {
                var watcher = (UsageWatcher)domain.CreateInstanceAndUnwrap(typeof(UsageWatcher).Assembly.FullName, typeof(UsageWatcher).FullName);
                watcher.Start();
                int exitCode = domain.ExecuteAssembly(Path.Combine(directory, "PatchInstaller.exe"), args);
                return (exitCode, watcher.Text);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Waits in the program's domain for the usage window, keeps its text and closes it with its button.
        /// </summary>
        public class UsageWatcher : MarshalByRefObject
        {
            public string Text { get; private set; }

            public void Start()
            {
                new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            foreach (Form form in Application.OpenForms)
                            {
                                // Found by name: the program's assembly is loaded in this domain only once it runs.
                                if (form.GetType().Name == "TornetecLastMinuteInfoDialog" && form.Visible && form.IsHandleCreated)
                                {
                                    form.Invoke((Action)(() =>
                                    {
                                        Text = ((RichTextBox)form.GetType().GetField("richTextBoxInfo").GetValue(form)).Text;
                                        ((Button)form.GetType().GetField("btnCancel").GetValue(form)).PerformClick();
                                    }));
                                    return;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The window is still being built (or the form list changed): look again.
                        }

                        Thread.Sleep(100);
                    }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
