/*
 * Exercise the Import Products and Export Products wizards between the server folder and other
 * test folders. Each Person walks the welcome page, folder page, product tree page and finish page
 * in that order. The tests then check what the tree offered, what the finish or folder page said,
 * and what Setup.xml and the product files hold afterwards.
 */
using System.IO;
using System.Linq;
using Xunit;
using static NwSapSetupAdmin.Tests.Person;

namespace NwSapSetupAdmin.Tests
{
    public class ImportExportTests
    {
        [Fact]
        public void ImportCopiesTheChosenProductsAndTheirPackage()
        {
            using (var folders = new TestFolders())
            {
                // Alpha is on both sides, so only Beta and Gamma are new to the server.
                folders.AddProduct("server", "Alpha");
                folders.AddProduct("source", "Alpha");
                folders.AddProduct("source", "Beta");
                folders.AddProduct("source", "Gamma");
                folders.AddPackage("source", "Suite", "Beta", "Gamma");
                string[] offered = null;
                string finish = null;
                // Enter leaves the folder page with the source path, and the third step then reads
                // the tree's top-level node names before checking them all.
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(folders.Path("source")),
                    page => { offered = All(page).OfType<System.Windows.Forms.TreeView>().Single().Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text).ToArray(); CheckAll()(page); },
                    Press("Finish", page => finish = Text(page))))
                {
                    TestFolders.Menu(form, "Import Products...");
                    // The server had no packages before, so Suite must have come with the import.
                    Assert.Equal(new[] { "Suite" }, TestFolders.PackageTree(form));
                    // The Where keeps indexes 0 and 2, the name and result columns, and drops the
                    // rest.
                    Assert.Equal(new[] { "Product(s) Imported", "Success" }, TestFolders.History(form).Single().Where((s, i) => i == 0 || i == 2));
                }
                Assert.Equal(new[] { "Beta", "Gamma" }, offered);
                Assert.Contains("imported successfully", finish);
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, TestFolders.Names(folders.Setup("server"), "Product"));
                // AddProduct writes each product's name as its file's content, so matching text
                // shows the file was copied from the source.
                Assert.Equal("Gamma", File.ReadAllText(Path.Combine(folders.Path("server/Gamma"), "Gamma.dat")));
            }
        }

        [Fact]
        public void ImportFromAFolderWithoutNewProductsSaysSoOnTheFolderPage()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                // The source offers only Alpha, which the server already has.
                folders.AddProduct("source", "Alpha");
                string folderPage = null;
                // After Enter, the third step finds the folder page in front again and reads its
                // message before cancelling.
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(folders.Path("source")), Press("Cancel", page => folderPage = Text(page))))
                    TestFolders.Menu(form, "Import Products...");
                Assert.Contains("does not contain any new product", folderPage);
            }
        }

        [Fact]
        public void ImportOfAProductWithAMissingFileFails()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("source", "Beta");
                // With its only file gone, Beta cannot be copied; the server folder has no
                // Setup.xml, so Setup later gives an empty element.
                File.Delete(Path.Combine(folders.Path("source/Beta"), "Beta.dat"));
                string finish = null;
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(folders.Path("source")), CheckAll(), Press("Finish", page => finish = Text(page))))
                {
                    TestFolders.Menu(form, "Import Products...");
                    Assert.Equal("Failure", TestFolders.History(form).Single()[2]);
                }
                Assert.Contains("completed with errors", finish);
                // The failure document goes under the redirected ProgramFiles folder and uses a
                // different name pattern from the check's SapAdminCheck_ files.
                string errorDocument = Directory.GetFiles(folders.Path("ProgramFiles"), "SapAdminErrors_*.xml", SearchOption.AllDirectories).Single();
                Assert.Contains("Beta.dat", File.ReadAllText(errorDocument));
                // The failed product must not be registered on the server.
                Assert.Empty(TestFolders.Names(folders.Setup("server"), "Product"));
            }
        }

        [Fact]
        public void ExportCopiesTheServerToAnEmptyFolderOnce()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                folders.AddProduct("server", "Beta");
                folders.AddPackage("server", "Suite", "Alpha", "Beta");
                string finish = null, folderPage = null;
                using (Form1 form = folders.Open())
                {
                    // The first export goes into an empty target; the second, to the same target,
                    // is expected to stop on the folder page because the target already holds
                    // every product.
                    using (new Person(Press("Next >"), Enter(folders.Path("target")), CheckAll(), Press("Finish", page => finish = Text(page))))
                        TestFolders.Menu(form, "Export Products...");
                    using (new Person(Press("Next >"), Enter(folders.Path("target")), Press("Cancel", page => folderPage = Text(page))))
                        TestFolders.Menu(form, "Export Products...");
                }
                Assert.Contains("exported successfully", finish);
                Assert.Equal(new[] { "Alpha", "Beta" }, TestFolders.Names(folders.Setup("target"), "Product"));
                // The package is exported along with its products.
                Assert.Equal(new[] { "Suite" }, TestFolders.Names(folders.Setup("target"), "Package"));
                Assert.Equal("Beta", File.ReadAllText(Path.Combine(folders.Path("target/Beta"), "Beta.dat")));
                Assert.Contains("does not contain any product not already available", folderPage);
            }
        }
    }
}
