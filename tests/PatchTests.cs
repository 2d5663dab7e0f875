/*
 * Build real patch executables at test time and feed them to the Patch Server wizard. BuildPatch
 * packs a folder's Setup files into a cabinet with gcab, then compiles a small program that
 * carries the cabinet as a resource and writes it out when it is run with /Detach. The tests vary
 * the company stamped on that program, whether the cabinet holds an updated product, and whether
 * the file is given under a .cab name. The gcab tool and the CodeDOM C# compiler must be present
 * for these tests to run.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Xunit;
using static NwSapSetupAdmin.Tests.Person;

namespace NwSapSetupAdmin.Tests
{
    public class PatchTests
    {
        private static void Compile(string strExe, string strSource, params string[] resources)
        {
            // GenerateExecutable produces an exe rather than a library, and any compile error
            // fails the test at once.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = strExe };
            parameters.EmbeddedResources.AddRange(resources);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, strSource);
            Assert.Empty(results.Errors);
        }

        /// <summary>A patch exe of the company: on /Detach="file" it writes its cabinet, made by gcab of the folder's Setup subfolder.</summary>
        private static string BuildPatch(string strFolder, string strCompany)
        {
            string strCabinet = Path.Combine(strFolder, "patch.cab");
            // Without a Setup folder, the patch carries an empty cabinet.
            if (Directory.Exists(Path.Combine(strFolder, "Setup")))
            {
                var gcab = new ProcessStartInfo("gcab", "-c patch.cab " + string.Join(" ", Directory.GetFiles(Path.Combine(strFolder, "Setup")).Select(f => "Setup/" + Path.GetFileName(f))))
                    { WorkingDirectory = strFolder, UseShellExecute = false };
                // WaitForExit ensures the cabinet is complete before it is embedded.
                Process.Start(gcab).WaitForExit();
            }
            else
                File.WriteAllText(strCabinet, "");
            string strExe = Path.Combine(strFolder, "patch.exe");
            // The generated program reads its resource by the name patch.cab, the file name the
            // cabinet is embedded under. Substring(8) drops the eight characters of /Detach=, and
            // backslashes in the target path become slashes.
            Compile(strExe, "[assembly: System.Reflection.AssemblyCompany(\"" + strCompany + "\")] class Patch { static void Main(string[] args) {" +
                " foreach (string a in args) if (a.StartsWith(\"/Detach=\")) using (var f = System.IO.File.Create(a.Substring(8).Replace('\\\\', '/')))" +
                " System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(\"patch.cab\").CopyTo(f); } }", strCabinet);
            return strExe;
        }

        [Fact]
        public void PatchWithAnUpdatedProductStartsItsServerUpdate()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("server", "Alpha");
                // The patch lists Alpha at version 2.0 against the server's 1.0.
                folders.AddProduct("patch/Setup", "Alpha", "2.0");
                Directory.Delete(folders.Path("patch/Setup/Alpha"), true);
                string strArguments = Path.Combine(folders.Root, "arguments.txt");
                // This NwUpdateInstServer.exe only records its arguments, joined by '|', so the
                // test can see how the wizard started it.
                Compile(Path.Combine(folders.Path("patch/Setup"), "NwUpdateInstServer.exe"),
                    "class Update { static void Main(string[] args) { System.IO.File.WriteAllText(@\"" + strArguments + "\", string.Join(\"|\", args)); } }");
                string strPatch = BuildPatch(folders.Path("patch"), "SAP Test");
                string finish = null;
                // The last step reads the page that follows the folder page and presses Next on
                // it.
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(strPatch), Press("Next >", page => finish = Text(page))))
                    TestFolders.Menu(form, "Patch Server...");
                Application.DoEvents(); // takes the quit message of the job's Application.Exit(), which would end the next test's windows
                // The update runs as a separate process, so the test polls up to 100 times at 100
                // ms, about ten seconds, for its record.
                for (int i = 0; i < 100 && !File.Exists(strArguments); i++)
                    Thread.Sleep(100);
                Assert.Contains("The Patch is valid", finish);
                // The arguments must begin with /Patch, the destination set to the running
                // program's folder, and /noDLG.
                Assert.StartsWith("/Patch|/Dest=" + Application.StartupPath + "|/noDLG|", File.ReadAllText(strArguments));
            }
        }

        [Fact]
        public void PatchGivenAsCabinetIsKept()
        {
            using (var folders = new TestFolders())
            {
                folders.AddProduct("patch/Setup", "Alpha");
                // update.cab is the patch exe under another name, and the test checks that this
                // file still exists after the wizard.
                string strCabinet = Path.Combine(folders.Path("patch"), "update.cab");
                File.Copy(BuildPatch(folders.Path("patch"), "SAP Test"), strCabinet); // cabextract reads the cabinet inside the patch
                string finish = null;
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(strCabinet), Press("Cancel", page => finish = Text(page))))
                    TestFolders.Menu(form, "Patch Server...");
                // The server has no products, so nothing in the patch updates one.
                Assert.Contains("does not contain any updated components", finish);
                Assert.True(File.Exists(strCabinet));
            }
        }

        [Fact]
        public void PatchOfAnotherCompanyIsRefused()
        {
            using (var folders = new TestFolders())
            {
                // No Setup folder exists, so this patch carries an empty cabinet; the only
                // difference it tests is the company.
                string strPatch = BuildPatch(folders.Path("patch"), "Other Corp");
                string folderPage = null;
                using (Form1 form = folders.Open())
                using (new Person(Press("Next >"), Enter(strPatch), Press("Cancel", page => folderPage = Text(page))))
                    TestFolders.Menu(form, "Patch Server...");
                Assert.Contains("Please browse to a valid patch file supplied by SAP", folderPage);
            }
        }
    }
}
