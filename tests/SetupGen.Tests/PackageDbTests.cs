/*
 * Exercises the package database through xUnit facts that each build a small PackageTree, most of
 * them through NewProductTree. Each then checks the tree through Relations, which flattens a
 * package's child and setup relations into one comparable string. The facts cover gzip and file
 * round trips, copying and merging trees, the read-only view, dollar expansion, the relation-kind
 * rules, cycle checks and topological sort. Every fact builds its own tree, so only the TestEnv
 * temp folder is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.SetupGen.PackageDB;
using Xunit;

namespace SetupGen.Tests
{
    public class PackageDbTests
    {
        /// <summary>App requires Core, offers Docs, forbids Legacy and runs the setup Redist.</summary>
        private static PackageTree NewProductTree(string name)
        {
            var tree = new PackageTree(name);
            Package app = tree.NewTopLevelPackage("App", true, false, null, "Application", "The application", "", Guid.NewGuid(),
                new[] { "LIC-APP" }, true, false, false, true);
            // The three flags after the name give the relation kind, so Core is required, Docs
            // optional and Legacy forbidden. "OS=Win" becomes the dependency expression of the App
            // to Core relation, as the round trip checks.
            app.NewChildPackage("Core", true, false, false, "Core", "Core files", null, Guid.NewGuid(), null, false, true, true, null, "OS=Win");
            app.NewChildPackage("Docs", false, true, false, "Docs", "Manuals", null, Guid.NewGuid(), null, null, null, null, null, null);
            app.NewChildPackage("Legacy", false, false, true, "Legacy", "Old parts", null, Guid.NewGuid(), null, null, null, null, null, null);
            app.NewSetupRelation("Redist");
            return tree;
        }

        private static string Relations(Package package)
        {
            // Prints each child as name plus R, O or F for the set flags, then the setup names
            // after " | ", e.g. "Core:R Docs:O Legacy:F | Redist". With no setups the string ends
            // in "| ", as in "Runtime_x64:R | ".
            return string.Join(" ", package.RelatedChilds.Select(r => r.DestinationPackage.Name + ":" + (r.IsRequired ? "R" : "") + (r.IsOptional ? "O" : "") + (r.IsForbidden ? "F" : "")))
                + " | " + string.Join(" ", package.RelatedSetups.Select(s => s.DestinationPackage));
        }

        [Fact]
        public void PackageTree_IsSavedAndLoadedBackAsGZipAndAsXmlFile()
        {
            PackageTree tree = NewProductTree("Product");
            tree.AddinAssemblyVersion = "2.1.0.0";
            tree.AddinFileVersion = "2.1.7.3";
            tree.MemberRevision = "42";
            byte[] stored = PackageTree.SerializePackageTree(tree);
            // 0x1f 0x8b is the gzip magic number, so the serialised tree must be gzip-compressed.
            Assert.Equal(new byte[] { 0x1f, 0x8b }, stored.Take(2));
            string file = Path.Combine(TestEnv.NewDir(), "PackageDB.xml");
            PackageTree.SaveToArchive(tree, file);

            // Both load paths, from bytes and from the file, must pass the same assertions.
            foreach (PackageTree loaded in new[] { PackageTree.DeSerializePackageTree(stored), PackageTree.LoadFromArchive(file) })
            {
                // The lower-case "core" must still resolve to Core, so the indexer is expected to
                // match names regardless of case.
                Package app = loaded["App"], core = loaded["core"];
                Assert.Equal("Core:R Docs:O Legacy:F | Redist", Relations(app));
                Assert.Equal(tree["App"].GUID, app.GUID);
                Assert.Equal(new[] { "LIC-APP" }, app.LicenseInformation);
                Assert.Equal("Core files", core.UIDescription);
                Assert.Equal(true, core.Shared);
                Assert.Equal("OS=Win", loaded.GetRelation(app, core).UseDependencyExpression);
                Assert.Equal(new[] { "App" }, loaded.TopLevelPackages.Select(p => p.Name));
                Assert.Equal("2.1.0.0 2.1.7.3 42", loaded.AddinAssemblyVersion + " " + loaded.AddinFileVersion + " " + loaded.MemberRevision);
            }
        }

        [Fact]
        public void PackageTree_IsCopiedAndMergedIntoAnotherTree()
        {
            PackageTree source = NewProductTree("Source");
            PackageTree copy = new PackageTree(source, "Copy");
            Assert.Equal("Copy", copy.Name);
            Assert.Equal(Relations(source["App"]), Relations(copy["App"]));
            Assert.NotSame(source["Core"], copy["Core"]);

            var target = new PackageTree("Target");
            Package app = target.NewTopLevelPackage("App", true, false, null);
            app.NewChildPackage("Core", true, false, false, null);
            app.NewChildPackage("Tools", false, true, false, null);
            // Merging keeps the existing Core and Tools, skips the duplicate Core, appends Docs
            // and Legacy after them and adds the Redist setup. Docs keeps the GUID it had in the
            // source.
            target.CopyPackagesRecursively(source["App"], app);
            Assert.Equal("Core:R Tools:O Docs:O Legacy:F | Redist", Relations(app));
            Assert.Equal(source["Docs"].GUID, target["Docs"].GUID);
            // A destination package that does not belong to the tree the call is made on must
            // raise ArgumentException.
            Assert.Throws<ArgumentException>(() => target.CopyPackagesRecursively(app, source["App"]));
        }

        [Fact]
        public void PackageTreeReadonly_ShowsEachRelationOfATopLevelPackageOnce()
        {
            // The read-only wrapper must list the top-level package's single parent relation and
            // its one setup without duplicates.
            PackageReadonly app = new PackageTreeReadonly(NewProductTree("Readonly")).TopLevelPackages.Single();
            Assert.Equal(1, app.RelatedParents.Count);
            Assert.Equal(new[] { "Redist" }, app.RelatedSetups.Select(s => s.DestinationPackage));
        }

        [Fact]
        public void ExpandPackageTree_ReplacesDollarByTheInheritedExpansionId()
        {
            var tree = new PackageTree("Platforms");
            // "x64" is Platform64's expansion id, which replaces the $ in descendant names.
            Package x64 = tree.NewTopLevelPackage("Platform64", true, false, null, "64 bit", "", "x64", Guid.NewGuid(), null, null, null, null, null);
            Package runtime = x64.NewChildPackage("Runtime_$", true, false, false, "Runtime", "", null, Guid.NewGuid(), null, null, null, null, null, "OS=Win");
            runtime.NewChildPackage("Common", true, false, false, "Common", "", null, Guid.NewGuid(), null, null, null, null, null, null);

            PackageTree expanded = PackageTree.ExpandPackageTree(tree);
            // Only the $ name changes, so the expanded tree still holds three packages.
            Assert.Equal(new[] { "Common", "Platform64", "Runtime_x64" }, expanded.Packages.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("Runtime_x64:R | ", Relations(expanded["Platform64"]));
            Assert.Equal("OS=Win", expanded["Platform64"].RelatedChilds.Single().UseDependencyExpression);
            Assert.NotNull(expanded.GetRelation(expanded["Runtime_x64"], expanded["Common"]));
            // Packages whose names are unchanged keep their GUID, while a renamed package gets a
            // new one.
            Assert.Equal(tree["Common"].GUID, expanded["Common"].GUID);
            Assert.NotEqual(runtime.GUID, expanded["Runtime_x64"].GUID);
            // An empty result means the expansion test finds nothing to report for this tree.
            Assert.Empty(PackageTree.TestExpandPackageTree(tree));
        }

        [Fact]
        public void Relations_AllowRequiredOptionalOrForbiddenAlone()
        {
            PackageTree tree = NewProductTree("Kinds");
            Package app = tree["App"];
            // Exactly one of required, optional and forbidden must be set, so both two flags and
            // none are refused.
            Assert.Throws<ArgumentException>(() => app.NewChildPackage("Both", true, false, true, null));
            Assert.Throws<ArgumentException>(() => app.NewChildPackage("None", false, false, false, null));
            PackageRelation docs = tree.GetRelation(app, tree["Docs"]);
            // Clearing Docs' only flag would leave no kind, so it throws. Setting IsRequired first
            // and then clearing IsOptional succeeds, so the order of the two steps matters.
            Assert.Throws<ArgumentException>(() => docs.IsOptional = false);
            docs.IsRequired = true;
            docs.IsOptional = false;
            // Forbidden cannot join an already set required flag.
            Assert.Throws<ArgumentException>(() => docs.IsForbidden = true);
            // App already has Legacy as a child, so a second relation to it throws even with other
            // flags.
            Assert.Throws<RelationAlreadyExistsException>(() => app.NewChildRelation(tree["Legacy"], true, false, false, null));
        }

        [Fact]
        public void Cycles_AreRefusedDirectlyAndReportedThroughTheTree()
        {
            PackageTree tree = NewProductTree("Cycles");
            Package app = tree["App"], core = tree["Core"];
            // A self relation is refused when it is created, before any cycle check runs.
            Assert.Throws<NoLoopAllowedException>(() => core.NewChildRelation(core, true, false, false, null));

            var loops = new List<string>();
            tree.CheckForCycles((from, to, path) => loops.Add(from.Name + "->" + to.Name));
            Assert.Empty(loops);
            // Core to App closes the loop App, Core, App. It is accepted at creation and only
            // reported by CheckForCycles, which adds to the same list that the first check left
            // empty.
            core.NewChildRelation(app, true, false, false, null);
            tree.CheckForCycles((from, to, path) => loops.Add(from.Name + "->" + to.Name));
            Assert.NotEmpty(loops);
        }

        [Fact]
        public void TopologicalSort_PutsEveryPackageBeforeItsSuccessors()
        {
            var tree = new PackageTree("Diamond");
            Package a = tree.NewTopLevelPackage("A", true, false, null);
            Package b = a.NewChildPackage("B", true, false, false, null);
            Package c = a.NewChildPackage("C", false, true, false, null);
            Package d = b.NewChildPackage("D", true, false, false, null);
            c.NewChildRelation(d, true, false, false, null);
            // "Missing" names no package, and the last two asserts confirm that no such package
            // exists.
            a.NewSetupRelation("Missing");
            b.NewSetupRelation("RedistB");

            // Entries are keyed by sort position, so ordering by key gives the sequence. The
            // null-conditional keeps a null Value from throwing so DoesNotContain can catch it.
            List<string> order = tree.GetTopologicalSort(tree).OrderBy(e => e.Key).Select(e => e.Value?.Name).ToList();
            // Four entries means only A, B, C and D appear, so setup names such as Missing and
            // RedistB are not sorted as packages.
            Assert.Equal(4, order.Count);
            Assert.Equal("A", order[0]);
            Assert.DoesNotContain(null, order);
            Assert.True(order.IndexOf("B") < order.IndexOf("D") && order.IndexOf("C") < order.IndexOf("D"));
            Assert.Null(tree.GetPackageByName("Missing"));
            Assert.False(tree.TryGetPackage("Missing", out Package _));
        }
    }
}
