/*
 * Drive the Check Server and Delete Package menu commands end to end on a temporary server folder,
 * with a Person answering each modal page in turn. The Person's steps act while Menu's click is
 * running its modal pages, so values captured by the look actions are already set when Menu
 * returns and can be asserted after the windows are disposed. Results are checked in three places:
 * the main window's tree and history list, History.xml in the server folder, and documents written
 * under the redirected ProgramFiles folder.
 */
using System.IO;
using System.Linq;
using Xunit;
using static NwSapSetupAdmin.Tests.Person;

namespace NwSapSetupAdmin.Tests
{
    public class CheckAndDeleteTests
    {
        [Fact]
        public void CheckServerReportsTheMissingFile()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                folders.AddProduct("server", "Beta");
                // Beta loses its only listed file while Alpha stays complete, so exactly one
                // missing file is expected.
                File.Delete(Path.Combine(folders.Path("server/Beta"), "Beta.dat"));
                string finish = null;
                // The first step presses Check on the opening page, and the second reads the
                // finish page's labels before pressing Finish.
                using (Form1 form = folders.Open())
                using (new Person(Press("Check >"), Press("Finish", page => finish = Text(page))))
                {
                    TestFolders.Menu(form, "Check Server...");
                    // Single requires the check to log exactly one activity; index 0 is the
                    // activity name and index 2 its result.
                    string[] record = TestFolders.History(form).Single();
                    Assert.Equal("Server Check", record[0]);
                    Assert.Equal("Errors: 1", record[2]);
                }
                Assert.Contains("'1' missing file(s)", finish);
                // ProgramFiles points into this test's folder, so the search sees only this run's
                // check document, and Single requires exactly one.
                string errorDocument = Directory.GetFiles(folders.Path("ProgramFiles"), "SapAdminCheck_*.xml", SearchOption.AllDirectories).Single();
                Assert.Contains(errorDocument, finish);
                // The doubled backslash in the literal is a single backslash, which gives the same
                // product-relative path that AddProduct writes into Setup.xml.
                Assert.Contains("Beta\\Beta.dat", File.ReadAllText(errorDocument));
                // Reading History.xml shows that the activity was saved in the server folder and
                // not only listed in the window.
                Assert.Contains("Errors: 1", File.ReadAllText(Path.Combine(folders.Path("server"), "History.xml")));
            }
        }

        [Fact]
        public void CheckServerWithEveryFilePresentFindsNoneMissing()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                string finish = null;
                using (Form1 form = folders.Open())
                using (new Person(Press("Check >"), Press("Finish", page => finish = Text(page))))
                {
                    TestFolders.Menu(form, "Check Server...");
                    Assert.Equal("No Errors", TestFolders.History(form).Single()[2]);
                }
                Assert.Contains("no files were found to be missing", finish);
            }
        }

        [Fact]
        public void DeletePackageRemovesTheSelectedPackageOnYes()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                folders.AddPackage("server", "Office", "Alpha");
                folders.AddPackage("server", "Tools", "Alpha");
                using (Form1 form = folders.Open())
                using (new Person(Press("Yes")))
                {
                    var tree = form.Controls.OfType<System.Windows.Forms.TreeView>().Single();
                    // The first top-level node is Office, the first package added, so Tools is
                    // what should remain.
                    tree.SelectedNode = tree.Nodes[0];
                    TestFolders.Menu(form, "Delete Package");
                    Assert.Equal(new[] { "Tools" }, TestFolders.PackageTree(form));
                    Assert.Equal("Package Deleted", TestFolders.History(form).Single()[0]);
                }
                // Setup.xml is read back from disk to show that the package left the file as well
                // as the tree.
                Assert.Equal(new[] { "Tools" }, TestFolders.Names(folders.Setup("server"), "Package"));
                Assert.Contains("Package Deleted", File.ReadAllText(Path.Combine(folders.Path("server"), "History.xml")));
            }
        }

        [Fact]
        public void DeletePackageWithNothingSelectedDoesNothing()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                folders.AddPackage("server", "Office", "Alpha");
                using (Form1 form = folders.Open())
                using (var person = new Person(Press("Yes")))
                {
                    // Clearing the selection leaves Delete Package with nothing to act on.
                    form.Controls.OfType<System.Windows.Forms.TreeView>().Single().SelectedNode = null;
                    TestFolders.Menu(form, "Delete Package");
                    // One step left means the Yes step never ran, so no confirmation window was
                    // opened.
                    Assert.Equal(1, person.StepsLeft);
                    Assert.Equal(new[] { "Office" }, TestFolders.PackageTree(form));
                    Assert.Empty(TestFolders.History(form));
                }
            }
        }
    }
}
