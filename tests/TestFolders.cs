/*
 * Give each test a private temporary folder tree and helpers that read the main window and drive
 * its modal pages. TestFolders creates folders on demand, writes Setup.xml entries for products
 * and packages, and points TEMP and ProgramFiles into its root until it is disposed. Person runs a
 * queue of steps from a WinForms timer, so the steps act while a modal page's message loop runs
 * inside a menu click. Tests are kept from running in parallel because the environment variables
 * are process-wide and every test sets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NwSapSetupAdmin.Tests
{
    /// <summary>A temporary folder holding the server and the other folders of a test; TEMP and ProgramFiles point into it.</summary>
    public sealed class TestFolders : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so Root exists before Path is
        /// first used, and its random name keeps tests apart.
        /// </summary>
        public readonly string Root = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName())).FullName;

        public TestFolders()
        {
            // These variables are process-wide, so code in this process that reads them puts its
            // temporary and program files under Root.
            Environment.SetEnvironmentVariable("TEMP", Path("temp"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path("ProgramFiles"));
        }

        /// <summary>
        /// The folder is created on every call, including nested names such as server/Beta, so
        /// asking for a path also makes it exist.
        /// </summary>
        public string Path(string strName) => Directory.CreateDirectory(System.IO.Path.Combine(Root, strName)).FullName;

        public Form1 Open()
        {
            // The main window opens on the server folder and is shown modeless; the caller must
            // dispose it.
            var form = new Form1(Path("server"));
            form.Show();
            return form;
        }

        /// <summary>
        /// A folder without Setup.xml reads as an empty Setup element, so Names on it returns
        /// nothing.
        /// </summary>
        public XElement Setup(string strFolder) =>
            File.Exists(System.IO.Path.Combine(Path(strFolder), "Setup.xml")) ? XElement.Load(System.IO.Path.Combine(Path(strFolder), "Setup.xml")) : new XElement("Setup");

        /// <summary>Adds a product of one file to the folder's Setup.xml and writes that file.</summary>
        public void AddProduct(string strFolder, string strName, string strVersion = "1.0")
        {
            XElement setup = Setup(strFolder);
            // The Guid is the name in braces, the same form AddPackage uses to refer to products;
            // the file entry is relative and uses a backslash, for example Beta\Beta.dat.
            setup.Add(new XElement("Product", new XAttribute("Guid", "{" + strName + "}"), new XAttribute("Name", strName), new XAttribute("Version", strVersion),
                new XElement("File", strName + "\\" + strName + ".dat")));
            setup.Save(System.IO.Path.Combine(Path(strFolder), "Setup.xml"));
            // The file's content is the product's name, so copies can be checked by their content.
            File.WriteAllText(System.IO.Path.Combine(Path(strFolder + "/" + strName), strName + ".dat"), strName);
        }

        public void AddPackage(string strFolder, string strName, params string[] products)
        {
            XElement setup = Setup(strFolder);
            setup.Add(new XElement("Package", new XAttribute("Guid", "{" + strName + "}"), new XAttribute("Name", strName),
                products.Select(p => new XElement("Product", new XAttribute("Guid", "{" + p + "}")))));
            setup.Save(System.IO.Path.Combine(Path(strFolder), "Setup.xml"));
        }

        public void Dispose()
        {
            // Setting null removes the variables from the process.
            Environment.SetEnvironmentVariable("TEMP", null);
            Environment.SetEnvironmentVariable("ProgramFiles", null);
            Directory.Delete(Root, true);
        }

        public static IEnumerable<string> Names(XElement setup, string strKind) => setup.Elements(strKind).Select(e => (string)e.Attribute("Name"));

        /// <summary>
        /// Only top-level nodes are read, and Single requires exactly one TreeView on the form.
        /// </summary>
        public static string[] PackageTree(Form1 form) => form.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        /// <summary>
        /// Each row holds every sub-item's text, the first being the item's own text.
        /// </summary>
        public static string[][] History(Form1 form) =>
            form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();

        /// <summary>
        /// Only items one level under the main menu bar are searched; Single throws if the text is
        /// missing or appears twice.
        /// </summary>
        public static void Menu(Form1 form, string strText) =>
            form.Menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).Single(m => m.Text == strText).PerformClick();
    }

    /// <summary>Works the windows a job opens as a person would: each step acts on the modal window in front when it is its turn.</summary>
    public sealed class Person : IDisposable
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so steps run only while a message loop, such as
        /// a modal page's, is pumping.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 150 };
        private readonly Queue<Action<Form>> steps;
        private int idleTicks;

        public Person(params Action<Form>[] steps)
        {
            this.steps = new Queue<Action<Form>>(steps);
            timer.Tick += (s, e) =>
            {
                // The last visible modal form is taken as the one in front; a modeless window,
                // such as the progress page, is never acted on.
                Form window = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (window == null)
                    return;
                // One step runs per tick, so steps are at least 150 ms apart. Once the queue is
                // empty, idleTicks counts ticks that still have a modal window open; on the 41st,
                // about six seconds in, that window is closed. idleTicks is never reset.
                if (this.steps.Count > 0)
                    this.steps.Dequeue()(window);
                else if (++idleTicks > 40)
                    window.Close(); // a window no step expects: close it, so that the test ends
            };
            timer.Start();
        }

        public int StepsLeft => steps.Count;

        /// <summary>
        /// Depth first, with each control listed before its children.
        /// </summary>
        public static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static string Text(Form window) => string.Join("\n", All(window).OfType<Label>().Select(l => l.Text));

        /// <summary>
        /// The look action runs first, so it sees the page before the click closes it; '&amp;' is
        /// removed from button texts before comparing, and First throws if no button matches.
        /// </summary>
        public static Action<Form> Press(string strButton, Action<Form> look = null) => window =>
        {
            look?.Invoke(window);
            All(window).OfType<Button>().First(b => b.Text.Replace("&", "") == strButton).PerformClick();
        };

        public static Action<Form> Enter(string strPath) => window =>
        {
            // Single requires the page to have exactly one text box.
            All(window).OfType<TextBox>().Single().Text = strPath;
            Press("Next >")(window);
        };

        public static Action<Form> CheckAll() => window =>
        {
            // Only top-level nodes are checked; child nodes keep their state.
            foreach (TreeNode node in All(window).OfType<TreeView>().Single().Nodes)
                node.Checked = true;
            Press("Next >")(window);
        };

        /// <summary>
        /// Disposing stops the timer, so leftover steps do not act on later windows.
        /// </summary>
        public void Dispose() => timer.Dispose();
    }
}
