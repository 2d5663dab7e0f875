// Stand-in for the outside library NwSapSetupUiLib (the setup wizard pages), which cannot be had.
// Each page is a plain window; its texts go through the data exchange's GetStringGivenKey.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NwSapSetupUiLib
{
    public enum tagPageType { ptWelcomePage, ptFolderPathPage, ptTreePage, ptProgressPage, ptFinishPage }

    public enum WizPageResult { wprOk, wprBack, wprDone }

    public interface IUICallbacks { }

    public interface INwSapSetupDataExchange
    {
        string GetStringGivenKey(string strKey);
        NwSapAdminEngineLib.Variables Variables { get; }
    }

    public interface IUITreeNode
    {
        string Name { get; }
        bool Selected { get; set; }
        IUITreeNode Child { get; }
        IUITreeNode Next { get; }
    }

    public interface IFinishPage
    {
        string Description { get; set; }
        string ErrorsDocName { get; set; }
    }

    /// <summary>A page with a description and Back / Next / Cancel; Cancel or closing it answers wprDone.</summary>
    public class WizardPage : Form
    {
        protected readonly INwSapSetupDataExchange de;
        protected readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private readonly Label description = new Label { Dock = DockStyle.Top, Height = 80 };
        private readonly Button back = new Button { Text = "< Back" }, next = new Button { Text = "Next >" }, cancel = new Button { Text = "Cancel" };
        private WizPageResult result;

        public WizardPage(INwSapSetupDataExchange de, tagPageType type)
        {
            this.de = de;
            Type = type;
            Size = new Size(520, 380);
            StartPosition = FormStartPosition.CenterScreen;
            buttons.Controls.AddRange(new Control[] { cancel, next, back });
            Controls.AddRange(new Control[] { buttons, description });
            back.Click += (s, e) => End(WizPageResult.wprBack);
            next.Click += (s, e) => { if (Accept()) End(WizPageResult.wprOk); };
            cancel.Click += (s, e) => End(WizPageResult.wprDone);
        }

        public tagPageType Type { get; }
        public string Caption { get => Text; set => Text = value; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string NextBtnText { get => next.Text; set => next.Text = value; }
        public void EnableNextButton(bool bEnable) => next.Enabled = bEnable;
        public void EnableCancelButton(bool bEnable) => cancel.Enabled = bEnable;

        /// <summary>Shows the page until a button is pressed; the progress page is shown modeless and answers at once.</summary>
        public new WizPageResult Show()
        {
            SetMarkup(description, de.GetStringGivenKey(Description ?? ""));
            result = WizPageResult.wprDone;
            OnShowing();
            if (Type == tagPageType.ptProgressPage)
            {
                Visible = true;
                Application.DoEvents();
                return WizPageResult.wprOk;
            }
            ShowDialog();
            return result;
        }

        protected virtual void OnShowing() { }
        protected virtual bool Accept() => true;

        private void End(WizPageResult pageResult)
        {
            result = pageResult;
            Close();
        }

        /// <summary>Shows text markup as plain text, in red where the markup asks for red.</summary>
        protected static void SetMarkup(Label label, string strMarkup)
        {
            label.ForeColor = Regex.IsMatch(strMarkup, "color *[:=] *\"?red", RegexOptions.IgnoreCase) ? Color.Red : SystemColors.ControlText;
            label.Text = Regex.Replace(Regex.Replace(strMarkup, "<br */?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
        }

        protected void AddContent(Control control)
        {
            Controls.Add(control);
            control.BringToFront();
        }
    }

    public class FolderPathPage : WizardPage
    {
        private readonly Label subTitle = new Label { Dock = DockStyle.Top, Height = 40 }, information = new Label { Dock = DockStyle.Top, Height = 40 }, subFooter = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly TextBox path = new TextBox { Dock = DockStyle.Top };
        private readonly Button browse = new Button { Text = "Browse...", Dock = DockStyle.Top };
        private string strAdditionalInformation = "";

        public FolderPathPage(INwSapSetupDataExchange de) : base(de, tagPageType.ptFolderPathPage)
        {
            foreach (Control control in new Control[] { subTitle, path, browse, information, subFooter })
                AddContent(control);
            browse.Click += (s, e) => Browse();
        }

        public string SubTitle { get; set; }
        public string SubFooter { get; set; }
        public string PageVariable { get; set; }
        public bool PathValidation { get; set; }
        public bool DisplayFileSelectionDialog { get; set; }
        public bool ValidateAsServer { get; set; }
        public bool CheckRemotePathsForPendingReboots { get; set; }

        public void SetAdditionalDisplayInformation(string strInformation, bool bAppend) =>
            strAdditionalInformation = bAppend ? strAdditionalInformation + strInformation : strInformation;

        protected override void OnShowing()
        {
            SetMarkup(subTitle, de.GetStringGivenKey(SubTitle ?? ""));
            SetMarkup(information, strAdditionalInformation);
            SetMarkup(subFooter, SubFooter ?? "");
            path.Text = de.Variables.GetValue(PageVariable);
        }

        protected override bool Accept()
        {
            if (PathValidation && !Directory.Exists(path.Text))
            {
                SetMarkup(information, "<font color=\"red\">The folder '" + path.Text + "' does not exist.</font>");
                return false;
            }
            de.Variables.InsertVariable(PageVariable, path.Text);
            strAdditionalInformation = "";
            return true;
        }

        private void Browse()
        {
            if (DisplayFileSelectionDialog)
            {
                using (var dialog = new OpenFileDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        path.Text = dialog.FileName;
            }
            else
            {
                using (var dialog = new FolderBrowserDialog())
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        path.Text = dialog.SelectedPath;
            }
        }
    }

    public class TreePage : WizardPage
    {
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };

        public TreePage(INwSapSetupDataExchange de) : base(de, tagPageType.ptTreePage)
        {
            AddContent(tree);
            tree.AfterCheck += (s, e) => ((IUITreeNode)e.Node.Tag).Selected = e.Node.Checked;
        }

        public IUITreeNode ProductTree { get; set; }

        protected override void OnShowing()
        {
            tree.Nodes.Clear();
            AddNodes(tree.Nodes, ProductTree);
            tree.ExpandAll();
        }

        private static void AddNodes(TreeNodeCollection nodes, IUITreeNode node)
        {
            for (; node != null; node = node.Next)
            {
                var treeNode = new TreeNode(node.Name) { Tag = node, Checked = node.Selected };
                nodes.Add(treeNode);
                AddNodes(treeNode.Nodes, node.Child);
            }
        }
    }

    public class ProgressPage : WizardPage
    {
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label file = new Label { Dock = DockStyle.Top };

        public ProgressPage(INwSapSetupDataExchange de) : base(de, tagPageType.ptProgressPage)
        {
            buttons.Visible = false;
            AddContent(bar);
            AddContent(file);
        }

        public uint ProgressMax { get => (uint)bar.Maximum; set => bar.Maximum = (int)value; }

        public uint Progress
        {
            get => (uint)bar.Value;
            set
            {
                bar.Value = Math.Min((int)value, bar.Maximum);
                Application.DoEvents();
            }
        }

        public string Filename
        {
            get => file.Text;
            set
            {
                file.Text = value;
                Application.DoEvents();
            }
        }

        protected override void OnShowing() => bar.Value = 0;

        public void EndPage() => Hide();
    }

    public class FinishPage : WizardPage, IFinishPage
    {
        private readonly Label errors = new Label { Dock = DockStyle.Top, Height = 60, ForeColor = Color.Red };

        public FinishPage(INwSapSetupDataExchange de) : base(de, tagPageType.ptFinishPage)
        {
            NextBtnText = "Finish";
            AddContent(errors);
        }

        public bool DisplayError { get; set; }
        public string ErrorsDocName { get; set; }

        protected override void OnShowing() => errors.Text = DisplayError ? "The errors are listed in: " + ErrorsDocName : "";
    }

    /// <summary>Holds the standard pages and walks the inserted ones; shows its progress page while the engine executes.</summary>
    public class NwSapSetupUIManagerClass : NwSapAdminEngineLib.ISvrEngineEvents, NwSapAdminEngineLib.IActionEventHandler
    {
        private readonly List<WizardPage> pages = new List<WizardPage>();

        public WizardPage WelcomePage { get; private set; }
        public FolderPathPage FolderPathPage { get; private set; }
        public TreePage TreePage { get; private set; }
        public ProgressPage ProgressPage { get; private set; }
        public FinishPage FinishPage { get; private set; }

        public void Initialize(bool bUnattended, INwSapSetupDataExchange de)
        {
            WelcomePage = new WizardPage(de, tagPageType.ptWelcomePage);
            FolderPathPage = new FolderPathPage(de);
            TreePage = new TreePage(de);
            ProgressPage = new ProgressPage(de);
            FinishPage = new FinishPage(de);
        }

        public void InsertUIPage(WizardPage page)
        {
            if (!pages.Contains(page))
                pages.Add(page);
        }

        // The stand-in's pages call no handler back: the tree nodes tell the scan's own callback of each selection.
        public void RegisterUICallbackHandler(tagPageType pageType, IUICallbacks handler) { }

        /// <summary>Shows the pages from the index on; returns on Next of the last page or on Cancel, with the index of that page.</summary>
        public void ShowStdInstWizGivenIndex(uint uiIndex, out uint uiGotoPage, out tagPageType pageType, out WizPageResult pageResult)
        {
            int i = (int)uiIndex;
            while (true)
            {
                pageResult = pages[i].Show();
                if (pageResult == WizPageResult.wprBack)
                    i = Math.Max(i - 1, 0);
                else if (pageResult == WizPageResult.wprDone || i == pages.Count - 1)
                    break;
                else
                    i++;
            }
            uiGotoPage = (uint)i;
            pageType = pages[i].Type;
        }

        public void EmptyWizardPagesCollection() => pages.Clear();

        public void FlushMemory()
        {
            foreach (WizardPage page in new WizardPage[] { WelcomePage, FolderPathPage, TreePage, ProgressPage, FinishPage })
                page.Dispose();
        }

        public void OnActionStarting(string strAction, uint uiIndex, uint uiCount)
        {
            if (!ProgressPage.Visible)
            {
                ProgressPage.ProgressMax = uiCount;
                ProgressPage.Show();
            }
            ProgressPage.Filename = strAction;
            ProgressPage.Progress = uiIndex + 1;
        }

        public void OnExecuteComplete(ulong ulNumErrors)
        {
            if (ProgressPage.Visible)
                ProgressPage.EndPage();
        }
    }
}
