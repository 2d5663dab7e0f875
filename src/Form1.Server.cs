/*
 * Connects the form to the installation-server engine and keeps the package tree and history list
 * in step with it. The constructor initializes the engine with the server folder and then signs
 * the form up for action-start and execution-complete events, so the form's On* methods report
 * progress while the engine runs. Menu clicks hand off to the wizard routines. SaveAndResetServer
 * writes the server data and activity records, clears the error list, and rebuilds both views. The
 * tree's selected node is kept in a field that each rebuild clears.
 */
using System;
using System.Windows.Forms;

namespace NwSapSetupAdmin
{
    public partial class Form1
    {
        private NwSapAdminEngineLib.NwSapAdminEngineClass adminEngine = new NwSapAdminEngineLib.NwSapAdminEngineClass();
        private NwSapSetupUiLib.NwSapSetupUIManagerClass wizardUI;
        private NwSapSetupUiLib.WizardPage welcomePage;
        private NwSapSetupUiLib.FolderPathPage folderPathPage;
        private NwSapSetupUiLib.TreePage treePage;
        private NwSapSetupUiLib.ProgressPage progressPage;
        private NwSapSetupUiLib.FinishPage finishPage;
        private NwSapAdminEngineLib.RebootManager rebootManager = new NwSapAdminEngineLib.RebootManager();
        /// <summary>
        /// Bound to the engine's Log in the constructor, so it is null until then.
        /// </summary>
        private Action<string> m_dLogString;
        /// <summary>
        /// Starts empty, and nothing in this file sets it, so the Import and Export menu items pass
        /// an empty path unless it is set elsewhere.
        /// </summary>
        private string strProductImportPath = "";
        private string strProductExportPath = "";
        private TreeNode currentlySelectedNodeInPackageTree;

        public Form1(string strServerPath)
        {
            InitializeComponent();
            // The engine is initialized before the data manager, log and activity records are read
            // below.
            adminEngine.Initialize(strServerPath);
            m_dLogString = adminEngine.DE.Log;
            adminEngine.AddEngineEventsHandler(this);
            adminEngine.ActionsEventRegistrar.RegisterHandler(this);
            RefreshPackageTree();
            LoadAndRefreshServerHistory();
            statusPanelSapAdminState.Text = "Installation Server is ready...";
        }

        private void CreateAllUiPages(ref NwSapSetupUiLib.NwSapSetupUIManagerClass wizard)
        {
            welcomePage = wizard.WelcomePage;
            folderPathPage = wizard.FolderPathPage;
            treePage = wizard.TreePage;
            progressPage = wizard.ProgressPage;
            finishPage = wizard.FinishPage;
        }

        /// <summary>
        /// Clones each product eligible for export and chains the clones through Next in scan
        /// order. For example, with eligible A, B, C, head is A's clone, A.Next is B's and B.Next
        /// is C's. Returns null when the scan fails or when nothing is eligible.
        /// </summary>
        private NwSapAdminEngineLib.IUITreeNode GetExportTreeGivenFolder(string strFolderPath, out NwSapAdminEngineLib.IScanResults folderScanResults)
        {
            NwSapAdminEngineLib.IUITreeNode head = null;
            NwSapAdminEngineLib.IUITreeNode last = null;

            folderScanResults = adminEngine.DM.ScanLocationForProducts(strFolderPath);
            if (folderScanResults == null)
            {
                return null;
            }

            // Selection changes on the scanned nodes are then reported to this form.
            folderScanResults.TreeWorker.CallbackHandler = this;
            for (uint nTree = 0; nTree < folderScanResults.NumProductsEligibleForExport; nTree++)
            {
                NwSapAdminEngineLib.IUITreeNode clone = folderScanResults.get_ProductEligibleForExportGivenIndex(nTree).GetClone();
                // The clones go out with an empty condition, whatever the scanned node held.
                clone.Condition = "";
                if (head == null)
                {
                    head = clone;
                }
                else
                {
                    last.Next = clone;
                }
                last = clone;
            }
            return head;
        }

        private void SaveAndResetServer()
        {
            NwSapAdminEngineLib.INwSapAdminDataManager dataManager = adminEngine.DM;
            dataManager.SaveServerDatabase();
            dataManager.SaveActivityRecordsToDefaultPath();
            adminEngine.DE.ErrorManager.Reset();
            RefreshPackageTree();
            LoadAndRefreshServerHistory();
        }

        private void RefreshPackageTree()
        {
            packageTree.Nodes.Clear();
            // The old node no longer exists after Clear, so Delete Package gets null until the
            // user selects again.
            currentlySelectedNodeInPackageTree = null;
            foreach (NwSapAdminEngineLib.IPackageNode package in adminEngine.DM.Packages)
            {
                // The package is kept in Tag so Delete Package can recover it from the selected
                // node.
                packageTree.Nodes.Add(new TreeNode(package.Name) { Tag = package });
            }
        }

        private void LoadAndRefreshServerHistory()
        {
            serverHistoryList.Items.Clear();
            foreach (string[] activity in adminEngine.DE.ActivityRecorder.Activities)
            {
                // Each record's strings fill the columns in order: activity, description, result,
                // details, date.
                serverHistoryList.Items.Add(new ListViewItem(activity));
            }
        }

        /// <summary>
        /// Only the action name is shown; the index and count are not used.
        /// </summary>
        public void OnActionStarting(string strAction, uint uiIndex, uint uiCount)
        {
            statusPanelSapAdminState.Text = strAction;
        }

        public void OnExecuteComplete(ulong ulNumErrors)
        {
            m_dLogString("Execution completed with " + ulNumErrors + " error(s)");
        }

        public void OnFileExtracted(string strFileName)
        {
            // progressPage is assigned only by CreateAllUiPages, so that must have run before
            // extraction reports files.
            progressPage.Filename = strFileName;
            progressPage.Progress++;
        }

        private void menuItemImportProducts_Click(object sender, EventArgs e)
        {
            UseWizardImportProducts(strProductImportPath);
        }

        private void menuItemExportProducts_Click(object sender, EventArgs e)
        {
            UseWizardExportProducts(strProductExportPath);
        }

        private void menuItemPatchServer_Click(object sender, EventArgs e)
        {
            UseWizardExecutePatch("");
        }

        private void menuItemCheckServer_Click(object sender, EventArgs e)
        {
            UseWizardCheckServer();
        }

        private void menuItemDeletePackage_Click(object sender, EventArgs e)
        {
            DeletePackage(currentlySelectedNodeInPackageTree?.Tag as NwSapAdminEngineLib.IPackageNode);
        }

        private void packageTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            currentlySelectedNodeInPackageTree = e.Node;
        }
    }
}
