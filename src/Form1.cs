/*
 * Runs the admin wizards behind the main form: exporting products to another location, importing
 * products from a folder, patching the installation server, checking it for missing files, and
 * deleting a package. Each wizard builds a fresh UI manager and page set, binds the folder page to
 * an engine variable, and shows pages in a loop that dispatches on the returned page type. A
 * chosen folder is scanned by the engine, the admin's ticked tree nodes are turned into engine
 * actions, and Execute runs them. The error manager's count then picks the finish page text and
 * the activity record. The wizard fields, adminEngine and rebootManager are shared across all of
 * these methods.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics; //to get/process environment % variables
using NwSapSetupUiLib;
using NwSapAdminEngineLib;
using System.Xml;             //for the Settings
using System.Threading;       //for the Thread
using Microsoft.Win32;        //for Registries
using System.Management;      //for the UAC OsBuild interrogation

namespace NwSapSetupAdmin
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
	public partial class Form1 : System.Windows.Forms.Form, NwSapAdminEngineLib.IUITreeNodeCallback, NwSapAdminEngineLib.IActionEventHandler, NwSapAdminEngineLib.ISvrEngineEvents
		                                                  , NwSapAdminEngineLib.ICabinetSessionCallback

	{

        /// <summary>
        /// Scans a folder and returns its import-eligible products as a new Next-linked list, with
        /// the scan results passed back through the out parameter. An empty path gives null for
        /// both. A failed scan gives null for both. A scan with no eligible products gives a null
        /// list but non-null scan results.
        /// </summary>
        private NwSapAdminEngineLib.IUITreeNode GetImportTreeGivenFolder(string strFolderPath, out NwSapAdminEngineLib.IScanResults folderScanResults)
        {
            NwSapAdminEngineLib.IUITreeNode head = null;

            // Assigned first so every early return leaves the out parameter defined.
            folderScanResults = null; // ScanResults to be updated when we actually call the scan

            if (strFolderPath.Length > 0)
            {
                // The scan results stay with the caller, which later hands them to the engine's
                // import calls.
                folderScanResults = adminEngine.DM.ScanLocationForProducts(strFolderPath);

                if (folderScanResults == null)
                {
                    return null;
                }


                // The form becomes the tree worker's callback target, so node selection events
                // arrive at its own tree-callback methods.
                folderScanResults.TreeWorker.CallbackHandler = this;
                // last tracks the tail so each append costs one step instead of a walk from the
                // head.
                NwSapAdminEngineLib.IUITreeNode last = null;
                // Indices run from 0 to the eligible count minus one. For example, with 3 eligible
                // and index 1 returning null, the list becomes the clones of 0 and 2, in that
                // order.
                for (uint nTree = 0; nTree < folderScanResults.NumProductsEligibleForImport; nTree++)
                {
                    NwSapAdminEngineLib.IUITreeNode tree = folderScanResults.get_ProductEligibleForImportGivenIndex(nTree);

                    if (tree != null)
                    {
                        // The list is built from clones, and only the clones get their Condition
                        // cleared and their Next links rewired.
                        NwSapAdminEngineLib.IUITreeNode clone = tree.GetClone();

                        clone.Condition = "";

                        if (head == null)
                        {
                            head = clone;
                            last = clone;
                        }
                        else
                        {
                            last.Next = clone;
                            last = last.Next;
                        }
                    }
                }
            }
            return head;
        }


        private void UseWizardExportProducts(string strExportPath)
        {
            // The empty line separates this wizard's entries in the log from earlier output.
            m_dLogString("");
            m_dLogString("Admin's choice: 'Export Products'");
          
            // Each run gets a fresh UI manager. The shared page fields are then recreated against
            // it by CreateAllUiPages, so the page settings below apply only to this run.
            wizardUI = new NwSapSetupUiLib.NwSapSetupUIManagerClass();
            wizardUI.Initialize(false, adminEngine.DE);
            // The wizard receives engine events until the matching removal at the end of the
            // method.
            adminEngine.AddEngineEventsHandler(wizardUI);
            wizardUI.RegisterUICallbackHandler(tagPageType.ptTreePage, adminEngine.DM);
            wizardUI.RegisterUICallbackHandler(tagPageType.ptTreePage, adminEngine.DM);
            CreateAllUiPages(ref this.wizardUI);
            //set their individual and common titles
            string strLocalTitle = adminEngine.DE.GetStringGivenKey("ProductExportPageTitle");
            // Every page shares one localized title looked up by key.
            welcomePage.Caption = strLocalTitle;
            folderPathPage.Caption = strLocalTitle;
            treePage.Caption = strLocalTitle;
            progressPage.Caption = strLocalTitle;
            finishPage.Caption = strLocalTitle;

            welcomePage.Description = adminEngine.DE.GetStringGivenKey("ProductExportWelcomePageDescription");
            folderPathPage.SubTitle = adminEngine.DE.GetStringGivenKey("ProductExportFolderPagePrompt");
            folderPathPage.ValidateAsServer = true;
            // A caller-supplied path pre-fills the folder page. Otherwise the variable holds
            // prompt text for the admin to replace.
            if (strExportPath.Length > 0)
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminExportFolder", strExportPath);
            }
            else
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminExportFolder", "Please browse to the \"Setup\" folder of a valid installation source");
            }
            // The folder page reads and writes this variable. The loop later fetches the admin's
            // choice from it by the same name.
            folderPathPage.PageVariable = "SapAdminExportFolder";
            folderPathPage.CheckRemotePathsForPendingReboots = true;
            folderPathPage.PathValidation = true;

            // Only the welcome and folder pages are inserted into the standard wizard. The tree
            // and finish pages are shown directly by the loop.
            wizardUI.InsertUIPage(welcomePage);
            wizardUI.InsertUIPage(folderPathPage);


            uint uiWizardGotoPage = 0;
            NwSapSetupUiLib.tagPageType curType = 0;

            // Starts as a value other than wprDone so the loop body runs at least once.
            WizPageResult wizardState = (WizPageResult)(-2);

            // Head of the Next-linked list shown on the tree page. The tree-page case walks it to
            // collect the selected nodes.
            NwSapAdminEngineLib.IUITreeNode listOfProductsEligibleForExport = null;
            string strFolderPath = ""; // Path containing products eligible for Export
            NwSapAdminEngineLib.IScanResults folderScanResults = null; // folder Scan Results

            uint displayIndex = 0; // start with welcome page
            // When true, the loop skips the standard wizard and dispatches on the curType it set
            // itself. That is how it moves from the tree page to the finish page without
            // redisplaying earlier pages.
            bool skipDialogs = false;
            while (wizardState != WizPageResult.wprDone)
            {
                this.Enabled = false;
                if (skipDialogs == false)
                {
                    // Shows the standard pages from displayIndex onward. It reports the page that
                    // ended the run, the index to return to, and the admin's result.
                    wizardUI.ShowStdInstWizGivenIndex(displayIndex, out uiWizardGotoPage, out curType, out wizardState);
                }
                switch (curType)
                {
                    // Ok on the folder page stores the path and readies the reboot manager. It
                    // then scans the folder and either shows the tree page or sends the admin back
                    // with a message.
                    case tagPageType.ptFolderPathPage:
                        {
                            if (wizardState == WizPageResult.wprOk) // sure to show...
                            {
                                strFolderPath = adminEngine.DE.Variables.GetValue("SapAdminExportFolder");
                                // Also kept in a form field so the chosen export path outlives
                                // this method.
                                strProductExportPath = strFolderPath;
                                // A UNC path gives the reboot manager just the server name. For
                                // "\\\\srv\\share\\Setup", removing the leading two backslashes
                                // leaves "srv\\share\\Setup". The next backslash is at index 3, so
                                // cutting from there leaves "srv". A local path passes an empty
                                // string.
                                if (strFolderPath.StartsWith("\\\\"))
                                {
                                    string strUncRootFolderPath = strFolderPath.Remove(0, 2); //first remove the "\\"
                                    int remIndex = strUncRootFolderPath.IndexOf("\\"); //remove the sub-folder path including up to the second backslash of the UNC path
                                    string strSrvRootFolderPath = strUncRootFolderPath.Remove(remIndex, strUncRootFolderPath.Length - remIndex);

                                    rebootManager.Initialize(strSrvRootFolderPath);
                                }
                                else
                                {
                                    rebootManager.Initialize("");
                                }

                                // The scan results from this call feed the action formulation, the
                                // export call and the database save in the tree-page case.
                                listOfProductsEligibleForExport = GetExportTreeGivenFolder(strProductExportPath, out folderScanResults);

                                if (listOfProductsEligibleForExport != null)
                                {
                                    m_dLogString("Logging Tree to be displayed for Product Export...");
                                    listOfProductsEligibleForExport.Log();
                                    // The engine-library node is handed to the UI-library tree
                                    // page as its product tree through a cast.
                                    treePage.ProductTree = listOfProductsEligibleForExport as NwSapSetupUiLib.IUITreeNode;

                                    // The tree page is shown directly. Its type and result replace
                                    // the wizard's, and skipDialogs makes the next pass dispatch
                                    // to the tree-page case.
                                    wizardState = treePage.Show();
                                    curType = treePage.Type;
                                    skipDialogs = true;
                                }
                                else
                                {
                                    // Nothing to show, so the wizard restarts at the page it
                                    // named. skipDialogs is still false, so the folder page
                                    // reappears with the red note beneath it.
                                    displayIndex = uiWizardGotoPage;
                                    folderPathPage.SetAdditionalDisplayInformation("<Font Color=\"Red\">The Installation Server does not contain any product not already available in the export location!</Font>", false);
                                }
                            }
                            break; // folder page Ok / Back
                        }
                    case tagPageType.ptTreePage: // Tree page
                        {
                            // Ok collects the ticked nodes, turns each into export actions and
                            // runs them. It then sets up the finish page and saves the remote
                            // databases.
                            if (wizardState == WizPageResult.wprOk)
                            {
                                ArrayList selectedNodes = new ArrayList();
                                // This walk consumes the local list reference, leaving it null. A
                                // later folder-page Ok rebuilds it from a new scan.
                                while (listOfProductsEligibleForExport != null)
                                {
                                    if (listOfProductsEligibleForExport.Selected == true)
                                    {
                                        selectedNodes.Add(listOfProductsEligibleForExport);
                                    }
                                    listOfProductsEligibleForExport = listOfProductsEligibleForExport.Next;
                                }

                               // The wizard is registered for action events before Execute, so it
                               // receives them while the actions run.
                               adminEngine.ActionsEventRegistrar.RegisterHandler(this.wizardUI);

                                foreach (NwSapAdminEngineLib.IUITreeNode tree in selectedNodes)
                                {
                                    // The path guard is checked per node. With an empty path, no
                                    // export actions are formulated at all.
                                    if (strFolderPath.Length > 0)
                                    {
                                        adminEngine.FormulateActionsToExportProduct(strFolderPath, tree.Guid, folderScanResults as NwSapAdminEngineLib.ScanResults);
                                        }
                                    }
                    
                                // loop through and selected trees to export...
                                adminEngine.ExportPackages(folderScanResults as NwSapAdminEngineLib.ScanResults);
                       
                                skipDialogs = true;
                                // Runs every action queued by the calls above. Its errors
                                // accumulate in the error manager, which the next check reads.
                                adminEngine.Execute();
                  
                                if (adminEngine.DE.ErrorManager.NumErrors > 0)
                                {
                                    // The name joins hour, minute, day, month and year with one
                                    // underscore and no padding. Hour 14 and minute 5 produce
                                    // "145". The %ProgramFiles% token is passed on unresolved.
                                    string fileErrorDocName = "%ProgramFiles%\\SAP\\SAPsetup\\Errors\\SapAdminErrors_"
                                                                       + System.DateTime.Now.Hour + System.DateTime.Now.Minute + "_" + System.DateTime.Now.Day + System.DateTime.Now.Month + System.DateTime.Now.Year +
                                                                         ".xml";

                                    adminEngine.DE.ErrorManager.SerializeErrors(fileErrorDocName);

                                    // The finish page is pointed at the document name the error
                                    // manager reports after serializing, not at the string built
                                    // above.
                                    finishPage.ErrorsDocName = adminEngine.DE.ErrorManager.ErrorDocName;
                                    finishPage.DisplayError = true;
                                    finishPage.Description = "ProductExportFinishPageFailed";
                                }
                                else
                                {
                                 wizardUI.FinishPage.Description="ProductExportFinishPageSuccess";
                                }
                                // Together with skipDialogs, this sends the next pass straight to
                                // the finish-page case.
                                curType = finishPage.Type; //go on to the finish page
                              
                                  // Runs after Execute whatever the error count, using the same
                                  // scan results.
                                  adminEngine.DM.SaveRemoteDatabases(folderScanResults as NwSapAdminEngineLib.ScanResults);
                              
                            }
                            // Back returns to the wizard page index reported by the last standard
                            // run and re-enables the standard pages.
                            if (wizardState == WizPageResult.wprBack)
                            {
                                displayIndex = uiWizardGotoPage;
                                skipDialogs = false;
                            }
                            break;
                        }

                    // This case ends the loop by setting wprDone after the finish page closes.
                    case tagPageType.ptFinishPage:
                        {
                          
							// Cancel is switched off because the work has already run.
							finishPage.EnableCancelButton(false);
                            finishPage.Show();//show the finish page after the transfer
                            wizardState = WizPageResult.wprDone;
                            // Here the reboot information is saved unconditionally. The import
                            // wizard does so only when a reboot is pending.
                            rebootManager.ConfigureRebootSvcSaveInfo();
                            // No Stopping here!!!
                            break;
                        }

                } // switch
                // The form is disabled while a wizard page is up and re-enabled after each pass.
                this.Enabled = true;
            } // while (wizard not done)

            // Balances the AddEngineEventsHandler call at the start of the method.
            adminEngine.RemoveEngineEventsHandler(wizardUI);
            this.Focus();
        }

        /// <summary>
        /// Accepts a patch file only if it exists and its version resource has a company name
        /// starting with the expected prefix. A missing file gives false, as does a file with no
        /// company name. The path is taken by ref but is not changed here.
        /// </summary>
        private bool CheckPatchExe(ref string strPatchPathFileName)
        {
              bool bIsValidPatch = false;
              if (File.Exists(strPatchPathFileName))
              {
                  FileVersionInfo fileVersionInfo =
                   FileVersionInfo.GetVersionInfo(strPatchPathFileName);
                  // The null check runs before StartsWith, so a file without a company name gives
                  // false instead of throwing.
                  bIsValidPatch = fileVersionInfo.CompanyName != null && fileVersionInfo.CompanyName.StartsWith("SAP");
              }
              return bIsValidPatch;
        }

        /// <summary>
        /// Lets the admin pick a patch file and validates it. It then unpacks the cabinet into a
        /// time-stamped temp folder and scans its Setup folder. If the patch updates anything on
        /// the server, it hands over to the updater executable and exits the application. Otherwise
        /// it removes the extracted files with the smart deleter.
        /// </summary>
        private void UseWizardExecutePatch(string strPatchPath)
        {
            m_dLogString("");
            m_dLogString("Admin's choice: 'Patch Server'");
            // A fresh UI manager and page set serve this run. Unlike import and export, no engine
            // events handler is added here.
            wizardUI = new NwSapSetupUiLib.NwSapSetupUIManagerClass();
            wizardUI.Initialize(false, adminEngine.DE);
            CreateAllUiPages(ref this.wizardUI);
            //set their individual and common titles
            string strLocalTitle = adminEngine.DE.GetStringGivenKey("PatchServerPageTitle");
            welcomePage.Caption = strLocalTitle;
            folderPathPage.Caption = strLocalTitle;
            treePage.Caption = strLocalTitle;
            progressPage.Caption = strLocalTitle;
            finishPage.Caption = strLocalTitle;

            // All five pages share the same header image.
            welcomePage.Image = "MainTitle2.jpg";
            folderPathPage.Image = "MainTitle2.jpg";
            treePage.Image = "MainTitle2.jpg";
            progressPage.Image = "MainTitle2.jpg";
            finishPage.Image = "MainTitle2.jpg";
            welcomePage.Description = adminEngine.DE.GetStringGivenKey("PatchServerWelcomePageDescription");
            folderPathPage.SubTitle = adminEngine.DE.GetStringGivenKey("PatchServerFolderPagePrompt");
            progressPage.Description = adminEngine.DE.GetStringGivenKey("PatchServerProgressPageDescription");
            if (strPatchPath.Length > 0)
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminImportFolder", strPatchPath);
            }
            else
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminImportFolder", "Please browse to the patch file...");
            }
            // The folder page is bound to SapAdminImportFolder here, then rebound to
            // SapAdminPatchPath further down. The later binding is the one in force when the
            // wizard shows.
            folderPathPage.PageVariable = "SapAdminImportFolder";

            wizardUI.InsertUIPage(welcomePage);
            wizardUI.InsertUIPage(folderPathPage);

            if (strPatchPath.Length > 0)
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminPatchPath", strPatchPath);
            }
            else
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminPatchPath", "Please browse to a SAP Patch File...");
            }
            folderPathPage.PageVariable = "SapAdminPatchPath";
            // The folder page opens a file picker, because a patch is a single file rather than a
            // folder.
            folderPathPage.DisplayFileSelectionDialog = true;

            wizardUI.InsertUIPage(welcomePage);
            wizardUI.InsertUIPage(folderPathPage);

            uint uiWizardGotoPage = 0;
            NwSapSetupUiLib.tagPageType curType = 0;

            WizPageResult wizardState = (WizPageResult)(-2);

            uint displayIndex = 0; // start with welcome page
            // Set once a valid patch is chosen. This ends the loop while wizardState is still the
            // folder page's Ok.
            bool boolExit = false;
            // Only the folder-page result is acted on. Any other page returning keeps the loop
            // going unless the wizard reports wprDone.
            while (wizardState != WizPageResult.wprDone && !boolExit)
            {
                this.Enabled = false;
                wizardUI.ShowStdInstWizGivenIndex(displayIndex, out uiWizardGotoPage, out curType, out wizardState);

                switch (curType)
                {
                    case tagPageType.ptFolderPathPage:
                        {
                            if (wizardState == WizPageResult.wprOk) // sure to show...
                            {
                                    // The chosen file is read back from the variable the folder
                                    // page is bound to.
                                    string strPatchPathFilename = adminEngine.DE.Variables.GetValue("SapAdminPatchPath");
                                   
                                    // A valid file becomes the patch path and ends the loop. An
                                    // invalid one resets the prompt and returns to the folder page
                                    // with a red footer.
                                    if (CheckPatchExe(ref strPatchPathFilename))
                                    {
                                        strPatchPath = strPatchPathFilename;
                                        boolExit = true;
                                    }
                                    else
                                    {
                                        adminEngine.DE.Variables.InsertVariable("SapAdminPatchPath", "Please browse to a \"valid\" SAP Patch File...");
                                        displayIndex = uiWizardGotoPage;
                                        folderPathPage.SubFooter = "<a style=\"color:red;font-weight:bold\">Please browse to a valid patch file supplied by SAP...</a>";
                                    }
                                 
                            }
                        } break;
                }

                this.Enabled = true;

                // The form takes focus back after every pass.
                this.Focus();}

            // boolExit is true
            if (wizardState == WizPageResult.wprOk)
            {
                DateTime timeCur = System.DateTime.Now;      
                // The format yields two-digit month and day, an underscore, then the 24-hour hour
                // and minutes. This keeps repeated runs in separate folders.
                string timeComponent = String.Format("{0:MM}",timeCur)+String.Format("{0:dd}",timeCur)+"_"+String.Format("{0:HH}",timeCur)+String.Format("{0:mm}",timeCur);
            
                string strCabinetPath = "";
                FileInfo fileInfo = new FileInfo(strPatchPath);
                string strPatchFileExt = fileInfo.Extension.ToLower(); 
                // Drops the last four characters of the file name. For example, "patch.exe"
                // becomes "patch", which names the base folder under %temp%.
                string strPatchFileWithoutExt = fileInfo.Name.Remove(fileInfo.Name.Length - 4);
         
                string strBasePotentialExtractDir = adminEngine.DE.Variables.ResolveString("%temp%\\") + strPatchFileWithoutExt;
                // The extract folder nests inside the base folder. The base folder is what the
                // updater or smart deleter is later told to remove.
                string strPotentialExtractDir = strBasePotentialExtractDir + "\\" + "sap" + timeComponent;
                Directory.CreateDirectory(strPotentialExtractDir);

                // An executable patch is run with /Detach to write its cabinet beside the extract
                // folder, ending in ".cab". A ".cab" patch is used in place.
                if (strPatchFileExt == ".exe")
                {
                    Process cabinetExtractor = new Process();
                   strCabinetPath=strPotentialExtractDir + ".cab";
                
                    cabinetExtractor.StartInfo.Arguments = "/Detach=\"" + strCabinetPath + "\" /Silent";
                    cabinetExtractor.StartInfo.FileName = strPatchPath;

                    if (cabinetExtractor.Start())
                    {
                        this.m_dLogString("Detached Cabinet File from: " + cabinetExtractor.StartInfo.FileName + " to: " + cabinetExtractor.StartInfo.Arguments);
                        // Waits so the cabinet file exists before the session below opens it.
                        cabinetExtractor.WaitForExit();
                    }    
                    else
                    {
                        this.m_dLogString("Failure in detaching Cabinet File from: " + cabinetExtractor.StartInfo.FileName + " to: " + cabinetExtractor.StartInfo.Arguments);
                         
                    }
                    cabinetExtractor.Dispose();
               }
                else if (strPatchFileExt == ".cab")
                {
                    strCabinetPath = strPatchPath;
                }
                
                        NwSapAdminEngineLib.ICabinetSession cabSession = adminEngine.DE.CreateCabinetSession();
                        // Opening the cabinet also yields its entry count. A count of zero skips
                        // extraction, validation and cleanup entirely.
                        uint uiNumEntries = cabSession.OpenCabinetGetCount(strCabinetPath);
                        
                if (uiNumEntries > 0)

                {

                    progressPage.Caption = "SAPSetup Installation Server Patch";
                    progressPage.Description = "The patch is being validated ...";
                    // The progress bar's range equals the cabinet's entry count.
                    progressPage.ProgressMax = uiNumEntries;

                    // Registered before Extract so the form's cabinet callbacks are wired during
                    // extraction.
                    cabSession.AddCallBackHandler(this);

                    progressPage.Show();

                    // Extracts into the time-stamped folder. The scan below expects a Setup folder
                    // inside it.
                    cabSession.Extract(strPotentialExtractDir);

                    progressPage.Filename = "Validating patch: Please wait... ";

                    // Get Product Name[s] and Version[s] from Cabinet File.
                       
                        string strSource = strPotentialExtractDir + "\\" + "Setup";

                       //strSource is extracted from Cab already..
                       //Now its time to scan it to see if its a valid patch, that can be used to update current server!
                        NwSapAdminEngineLib.IScanResults patchScan=adminEngine.DM.ScanLocationForProducts(strSource);
                     
                  
                    progressPage.EndPage();
                        // A null scan leaves the finish page with its earlier settings. Only a
                        // non-null scan sets the Next or no-update wording.
                        if (patchScan != null)
                        {
                            // Next is offered only when the scan finds products that the patch
                            // would update on the server.
                            if (patchScan.NumProductsToUpdateOnServer > 0)
                            {
                                finishPage.NextBtnText = "Next >";
                                finishPage.Description = "The Patch is valid. Please ensure that the Installation Server is not in use. <BR> <BR> Click \"Next\" to apply the patch. SapAdmin will need to close to complete the patch process";
                                finishPage.EnableCancelButton(true);
                            }
                            else
                            {
                                finishPage.Description = "The Patch either belongs to a product not on the Installation Server or does not contain any updated components";
                                finishPage.EnableCancelButton(true);
                                finishPage.EnableNextButton(false);
                            }
                        }
                      

                        wizardState = finishPage.Show();

                        // Only a cabinet detached from an executable is deleted. A cabinet the
                        // admin supplied directly is left alone.
                        if (strPatchFileExt == ".exe") // a cabinet given as the patch is the admin's own
                        {
                            m_dLogString("Deleting extracted cabinet: " + strCabinetPath);
                            File.Delete(strCabinetPath);
                        }
                       
                        
                              // The count is checked again, so Ok alone cannot launch the updater
                              // without something to update.
                              if (wizardState == WizPageResult.wprOk && patchScan != null && patchScan.NumProductsToUpdateOnServer>0)
                        {

                            //UpdateSvr Path can be made from patch path...
                            string strLaunchUpdateSvrPath = strSource + "\\NwUpdateInstServer.exe";
                            // The updater gets the application's own folder as its destination. It
                            // is told to restart the admin tool with its finish page and to remove
                            // the base extract folder.
                            string strArgToLaunch = "/Patch /Dest=\"" + System.Windows.Forms.Application.StartupPath + "\" /noDLG" + " /StartSapAdmin /ShowFinishPage" + " /rmdir=\"" + strBasePotentialExtractDir + "\"";

                            this.m_dLogString("SapAdmin will now patch the Installation Server by invoking: " + strLaunchUpdateSvrPath + " " + strArgToLaunch);

                            Process updSvr = new Process();
                            updSvr.StartInfo.Arguments = strArgToLaunch;
                            updSvr.StartInfo.FileName = strLaunchUpdateSvrPath;

                            if (updSvr.Start())
                            {
                                this.m_dLogString("SapAdmin has started NwUpdateInstServer successsfully - will now quit for patch to continue...");
                                // The application exits once the updater starts, which lets the
                                // patch continue in the updater.
                                System.Windows.Forms.Application.Exit();
                                return;
                            }
                            else
                            {
                                // If the start fails, the status bar shows the failed command line
                                // and the extracted files remain.
                                statusPanelSapAdminState.Text = "There has been an error in executing - " + strLaunchUpdateSvrPath + " " + strArgToLaunch;
                                return;
                            }
                                             }
                        else
                        {
                          // With no patch to apply, the smart deleter utility is written to %temp%
                          // and launched on the base extract folder to remove the unpacked files.
                          NwSapAdminEngineLib.ISapSmartDeleter pSmartDeleter = adminEngine.DE.SmartDeleter;
                          string strUtilityPath = adminEngine.DE.Variables.ResolveString("%temp%");
                          strUtilityPath += "\\" + "SapAdmSmartDel.exe";
                          pSmartDeleter.EjectUtility(strUtilityPath, false);
                          pSmartDeleter.Launch(strBasePotentialExtractDir, 0, "", false);
                        }

                    
                }

            }//ending if wizardstate is OK
        } //UseWizardExecutePatch

        /// <summary>
        /// Lets the admin pick a source folder and scans it for products not yet on the server. It
        /// shows those on a tree page, queues import actions for the ticked ones and runs them. The
        /// result is recorded in the activity history, and the UI manager is torn down at the end.
        /// </summary>
        private void UseWizardImportProducts(string strImportPath)
        {
            m_dLogString("");
            m_dLogString("Admin's choice: 'Import Products'");
            wizardUI = new NwSapSetupUiLib.NwSapSetupUIManagerClass();
            wizardUI.Initialize(false, adminEngine.DE);
            // The wizard receives engine events until removed after the loop.
            adminEngine.AddEngineEventsHandler(wizardUI);
            // Registers the engine's DM as the tree page's UI callback handler.
            wizardUI.RegisterUICallbackHandler(tagPageType.ptTreePage, adminEngine.DM);
            CreateAllUiPages(ref this.wizardUI);
            //set their individual and common titles
            string strLocalTitle = adminEngine.DE.GetStringGivenKey("ProductImportPageTitle");
            welcomePage.Caption = strLocalTitle;
            folderPathPage.Caption = strLocalTitle;
            treePage.Caption = strLocalTitle;
            progressPage.Caption = strLocalTitle;
            finishPage.Caption = strLocalTitle;
            welcomePage.Image = "MainTitle2.jpg";
            folderPathPage.Image = "MainTitle2.jpg";
            treePage.Image = "MainTitle2.jpg";
            progressPage.Image = "MainTitle2.jpg";
            finishPage.Image = "MainTitle2.jpg";
            welcomePage.Description = adminEngine.DE.GetStringGivenKey("ProductImportWelcomePageDescription");
            folderPathPage.SubTitle = adminEngine.DE.GetStringGivenKey("ProductImportFolderPagePrompt");
            progressPage.Description = adminEngine.DE.GetStringGivenKey("ProductImportProgressPageDescription");
            // The folder page validates the path as a server location and checks remote paths for
            // pending reboots.
            folderPathPage.ValidateAsServer = true;
            folderPathPage.CheckRemotePathsForPendingReboots = true;
            if (strImportPath.Length > 0)
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminImportFolder", strImportPath);
            }
            else
            {
                adminEngine.DE.Variables.InsertVariable("SapAdminImportFolder", "Please browse to the \"Setup\" folder of a valid installation source");
            }
            folderPathPage.PageVariable = "SapAdminImportFolder";

            wizardUI.InsertUIPage(welcomePage);
            wizardUI.InsertUIPage(folderPathPage);

            uint uiWizardGotoPage = 0;
            NwSapSetupUiLib.tagPageType curType = 0;

            WizPageResult wizardState = (WizPageResult)(-2);

            NwSapAdminEngineLib.IUITreeNode listOfProductsToImport = null;
            string strFolderPath = "";
            NwSapAdminEngineLib.IScanResults folderScanResults = null;

            uint displayIndex = 0; // start with welcome page
            bool skipDialogs = false;

            // Same loop scheme as the export wizard. skipDialogs and a hand-set curType move the
            // flow from the tree page to the finish page without reshowing the standard pages.
            while (wizardState != WizPageResult.wprDone)
            {
                this.Enabled = false;
      
                if (skipDialogs == false)
                {
                    wizardUI.ShowStdInstWizGivenIndex(displayIndex, out uiWizardGotoPage, out curType, out wizardState);
                }

                switch (curType)
                {
                    case tagPageType.ptFolderPathPage:
                        {
                            if (wizardState == WizPageResult.wprOk) // sure to show...
                            {
                                strFolderPath = adminEngine.DE.Variables.GetValue("SapAdminImportFolder");
                                strProductImportPath = strFolderPath;

                                // Here the reboot manager is initialised from the application's
                                // own start-up location, not from the chosen folder. For
                                // "\\\\srv\\share\\Admin", it receives "srv".
                                string strAdminPath = System.Windows.Forms.Application.StartupPath;
                                if (strAdminPath.StartsWith("\\\\"))
                                {
                                    string strUncRootFolderPath = strAdminPath.Remove(0, 2); //first remove the "\\"
                                    int remIndex = strUncRootFolderPath.IndexOf("\\"); //remove the sub-folder path including up to the second backslash of the UNC path
                                    string strSrvRootFolderPath = strUncRootFolderPath.Remove(remIndex, strUncRootFolderPath.Length - remIndex);

                                    rebootManager.Initialize(strSrvRootFolderPath);
                                }
                                else
                                {
                                    rebootManager.Initialize("");
                                }

                               
                                // Lists only the products this folder could add. A null result
                                // means nothing new to import.
                                listOfProductsToImport = GetImportTreeGivenFolder(strFolderPath, out folderScanResults);

                                if (listOfProductsToImport != null)
                                {
                                    listOfProductsToImport.Log();
                                    treePage.ProductTree = listOfProductsToImport as NwSapSetupUiLib.IUITreeNode;

                                    wizardState = treePage.Show();
                                    curType = treePage.Type;
                                    skipDialogs = true;
                                }
                                else
                                {
                                    // The wizard restarts at its reported page with a red note,
                                    // and skipDialogs stays false.
                                    displayIndex = uiWizardGotoPage;
                                    folderPathPage.SetAdditionalDisplayInformation("<Font Color=\"Red\">The folder selected does not contain any new product to be imported!</Font>", false);
                                }
                            }
                            break; // folder page Ok / Back
                        }
                    case tagPageType.ptTreePage: // Tree page
                        {
                            if (wizardState == WizPageResult.wprOk)
                            {
                                ArrayList selectedNodes = new ArrayList();
                                // Collects each ticked product's name in quotes followed by a
                                // space. Products A and B give "\"A\" \"B\" ". The activity record
                                // uses this string.
                                string strListOfProductsToImportNames = "";
                                while (listOfProductsToImport != null)
                                {
                                    if (listOfProductsToImport.Selected == true)
                                    {
                                        strListOfProductsToImportNames += "\"" + listOfProductsToImport.Name + "\" ";
                                        selectedNodes.Add(listOfProductsToImport);
                                    }
                                    listOfProductsToImport = listOfProductsToImport.Next;
                                }

                                // The wizard is registered for action events before Execute, so it
                                // receives them during the import.
                                adminEngine.ActionsEventRegistrar.RegisterHandler(this.wizardUI);

                                foreach (NwSapAdminEngineLib.IUITreeNode tree in selectedNodes)
                                {
                                    if (strFolderPath.Length > 0)
                                    {
                                        adminEngine.FormulateActionsToImportProduct(strFolderPath, tree.Guid, folderScanResults as NwSapAdminEngineLib.ScanResults);
                                    }
                                }

                                // Called once after every selected product's actions are queued,
                                // using the same scan results.
                                adminEngine.ImportPackages(folderScanResults as NwSapAdminEngineLib.ScanResults);

                                skipDialogs = true;
                                adminEngine.Execute();

                                // Set before the error check, so the next pass goes to the finish
                                // page whatever the outcome.
                                curType = finishPage.Type; //go on to the finish page
                              
                                string strImportResult = "";
                                if (adminEngine.DE.ErrorManager.NumErrors > 0)
                                {
                                    string fileErrorDocName = "%ProgramFiles%\\SAP\\SAPsetup\\Errors\\SapAdminErrors_"
                                                                            + System.DateTime.Now.Hour + System.DateTime.Now.Minute + "_" + System.DateTime.Now.Day + System.DateTime.Now.Month + System.DateTime.Now.Year +
                                                                              ".xml";

                                    adminEngine.DE.ErrorManager.SerializeErrors(fileErrorDocName);
                                    // This text goes only into the activity record. The finish
                                    // page shows the document name the error manager reports.
                                    strImportResult = "See information on " + adminEngine.DE.ErrorManager.NumErrors.ToString() + " errors here - " + fileErrorDocName;
                                    wizardUI.FinishPage.ErrorsDocName = adminEngine.DE.ErrorManager.ErrorDocName;
                                    finishPage.DisplayError = true;
                                    finishPage.Description = "ProductImportFinishPageFailed";
                                }
                                else
                                {
                                    finishPage.Description = "ProductImportFinishPageSuccess";
                                }
                                string strCurrentDateTime = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                                // The status is Failure when any error is counted, including
                                // errors left from earlier operations.
                                adminEngine.DE.ActivityRecorder.InsertActivity("Product(s) Imported", strListOfProductsToImportNames, adminEngine.DE.ErrorManager.NumErrors > 0 ? "Failure" : "Success", strImportResult, strCurrentDateTime);
                                SaveAndResetServer();
                            }
                            // Back after a successful import is impossible because wizardState is
                            // Ok. The branch applies only when the tree page returns Back.
                            if (wizardState == WizPageResult.wprBack)
                            {
                                displayIndex = uiWizardGotoPage;
                                skipDialogs = false;
                            }

                            break; // back
                        }

                    case tagPageType.ptFinishPage:
                        {
                            finishPage.EnableCancelButton(false);
                            finishPage.Show();//show the finish page after the transfer
                            wizardState = WizPageResult.wprDone;

                            {
                                // Reboot information is saved only if the reboot manager reports a
                                // pending reboot.
                                if (rebootManager.RebootPending)
                                    rebootManager.ConfigureRebootSvcSaveInfo();
                            }

                            // No Stopping here!!!
                            break;
                        }

                }

            }

            // Detaches the wizard from engine events, empties its pages, flushes it and drops the
            // reference. The next wizard then starts from a fresh manager.
            adminEngine.RemoveEngineEventsHandler(wizardUI);
            wizardUI.EmptyWizardPagesCollection();
            wizardUI.FlushMemory();
            wizardUI = null;

            this.Enabled = true;
            this.Focus();
        }
        /// <summary>
        /// Runs a server-wide missing-file check from a single welcome page, with no loop. The
        /// error count drives the finish text, the activity record and the status bar.
        /// </summary>
        private void UseWizardCheckServer()
        {
            m_dLogString("");
            m_dLogString("Admin's choice: 'Check Server'");
            wizardUI = new NwSapSetupUiLib.NwSapSetupUIManagerClass();
            wizardUI.Initialize(false, adminEngine.DE);
            adminEngine.AddEngineEventsHandler(wizardUI);
            CreateAllUiPages(ref this.wizardUI);
            //set their individual and common titles
            string strLocalTitle = adminEngine.DE.GetStringGivenKey("Installation Server Check");
            welcomePage.Caption = strLocalTitle;
            treePage.Caption = strLocalTitle;
            progressPage.Caption = strLocalTitle;
            finishPage.Caption = strLocalTitle;
            welcomePage.Image = "MainTitle2.jpg";
            treePage.Image = "MainTitle2.jpg";
            progressPage.Image = "MainTitle2.jpg";
            finishPage.Image = "MainTitle2.jpg";
            // The welcome page's Next button is relabelled as the check command, so Ok on it
            // starts the check.
            welcomePage.NextBtnText = "Chec&k >";
            welcomePage.Description = adminEngine.DE.GetStringGivenKey("The check-utility will verify the existence of files belonging to components that can be installed from this Server. <br/> <br/>Click 'Check' to check this Installation Server... ");
            progressPage.Description = adminEngine.DE.GetStringGivenKey("Checking for missing files. Please wait as this will take some time...");
            finishPage.Description = adminEngine.DE.GetStringGivenKey("The check-process has completed and no files were found to be missing on this Installation Server");
            this.Enabled = false;
            // Cancelling the welcome page skips the check. The method still removes the events
            // handler and re-enables the form.
            if (welcomePage.Show() == WizPageResult.wprOk)
            {
                statusPanelSapAdminState.Text = "Checking server, please wait... ";
                adminEngine.ActionsEventRegistrar.RegisterHandler(this.wizardUI);
                adminEngine.FormulateActionsToCheckServer();
                adminEngine.Execute();
                string strCheckResult = "";
                // Each error counted by the error manager is reported as one missing file.
                ulong ErrorsFound=adminEngine.DE.ErrorManager.NumErrors;

                if (ErrorsFound > 0)
                {
                    // Uses the same unpadded hour-minute_day-month-year name scheme as the import
                    // and export error files, with a check-specific prefix.
                    string fileErrorDocName = "%ProgramFiles%\\SAP\\SAPsetup\\Errors\\SapAdminCheck_" + System.DateTime.Now.Hour + System.DateTime.Now.Minute + "_" + System.DateTime.Now.Day + System.DateTime.Now.Month + System.DateTime.Now.Year + ".xml";
                    adminEngine.DE.ErrorManager.SerializeErrors(fileErrorDocName);
                    finishPage.ErrorsDocName = adminEngine.DE.ErrorManager.ErrorDocName;
                    finishPage.DisplayError = true;
                    strCheckResult = "'" + ErrorsFound.ToString() + "' missing file(s) on the Installation Server. See '" + fileErrorDocName + "' for more information." ;
                    // The default success text set above is replaced only when files are missing.
                    finishPage.Description = "Server check has detected '" + ErrorsFound.ToString() + "' missing file(s) on the Installation Server <br/>";

                }
                string strCurrentDateTime = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                adminEngine.DE.ActivityRecorder.InsertActivity("Server Check", "Installation Server was checked for missing files", ErrorsFound > 0 ? "Errors: "+ErrorsFound.ToString() : "No Errors", strCheckResult, strCurrentDateTime);
                // The new activity record is saved before the history view reloads, so the view
                // includes this check.
                adminEngine.DM.SaveActivityRecordsToDefaultPath();
                LoadAndRefreshServerHistory();
                // Resets the error count to zero, so later operations such as package deletion
                // don't count this check's errors as their own.
                adminEngine.DE.ErrorManager.Reset();
                statusPanelSapAdminState.Text = "Server-check completed. " + ErrorsFound.ToString() + " files missing";
                finishPage.Show();
                statusPanelSapAdminState.Text = "Installation Server is ready...";
            }
            adminEngine.RemoveEngineEventsHandler(wizardUI);
            this.Enabled = true;
            this.Focus();
        }

        /// <summary>
        /// Tree-worker selection callbacks arrive here, since import scans set this form as the
        /// handler. The form takes no action on a selection change.
        /// </summary>
        public void OnNodeSelectionChange(NwSapAdminEngineLib.IUITreeNode pThisTreeNode, bool vbNewSelectionState)
        {
        }
        public void PreNodeSelectionChange(NwSapAdminEngineLib.IUITreeNode pThisTreeNode, bool vbNewSelectionState)
        {
        }

        /// <summary>
        /// Deletes a package after a Yes/No confirmation, records the activity and saves the server
        /// state. It returns false for a null package or a No answer. It returns true whenever the
        /// admin confirmed, whatever the error count.
        /// </summary>
        private bool DeletePackage(NwSapAdminEngineLib.IPackageNode packageToDelete)
        {

            bool bDeleted = false;
            if (packageToDelete == null)
            {
                return bDeleted;
            };



            if (MessageBox.Show("Do you really wish to delete the Package: " + packageToDelete.Name, "Please confirm package deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {

                // The engine deletes by the package's Guid. The confirmation text shows its Name.
                adminEngine.DeletePackage(packageToDelete.Guid);
                string strCurrentDateTime = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                // The activity description comes from the selected package-tree node's text rather
                // than from the package object.
                adminEngine.DE.ActivityRecorder.InsertActivity("Package Deleted", "Deleted package named: '"+currentlySelectedNodeInPackageTree.Text, adminEngine.DE.ErrorManager.NumErrors > 0 ? "Failure" : "Success", "", strCurrentDateTime);
                statusPanelSapAdminState.Text = "Package '" + packageToDelete.Name + "' has been successfully deleted. Installation Server is ready...";
                SaveAndResetServer();
                bDeleted = true;
            }

            return bDeleted;
        }
        /// <summary>
        /// Flattens a UI tree in pre-order: each node, then its child subtree, then its following
        /// siblings. For A with child B (B's sibling C) and sibling D, the list is A, B, C, D.
        /// Callers must pass a non-null node.
        /// </summary>
        private void SerializeUITree(NwSapSetupUiLib.IUITreeNode pTree, ref ArrayList arSerializedTree)
        {// non-multiple-inheritable recursive function to serialize a tree node and its subtree and a list.

            if (pTree != null)
            {
                arSerializedTree.Add(pTree);
            }

            if (pTree.Child != null)
            {
                SerializeUITree(pTree.Child, ref arSerializedTree);
            }

            if (pTree.Next != null)
            {
                SerializeUITree(pTree.Next, ref arSerializedTree);
            }
        }

        /// <summary>
        /// Adds the node and its whole child subtree, but not the node's own siblings. For the same
        /// A, B, C, D tree, the list is A, B, C. A non-null node is required.
        /// </summary>
        private void SerializeUINodes(NwSapSetupUiLib.IUITreeNode pTree, ref ArrayList arSerializedTree)
        {// non-multiple-inheritable recursive function to serialize a tree node and its subtree and a list.

            if (pTree != null)
            {
                arSerializedTree.Add(pTree);
            }

            if (pTree.Child != null)
            {
                // The child is handed to SerializeUITree, which also follows the child's Next
                // chain. This collects every descendant.
                SerializeUITree(pTree.Child, ref arSerializedTree);
            }
        }
    }
}
