/*
 * Two runs install a sub-patch through Machine and check the result. The first gives one sub-patch
 * two .msp files, A then B, installs and uninstalls, then reads the MSI logs to check that the
 * files were applied as A, B and removed as B, A. The second clears the main ARP entry's
 * DisplayName and expects the install to fail while the .msp stays registered on the product.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace torneTec.SetupGen.PatchInstaller.Tests.EndToEnd
{
    /// <summary>
    /// The order in which an uninstall removes a sub-patch's .msp files, and the result of an install whose patch ARP
    /// entry cannot be written, end to end through the patch file on the stand-ins.
    /// </summary>
    public class PatchOutcomeTests
    {
        private const string MspA = "{2A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4A}", MspB = "{2A1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4B}";

        [Fact]
        public void UninstallRemovesTheMspFilesInReverseOrder()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                // The greedy pattern cuts out the whole MsiPatchFile element of a second
                // sub-patch, and that element is then put before </Files> of the first, so one
                // sub-patch lists A and then B.
                string fileB = Regex.Match(m.SubPatch("23.1.0.0", "23.2.0.0", MspB, 0), "<MsiPatchFile.*</MsiPatchFile>").Value;
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", MspA, 0).Replace("</Files>", fileB + "</Files>"));
                Assert.Equal(Machine.Success, m.Patch("--install --nogui"));

                Assert.Equal(Machine.Success, m.Uninstall("--uninstall --nogui"));

                // The log files are sorted by name before they are joined, so the text has a fixed
                // order for the matches below.
                string log = string.Concat(Directory.GetFiles(Path.Combine(m.Root, "tmp", "torneTecInstallerUpdate"), "MSI_*.log").OrderBy(f => f).Select(File.ReadAllText));
                // Codes keeps the matches in log order. Applying gives A, B and removal gives the
                // reverse, B, A.
                Assert.Equal(new[] { MspA, MspB }, Codes(log, @"Applying patch .* \((\{.*?\})\) to product"));
                Assert.Equal(new[] { MspB, MspA }, Codes(log, @"Removed patch (\{.*?\})"));
            }
        }

        [Fact]
        public void InstallWhoseArpEntryCannotBeWrittenFails()
        {
            using (var m = new Machine())
            {
                m.Seed(0, "23.1.0.0");
                m.SetArpValue(Machine.Main(0), "DisplayName", null);
                m.Build(false, m.SubPatch("23.1.0.0", "23.2.0.0", MspA, 0));

                Assert.Equal(Machine.Failure, m.Patch("--install --nogui"));

                Assert.Equal(new[] { MspA }, m.Patches(Machine.Msi(0)));
                Assert.False(m.ArpKey(Machine.Main(0) + "23.1.1.0"));
                Assert.Contains("Could not create the ARP patch entry", m.Log);
            }
        }

        /// <summary>
        /// The lazy `.*?` stops at the first closing brace, so group 1 holds exactly one braced
        /// code.
        /// </summary>
        private static string[] Codes(string log, string pattern) => Regex.Matches(log, pattern).Cast<Match>().Select(r => r.Groups[1].Value).ToArray();
    }
}
