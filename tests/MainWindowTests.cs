/*
 * Check that the main window fills its package tree from Setup.xml and its history list from
 * History.xml in the server folder, and that it shows both empty when the folder has neither.
 */
using System.IO;
using Xunit;

namespace NwSapSetupAdmin.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void ListsThePackagesAndActivitiesOfTheServerItRunsOn()
        {
            using (var folders = new TestFolders())
            {
                using (Form1 form = folders.Open())
                {
                    Assert.Empty(TestFolders.PackageTree(form));
                    Assert.Empty(TestFolders.History(form));
                }
                folders.AddProduct("server", "Alpha");
                folders.AddPackage("server", "Office", "Alpha");
                folders.AddPackage("server", "Tools", "Alpha");
                // Each Activity's attributes fill the five history columns in this order: Name,
                // Description, Result, Details, Date; an empty Details still takes a column, as
                // the expected empty string shows.
                File.WriteAllText(Path.Combine(folders.Path("server"), "History.xml"),
                    "<History><Activity Name='Server Check' Description='checked' Result='No Errors' Details='' Date='1.1.2026'/>" +
                    "<Activity Name='Package Deleted' Description='deleted' Result='Success' Details='' Date='2.1.2026'/></History>");

                using (Form1 form = folders.Open())
                {
                    Assert.Equal(new[] { "Office", "Tools" }, TestFolders.PackageTree(form));
                    string[][] history = TestFolders.History(form);
                    Assert.Equal(new[] { "Server Check", "checked", "No Errors", "", "1.1.2026" }, history[0]);
                    Assert.Equal("Package Deleted", history[1][0]);
                }
            }
        }
    }
}
