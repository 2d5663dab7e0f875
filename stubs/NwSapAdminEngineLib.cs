// Stand-in for the outside library NwSapAdminEngineLib (the installation-server admin engine), which cannot be had.
// A server, an installation source and an export target are folders of the same layout: Setup.xml
// <Setup><Product Guid Name Version><File>rel\path</File>...</Product><Package Guid Name><Product Guid/>...</Package></Setup>
// and the product files at those relative paths; the server's activity records are in History.xml there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NwSapAdminEngineLib
{
    public interface IUITreeNodeCallback
    {
        void PreNodeSelectionChange(IUITreeNode pThisTreeNode, bool vbNewSelectionState);
        void OnNodeSelectionChange(IUITreeNode pThisTreeNode, bool vbNewSelectionState);
    }

    public interface IActionEventHandler
    {
        void OnActionStarting(string strAction, uint uiIndex, uint uiCount);
    }

    public interface ISvrEngineEvents
    {
        void OnExecuteComplete(ulong ulNumErrors);
    }

    public interface ICabinetSessionCallback
    {
        void OnFileExtracted(string strFileName);
    }

    public interface IUITreeNode
    {
        string Name { get; }
        string Guid { get; }
        bool Selected { get; set; }
        string Condition { get; set; }
        IUITreeNode Next { get; set; }
        IUITreeNode GetClone();
        void Log();
    }

    public interface IPackageNode
    {
        string Name { get; }
        string Guid { get; }
    }

    public interface IScanResults
    {
        TreeWorker TreeWorker { get; }
        uint NumProductsEligibleForImport { get; }
        IUITreeNode get_ProductEligibleForImportGivenIndex(uint uiIndex);
        uint NumProductsEligibleForExport { get; }
        IUITreeNode get_ProductEligibleForExportGivenIndex(uint uiIndex);
        uint NumProductsToUpdateOnServer { get; }
    }

    public interface INwSapAdminDataManager
    {
        IScanResults ScanLocationForProducts(string strPath);
        void SaveRemoteDatabases(ScanResults scan);
        void SaveServerDatabase();
        void SaveActivityRecordsToDefaultPath();
        IPackageNode[] Packages { get; }
    }

    public interface ICabinetSession
    {
        uint OpenCabinetGetCount(string strCabinetPath);
        void AddCallBackHandler(ICabinetSessionCallback handler);
        void Extract(string strDestination);
    }

    public interface ISapSmartDeleter
    {
        void EjectUtility(string strUtilityPath, bool bOverwrite);
        void Launch(string strPath, int iDelay, string strCommandLine, bool bWait);
    }

    /// <summary>The Setup.xml of a folder, read where it exists (else an empty list).</summary>
    public class SetupDatabase
    {
        public readonly string Folder;
        public readonly XElement Root;

        public SetupDatabase(string strFolder)
        {
            Folder = strFolder;
            Root = File.Exists(FileOf("Setup.xml")) ? XElement.Load(FileOf("Setup.xml")) : new XElement("Setup");
        }

        public static string Native(string strPath) => strPath.Replace('\\', Path.DirectorySeparatorChar);
        public string FileOf(string strRelativePath) => Path.Combine(Folder, Native(strRelativePath));
        public IEnumerable<XElement> All(string strKind) => Root.Elements(strKind);
        public XElement Find(string strKind, string strGuid) => All(strKind).FirstOrDefault(e => string.Equals((string)e.Attribute("Guid"), strGuid, StringComparison.OrdinalIgnoreCase));
        public bool HoldsAllProductsOf(XElement package) => package.Elements("Product").All(p => Find("Product", (string)p.Attribute("Guid")) != null);
        public void Save() => Root.Save(FileOf("Setup.xml"));
    }

    public class PackageNode : IPackageNode
    {
        public PackageNode(XElement package)
        {
            Name = (string)package.Attribute("Name");
            Guid = (string)package.Attribute("Guid");
        }
        public string Name { get; }
        public string Guid { get; }
    }

    public class TreeWorker
    {
        public IUITreeNodeCallback CallbackHandler { get; set; }
    }

    /// <summary>A product offered by a scan, as a node of the engine's tree and of the wizard's tree page.</summary>
    public class ProductTreeNode : IUITreeNode, NwSapSetupUiLib.IUITreeNode
    {
        private readonly TreeWorker worker;
        private readonly Action<string> log;
        private bool selected;

        public ProductTreeNode(string strName, string strGuid, TreeWorker worker, Action<string> log)
        {
            Name = strName;
            Guid = strGuid;
            this.worker = worker;
            this.log = log;
        }

        public string Name { get; }
        public string Guid { get; }
        public string Condition { get; set; } = "";
        public IUITreeNode Next { get; set; }
        NwSapSetupUiLib.IUITreeNode NwSapSetupUiLib.IUITreeNode.Next => Next as NwSapSetupUiLib.IUITreeNode;
        NwSapSetupUiLib.IUITreeNode NwSapSetupUiLib.IUITreeNode.Child => null;

        public bool Selected
        {
            get => selected;
            set
            {
                worker.CallbackHandler?.PreNodeSelectionChange(this, value);
                selected = value;
                worker.CallbackHandler?.OnNodeSelectionChange(this, value);
            }
        }

        public IUITreeNode GetClone() => new ProductTreeNode(Name, Guid, worker, log) { Condition = Condition, selected = selected };

        public void Log()
        {
            for (IUITreeNode node = this; node != null; node = node.Next)
                log("Product '" + node.Name + "' {" + node.Guid + "}" + (node.Selected ? " selected" : ""));
        }
    }

    /// <summary>A folder's products compared with the server's.</summary>
    public class ScanResults : IScanResults
    {
        internal readonly SetupDatabase Folder;
        private readonly List<IUITreeNode> forImport, forExport;

        internal ScanResults(SetupDatabase folder, SetupDatabase server, Action<string> log)
        {
            Folder = folder;
            Func<SetupDatabase, SetupDatabase, List<IUITreeNode>> notIn = (from, to) => from.All("Product")
                .Where(p => to.Find("Product", (string)p.Attribute("Guid")) == null)
                .Select(p => (IUITreeNode)new ProductTreeNode((string)p.Attribute("Name"), (string)p.Attribute("Guid"), TreeWorker, log)).ToList();
            forImport = notIn(folder, server);
            forExport = notIn(server, folder);
            NumProductsToUpdateOnServer = (uint)folder.All("Product").Count(p =>
            {
                XElement onServer = server.Find("Product", (string)p.Attribute("Guid"));
                return onServer != null && new Version((string)p.Attribute("Version")) > new Version((string)onServer.Attribute("Version"));
            });
        }

        public TreeWorker TreeWorker { get; } = new TreeWorker();
        public uint NumProductsEligibleForImport => (uint)forImport.Count;
        public IUITreeNode get_ProductEligibleForImportGivenIndex(uint uiIndex) => forImport[(int)uiIndex];
        public uint NumProductsEligibleForExport => (uint)forExport.Count;
        public IUITreeNode get_ProductEligibleForExportGivenIndex(uint uiIndex) => forExport[(int)uiIndex];
        public uint NumProductsToUpdateOnServer { get; }
    }

    public class NwSapAdminDataManager : INwSapAdminDataManager, NwSapSetupUiLib.IUICallbacks
    {
        private readonly NwSapAdminEngineClass engine;

        internal NwSapAdminDataManager(NwSapAdminEngineClass engine)
        {
            this.engine = engine;
        }

        public IScanResults ScanLocationForProducts(string strPath) =>
            Directory.Exists(SetupDatabase.Native(strPath)) ? new ScanResults(new SetupDatabase(SetupDatabase.Native(strPath)), engine.Server, engine.DE.Log) : null;

        public void SaveRemoteDatabases(ScanResults scan) => scan.Folder.Save();
        public void SaveServerDatabase() => engine.Server.Save();
        public void SaveActivityRecordsToDefaultPath() => engine.DE.ActivityRecorder.Save(engine.Server.FileOf("History.xml"));
        public IPackageNode[] Packages => engine.Server.All("Package").Select(p => (IPackageNode)new PackageNode(p)).ToArray();
    }

    public class Variables
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void InsertVariable(string strName, string strValue) => values[strName] = strValue;
        public string GetValue(string strName) => values.TryGetValue(strName, out string strValue) ? strValue : null;

        /// <summary>Replaces each %name% by the variable, else by the environment variable of that name (any case).</summary>
        public string ResolveString(string str) => Regex.Replace(str, "%([^%]+)%", m => GetValue(m.Groups[1].Value)
            ?? Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                .Where(e => string.Equals((string)e.Key, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Select(e => (string)e.Value).FirstOrDefault()
            ?? m.Value);
    }

    public class ErrorManager
    {
        private readonly List<string> errors = new List<string>();
        private readonly Variables variables;

        internal ErrorManager(Variables variables)
        {
            this.variables = variables;
        }

        public ulong NumErrors => (ulong)errors.Count;
        public string ErrorDocName { get; private set; }
        public void AddError(string strError) => errors.Add(strError);
        public void Reset() => errors.Clear();

        public void SerializeErrors(string strPath)
        {
            string strFile = SetupDatabase.Native(variables.ResolveString(strPath));
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            new XElement("Errors", errors.Select(e => new XElement("Error", e))).Save(strFile);
            ErrorDocName = strFile;
        }
    }

    public class ActivityRecorder
    {
        private static readonly string[] fields = { "Name", "Description", "Result", "Details", "Date" };

        /// <summary>Each record: name, description, result, details, date.</summary>
        public List<string[]> Activities { get; } = new List<string[]>();

        public void InsertActivity(string strName, string strDescription, string strResult, string strDetails, string strDate) =>
            Activities.Add(new[] { strName, strDescription, strResult, strDetails, strDate });

        internal void Load(string strFile)
        {
            if (File.Exists(strFile))
                Activities.AddRange(XElement.Load(strFile).Elements("Activity").Select(a => fields.Select(f => (string)a.Attribute(f) ?? "").ToArray()));
        }

        internal void Save(string strFile) =>
            new XElement("History", Activities.Select(a => new XElement("Activity", fields.Select((f, i) => new XAttribute(f, a[i]))))).Save(strFile);
    }

    /// <summary>A cabinet file read through Debian's cabextract.</summary>
    public class CabinetSession : ICabinetSession
    {
        private string strCabinet;
        private ICabinetSessionCallback callback;

        public uint OpenCabinetGetCount(string strCabinetPath)
        {
            strCabinet = SetupDatabase.Native(strCabinetPath);
            return (uint)Cabextract("-l \"" + strCabinet + "\"").Count(line => Regex.IsMatch(line, @"^\s*\d+ \|"));
        }

        public void AddCallBackHandler(ICabinetSessionCallback handler) => callback = handler;

        public void Extract(string strDestination)
        {
            foreach (string line in Cabextract("-d \"" + SetupDatabase.Native(strDestination) + "\" \"" + strCabinet + "\""))
                if (line.StartsWith("  extracting "))
                    callback?.OnFileExtracted(line.Substring("  extracting ".Length));
        }

        private static IEnumerable<string> Cabextract(string strArguments)
        {
            var startInfo = new ProcessStartInfo("cabextract", strArguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(startInfo))
            {
                for (string line; (line = process.StandardOutput.ReadLine()) != null;)
                    yield return line;
                process.WaitForExit();
            }
        }
    }

    public class SmartDeleter : ISapSmartDeleter
    {
        // The folder is deleted here at once, so there is no deleting utility to write out.
        public void EjectUtility(string strUtilityPath, bool bOverwrite) { }

        public void Launch(string strPath, int iDelay, string strCommandLine, bool bWait)
        {
            if (Directory.Exists(SetupDatabase.Native(strPath)))
                Directory.Delete(SetupDatabase.Native(strPath), true);
        }
    }

    public class NwSapDataExchange : NwSapSetupUiLib.INwSapSetupDataExchange
    {
        private readonly Dictionary<string, string> strings;

        public NwSapDataExchange()
        {
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings.xml");
            strings = File.Exists(strFile) ? XElement.Load(strFile).Elements("String").ToDictionary(s => (string)s.Attribute("Key"), s => s.Value) : new Dictionary<string, string>();
            ErrorManager = new ErrorManager(Variables);
        }

        public Variables Variables { get; } = new Variables();
        public ErrorManager ErrorManager { get; }
        public ActivityRecorder ActivityRecorder { get; } = new ActivityRecorder();
        public ISapSmartDeleter SmartDeleter { get; } = new SmartDeleter();
        private readonly string strLogFile = Path.Combine(Path.GetTempPath(), "NwSapSetupAdmin.log");

        /// <summary>The text of a key of Strings.xml; a key it does not hold comes back as itself.</summary>
        public string GetStringGivenKey(string strKey) => strings.TryGetValue(strKey, out string strText) ? strText : strKey;
        public ICabinetSession CreateCabinetSession() => new CabinetSession();
        public void Log(string strText) => File.AppendAllText(strLogFile, DateTime.Now + " " + strText + Environment.NewLine);
    }

    public class ActionsEventRegistrar
    {
        public IActionEventHandler Handler { get; private set; }
        public void RegisterHandler(IActionEventHandler handler) => Handler = handler;
    }

    /// <summary>Plain stand-in for the operating system's reboot state: Debian marks a pending reboot with /var/run/reboot-required.</summary>
    public class RebootManager
    {
        public void Initialize(string strServer) { }
        public bool RebootPending => File.Exists("/var/run/reboot-required");
        public void ConfigureRebootSvcSaveInfo() { }
    }

    public class NwSapAdminEngineClass
    {
        // Queued actions: what each does, and the action itself, which answers an error or null.
        private readonly List<KeyValuePair<string, Func<string>>> actions = new List<KeyValuePair<string, Func<string>>>();
        private readonly List<ISvrEngineEvents> eventsHandlers = new List<ISvrEngineEvents>();

        internal SetupDatabase Server { get; private set; }
        public NwSapDataExchange DE { get; } = new NwSapDataExchange();
        public NwSapAdminDataManager DM { get; private set; }
        public ActionsEventRegistrar ActionsEventRegistrar { get; } = new ActionsEventRegistrar();

        public void Initialize(string strServerPath)
        {
            Server = new SetupDatabase(strServerPath);
            DE.ActivityRecorder.Load(Server.FileOf("History.xml"));
            DM = new NwSapAdminDataManager(this);
        }

        public void AddEngineEventsHandler(ISvrEngineEvents handler) => eventsHandlers.Add(handler);
        public void RemoveEngineEventsHandler(ISvrEngineEvents handler) => eventsHandlers.Remove(handler);

        public void FormulateActionsToImportProduct(string strSourcePath, string strGuid, ScanResults scan) => QueueProductCopy(scan.Folder, Server, strGuid);
        public void FormulateActionsToExportProduct(string strTargetPath, string strGuid, ScanResults scan) => QueueProductCopy(Server, scan.Folder, strGuid);
        public void ImportPackages(ScanResults scan) => QueuePackages(scan.Folder, Server);
        public void ExportPackages(ScanResults scan) => QueuePackages(Server, scan.Folder);

        public void FormulateActionsToCheckServer()
        {
            foreach (string strFile in Server.All("Product").SelectMany(p => p.Elements("File")).Select(f => f.Value))
                actions.Add(new KeyValuePair<string, Func<string>>("Checking " + strFile,
                    () => File.Exists(Server.FileOf(strFile)) ? null : "Missing file: " + strFile));
        }

        // Copies each file of the product, then adds the product to the target's list when no file was missing.
        private void QueueProductCopy(SetupDatabase from, SetupDatabase to, string strGuid)
        {
            XElement product = from.Find("Product", strGuid);
            bool bComplete = true;
            foreach (string strFile in product.Elements("File").Select(f => f.Value))
                actions.Add(new KeyValuePair<string, Func<string>>("Copying " + strFile, () =>
                {
                    if (!File.Exists(from.FileOf(strFile)))
                    {
                        bComplete = false;
                        return "Missing file: " + from.FileOf(strFile);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(to.FileOf(strFile)));
                    File.Copy(from.FileOf(strFile), to.FileOf(strFile), true);
                    return null;
                }));
            actions.Add(new KeyValuePair<string, Func<string>>("Adding product " + (string)product.Attribute("Name"), () =>
            {
                if (bComplete)
                    to.Root.Add(new XElement(product));
                return null;
            }));
        }

        // Adds the packages the target lacks once all their products stand in the target.
        private void QueuePackages(SetupDatabase from, SetupDatabase to)
        {
            foreach (XElement package in from.All("Package").Where(p => to.Find("Package", (string)p.Attribute("Guid")) == null))
                actions.Add(new KeyValuePair<string, Func<string>>("Adding package " + (string)package.Attribute("Name"), () =>
                {
                    if (to.HoldsAllProductsOf(package))
                        to.Root.Add(new XElement(package));
                    return null;
                }));
        }

        public void Execute()
        {
            var queue = actions.ToArray();
            actions.Clear();
            for (int i = 0; i < queue.Length; i++)
            {
                ActionsEventRegistrar.Handler?.OnActionStarting(queue[i].Key, (uint)i, (uint)queue.Length);
                DE.Log(queue[i].Key);
                string strError = queue[i].Value();
                if (strError != null)
                {
                    DE.Log(strError);
                    DE.ErrorManager.AddError(strError);
                }
            }
            foreach (ISvrEngineEvents handler in eventsHandlers.ToArray())
                handler.OnExecuteComplete(DE.ErrorManager.NumErrors);
        }

        public void DeletePackage(string strGuid)
        {
            XElement package = Server.Find("Package", strGuid);
            if (package == null)
                DE.ErrorManager.AddError("Unknown package: " + strGuid);
            else
                package.Remove();
        }
    }
}
