namespace NwSapSetupAdmin
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItemServer;
        private System.Windows.Forms.MenuItem menuItemImportProducts;
        private System.Windows.Forms.MenuItem menuItemExportProducts;
        private System.Windows.Forms.MenuItem menuItemPatchServer;
        private System.Windows.Forms.MenuItem menuItemCheckServer;
        private System.Windows.Forms.MenuItem menuItemDeletePackage;
        private System.Windows.Forms.TreeView packageTree;
        private System.Windows.Forms.Splitter splitter;
        private System.Windows.Forms.ListView serverHistoryList;
        private System.Windows.Forms.ColumnHeader columnActivity;
        private System.Windows.Forms.ColumnHeader columnDescription;
        private System.Windows.Forms.ColumnHeader columnResult;
        private System.Windows.Forms.ColumnHeader columnDetails;
        private System.Windows.Forms.ColumnHeader columnDate;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.StatusBarPanel statusPanelSapAdminState;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemServer = new System.Windows.Forms.MenuItem();
            this.menuItemImportProducts = new System.Windows.Forms.MenuItem();
            this.menuItemExportProducts = new System.Windows.Forms.MenuItem();
            this.menuItemPatchServer = new System.Windows.Forms.MenuItem();
            this.menuItemCheckServer = new System.Windows.Forms.MenuItem();
            this.menuItemDeletePackage = new System.Windows.Forms.MenuItem();
            this.packageTree = new System.Windows.Forms.TreeView();
            this.splitter = new System.Windows.Forms.Splitter();
            this.serverHistoryList = new System.Windows.Forms.ListView();
            this.columnActivity = new System.Windows.Forms.ColumnHeader();
            this.columnDescription = new System.Windows.Forms.ColumnHeader();
            this.columnResult = new System.Windows.Forms.ColumnHeader();
            this.columnDetails = new System.Windows.Forms.ColumnHeader();
            this.columnDate = new System.Windows.Forms.ColumnHeader();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusPanelSapAdminState = new System.Windows.Forms.StatusBarPanel();
            ((System.ComponentModel.ISupportInitialize)(this.statusPanelSapAdminState)).BeginInit();
            this.SuspendLayout();
            //
            // mainMenu
            //
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this.menuItemServer });
            this.menuItemServer.Text = "&Server";
            this.menuItemServer.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.menuItemImportProducts, this.menuItemExportProducts, this.menuItemPatchServer, this.menuItemCheckServer, this.menuItemDeletePackage });
            this.menuItemImportProducts.Text = "Import Products...";
            this.menuItemImportProducts.Click += new System.EventHandler(this.menuItemImportProducts_Click);
            this.menuItemExportProducts.Text = "Export Products...";
            this.menuItemExportProducts.Click += new System.EventHandler(this.menuItemExportProducts_Click);
            this.menuItemPatchServer.Text = "Patch Server...";
            this.menuItemPatchServer.Click += new System.EventHandler(this.menuItemPatchServer_Click);
            this.menuItemCheckServer.Text = "Check Server...";
            this.menuItemCheckServer.Click += new System.EventHandler(this.menuItemCheckServer_Click);
            this.menuItemDeletePackage.Text = "Delete Package";
            this.menuItemDeletePackage.Click += new System.EventHandler(this.menuItemDeletePackage_Click);
            //
            // packageTree
            //
            this.packageTree.Dock = System.Windows.Forms.DockStyle.Left;
            this.packageTree.HideSelection = false;
            this.packageTree.Width = 220;
            this.packageTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.packageTree_AfterSelect);
            //
            // serverHistoryList
            //
            this.serverHistoryList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.columnActivity, this.columnDescription, this.columnResult, this.columnDetails, this.columnDate });
            this.serverHistoryList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.serverHistoryList.FullRowSelect = true;
            this.serverHistoryList.View = System.Windows.Forms.View.Details;
            this.columnActivity.Text = "Activity";
            this.columnActivity.Width = 120;
            this.columnDescription.Text = "Description";
            this.columnDescription.Width = 200;
            this.columnResult.Text = "Result";
            this.columnResult.Width = 80;
            this.columnDetails.Text = "Details";
            this.columnDetails.Width = 200;
            this.columnDate.Text = "Date";
            this.columnDate.Width = 120;
            //
            // statusBar
            //
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] { this.statusPanelSapAdminState });
            this.statusBar.ShowPanels = true;
            this.statusPanelSapAdminState.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(900, 520);
            this.Controls.Add(this.serverHistoryList);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.packageTree);
            this.Controls.Add(this.statusBar);
            this.Menu = this.mainMenu;
            this.Text = "Installation Server Administration";
            ((System.ComponentModel.ISupportInitialize)(this.statusPanelSapAdminState)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
