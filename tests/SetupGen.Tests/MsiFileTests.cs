/*
 * The tests build real MSI databases with outside tools: msibuild, and make-msi.sh under
 * stubs/tools run through bash. They then read and write them through MsiFile,
 * MsInstallerConnector, BinariesTableAccess and MsiFeatureStore. BuildMsi serialises a two-package
 * tree into a CT_BS_Binaries row and imports IDT files for four tables. The first test checks what
 * MsiFile reads back from it. The second checks the errors for a null path, a missing file, wrong
 * column types, a missing table and a missing row. The third edits a File table through
 * ModifyTable and checks the feature size worked out by SQL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.PackageDB;
using Database = WindowsInstaller.Database;
using Record = WindowsInstaller.Record;
using Xunit;

namespace SetupGen.Tests
{
    public class MsiFileTests
    {
        /// <summary>
        /// The top-level feature's key is "_" + AppGuid as 32 uppercase hex digits + "1000".
        /// FeatureGuids yields only AppGuid, not Extras, whose key has another form.
        /// </summary>
        private static readonly Guid AppGuid = new Guid("0123456789abcdef0123456789abcdef");

        /// <summary>
        /// Builds a real .msi with msitools' msibuild: Property, CustomAction, Feature and CT_BS_Binaries
        /// (the gzipped package trees and a binary row) tables.
        /// </summary>
        private static string BuildMsi(out PackageTree tree)
        {
            tree = new PackageTree("Reduced");
            Package app = tree.NewTopLevelPackage("App", true, false, null, "Application", "", "", AppGuid, null, null, null, null, null);
            app.NewChildPackage("Core", true, false, false, "Core", "", null, Guid.NewGuid(), null, null, null, null, null, null);
            string dir = TestEnv.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "CT_BS_Binaries"));
            // The serialised tree becomes the ReducedPackageDB row's binary file, and its byte
            // count fills the Length column.
            byte[] reduced = PackageTree.SerializePackageTree(tree);
            File.WriteAllBytes(Path.Combine(dir, "CT_BS_Binaries", "reduced.bin"), reduced);
            // The Dialogs row holds four bytes, including 0x80 and 0xff. GetActionDbData must
            // return them unchanged.
            File.WriteAllBytes(Path.Combine(dir, "CT_BS_Binaries", "dialogs.bin"), new byte[] { 0, 1, 0x80, 0xff });
            string id = "_" + AppGuid.ToString("N").ToUpperInvariant() + "1000";
            // Each IDT text gives, line by line, the column names, then the column types, then the
            // table name followed by its key columns, and then one tab-separated row per line. A
            // v0 column names a file inside a folder called after the table, which is why
            // reduced.bin and dialogs.bin sit in CT_BS_Binaries.
            var tables = new[]
            {
                ("Property", "Property\tValue\ns72\tl0\nProperty\tProperty\nProductCode\t{11111111-2222-3333-4444-555555555555}\n"),
                ("CustomAction", "Action\tType\tSource\tTarget\tExtendedType\ns72\ti2\tS72\tS255\tI4\nCustomAction\tAction\nSetDirINSTALLDIR\t51\tINSTALLDIR\t[ProgramFilesFolder]App\t\n"),
                ("Feature", "Feature\tFeature_Parent\tTitle\tDescription\tDisplay\tLevel\tDirectory_\tAttributes\ns38\tS38\tL64\tL255\tI2\ti2\tS72\ti2\nFeature\tFeature\n"
                    + id + "\t\tApplication\tThe application\t1\t1\t\t0\nExtras\t" + id + "\tExtras\t\t2\t3\t\t0\n"),
                ("CT_BS_Binaries", "Name\tValue\tLength\ns255\tv0\ti4\nCT_BS_Binaries\tName\nReducedPackageDB\treduced.bin\t" + reduced.Length + "\nDialogs\tdialogs.bin\t4\n"),
            };
            string msi = Path.Combine(dir, "package.msi");
            // msibuild takes the .msi path first and then one -i per IDT file. The working
            // directory is dir, so the CT_BS_Binaries folder is found from there.
            var args = new StringBuilder("\"" + msi + "\"");
            foreach (var (name, idt) in tables)
            {
                File.WriteAllText(Path.Combine(dir, name + ".idt"), idt);
                args.Append(" -i \"" + Path.Combine(dir, name + ".idt") + "\"");
            }
            using (Process build = Process.Start(new ProcessStartInfo("msibuild", args.ToString()) { UseShellExecute = false, WorkingDirectory = dir }))
            {
                build.WaitForExit();
                // A non-zero exit from msibuild fails the test before any read is tried.
                Assert.Equal(0, build.ExitCode);
            }
            return msi;
        }

        [Fact]
        public void MsiFile_ReadsTheBinaryTableTheFeatureStoreAndTheProperties()
        {
            string path = BuildMsi(out PackageTree tree);
            using (var msi = new MsiFile(path))
            {
                Assert.Equal(new byte[] { 0, 1, 0x80, 0xff }, msi.GetActionDbData());
                // The CT_BS_Binaries table has no PackageDB row, so this read returns null.
                Assert.Null(msi.GetPackageDbData());

                MsiFeatureStore features = msi.MsiFeatures;
                // The feature store's tree is named "FeatureStore_" plus the file name, not
                // "Reduced". Its packages, App and Core, come from the ReducedPackageDB row.
                Assert.Equal("FeatureStore_package.msi", features.PackageTree.Name);
                Assert.Equal(new[] { "App", "Core" }, features.PackageTree.Packages.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal(new[] { AppGuid }, features.FeatureGuids);
                MsiFeature app = features.GetFeatureByGuid(AppGuid);
                Assert.Equal("Application", app.Title);
                Assert.Equal("", app.Feature_Parent);
                // Extras keeps the Level 3 given in its Feature row.
                Assert.Equal(3, features.GetFeatureByID("Extras").Level);

                Assert.Equal("{11111111-2222-3333-4444-555555555555}", msi.MsiPropertyStore.Properties["ProductCode"]);
                // INSTALLDIR is not in the Property table. It comes from the type-51 action
                // SetDirINSTALLDIR, with its target still unresolved.
                Assert.Equal("[ProgramFilesFolder]App", msi.MsiPropertyStore.SpecialProperties["INSTALLDIR"]);
            }
        }

        [Fact]
        public void MsiFile_RefusesAMissingFileAndATableOfAnotherFormat()
        {
            Assert.Throws<ArgumentNullException>(() => new MsiFile(null));
            // A null path throws ArgumentNullException, while a path to a file that does not exist
            // throws MsiAccessException.
            Assert.Throws<MsiAccessException>(() => new MsiFile(Path.Combine(TestEnv.Root, "none.msi")));

            string path = BuildMsi(out PackageTree _);
            using (var connector = new MsInstallerConnector(new FileInfo(path)))
            {
                // Property's Value column is declared i2 here, against l0 in the database, so the
                // format check throws. A table that is absent throws MsiTableNotFoundException
                // instead.
                var wrongTypes = new MsInstallerDbTableDefinition("Property", 2, new[] { "Property", "Value" }, new[] { "i2", "l0" });
                Assert.Throws<MsiAccessException>(() => connector.VerifyTableFormat(wrongTypes));
                var missing = new MsInstallerDbTableDefinition("Nothing", 1, new[] { "A" }, new[] { "s72" });
                Assert.Throws<MsiTableNotFoundException>(() => connector.VerifyTableFormat(missing));
                Assert.Null(BinariesTableAccess.GetBinaryData(connector, "NoSuchRow"));
            }
        }

        [Fact]
        public void MsInstallerConnector_WritesATableWhoseFilesGiveTheFeatureSize()
        {
            string msi = Path.Combine(TestEnv.NewDir(), "product.msi");
            // The script gets the .msi path, a product code, a version and a name. In the
            // interpolated string, {{ and }} give single braces.
            using (Process make = Process.Start(new ProcessStartInfo("bash", $"\"{Tools()}/make-msi.sh\" \"{msi}\" {{22222222-2222-3333-4444-555555555555}} 1.0.0.0 Product") { UseShellExecute = false }))
            {
                make.WaitForExit();
                Assert.Equal(0, make.ExitCode);
            }
            string feature = "_" + AppGuid.ToString("N").ToUpperInvariant() + "1000";
            var fileTable = new MsInstallerDbTableDefinition("File", 3, new[] { "File", "Component_", "FileSize" }, new[] { "s72", "s72", "i4" });
            // This connector is opened with true. The edits made through it are read back later by
            // a fresh connector opened without that argument.
            using (var connector = new MsInstallerConnector(new FileInfo(msi), true))
            {
                Database db = connector.MsInstallerDatabase;
                db.OpenView("CREATE TABLE `File` (`File` CHAR(72) NOT NULL, `Component_` CHAR(72) NOT NULL, `FileSize` LONG NOT NULL PRIMARY KEY `File`)").Execute(null);
                db.OpenView("CREATE TABLE `FeatureComponents` (`Feature_` CHAR(38) NOT NULL, `Component_` CHAR(72) NOT NULL PRIMARY KEY `Feature_`, `Component_`)").Execute(null);
                db.OpenView("INSERT INTO `FeatureComponents` (`Feature_`, `Component_`) VALUES ('" + feature + "', 'Core')").Execute(null);
                foreach (string row in new[] { "'a.dll', 'Core', 100", "'b.dll', 'Core', 1", "'c.dll', 'Other', 7" })
                {
                    db.OpenView("INSERT INTO `File` (`File`, `Component_`, `FileSize`) VALUES (" + row + ")").Execute(null);
                }
                // The one-field record fills the ? in the query, so only a.dll and b.dll, whose
                // component is Core, reach the callback.
                Record core = connector.Installer.CreateRecord(1);
                core[1] = "Core";
                // The callback sets FileSize to 250 on each row, then deletes a.dll, updates b.dll
                // and leaves any other row alone. Returning true goes on to the next row.
                connector.ModifyTable(fileTable, "SELECT * FROM `File` WHERE `Component_` = ?", core, (Record r, out MsInstallerConnector.ViewModifyAction action) =>
                {
                    r.set_IntegerData(3, 250);
                    action = r[1] == "a.dll" ? MsInstallerConnector.ViewModifyAction.msiViewModifyDelete
                        : r[1] == "b.dll" ? MsInstallerConnector.ViewModifyAction.msiViewModifyUpdate : MsInstallerConnector.ViewModifyAction.msiViewModifyNone;
                    return true;
                });
            }

            var rows = new List<string>();
            using (var connector = new MsInstallerConnector(new FileInfo(msi)))
            {
                connector.ReadTable(fileTable, "SELECT * FROM `File`", null, r => { rows.Add(r[1] + " " + r[2] + " " + r.get_IntegerData(3)); return true; });
            }
            // a.dll is gone, b.dll carries the new size 250, and c.dll, never selected, keeps its
            // 7.
            Assert.Equal(new[] { "b.dll Core 250", "c.dll Other 7" }, rows.OrderBy(r => r));
            // Core is the only component linked to the feature. After the edit it holds just b.dll
            // at 250, while c.dll's 7 belongs to Other, and the feature's size is 250.
            Assert.Equal(250, MsiFeatureStore.GetFeatureSizesBySql(msi, new[] { feature })[feature]);
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time. The tools folder is two
        /// levels up from it, under stubs/tools.
        /// </summary>
        private static string Tools([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../stubs/tools"));
    }
}
