/*
 * Lets the user pick a knowledge pack and then acts on it according to where the window was opened
 * from. The constructor records the origin in KnowledgePackSupport.ModelSelectWindow, installs
 * SelectKnowledgePackAction as the shared Done callback and preselects the given pack. Closing
 * clears that callback and the selection. On Done, a cloud-only pack is downloaded first, and then
 * the window closes. The pack is then run locally on the selected capture files, connected to
 * capture mode, or stored on the last run-model settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Properties;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.LabelExplorer
{
    public partial class SelectKnowledgePackWindow
    {
        /// <summary>
        /// Optional callback run only by Cancel, before the window closes; when it is null, Cancel
        /// just closes.
        /// </summary>
        private Action cancelAction;

        public SelectKnowledgePackWindow(KnowledgePack knowledgePack, Enumerations.WindowOrigin windowOrigin, Action cancelAction = null)
        {
            KnowledgePackSupport.ModelSelectWindow.WindowOrigin = windowOrigin;
            // The lambda wraps the async method so it fits the shared Action property, which Done
            // invokes.
            KnowledgePackSupport.ModelSelectWindow.SelectKnowledgePackAction = async () => { await SelectKnowledgePackAction(); };
            InitializeComponent();
            // The selection is replaced, so only the passed pack starts selected.
            KnowledgePackControl.ListViewKnowledgePacks.SelectedItems.Clear();
            KnowledgePackControl.ListViewKnowledgePacks.SelectedItems.Add(knowledgePack);
            this.cancelAction = cancelAction;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (cancelAction != null)
            {
                cancelAction();
            }
            
            Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the shared action that the constructor set and that Closing clears.
            KnowledgePackSupport.ModelSelectWindow.SelectKnowledgePackAction();
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            KnowledgePackSupport.RefreshKnowledgePacks();
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // After closing, by any button, the shared model keeps neither this window's callback
            // nor its selection.
            KnowledgePackSupport.ModelSelectWindow.SelectKnowledgePackAction = null;
            KnowledgePackSupport.ModelSelectWindow.SelectedKnowledgePacks.Clear();
        }

        public async Task SelectKnowledgePackAction()
        {
            // Only the first selected pack is used; with none selected, Done does nothing and the
            // window stays open.
            var selectedKnowlegePack = KnowledgePackSupport.ModelSelectWindow.SelectedKnowledgePacks.FirstOrDefault();

            if (selectedKnowlegePack == null)
            {
                return;
            }

            if (selectedKnowlegePack.ServerState == Enumerations.ServerState.CloudOnly)
            {
                var listKnowledgePacks = new List<KnowledgePack> { selectedKnowlegePack };
                var result = await KnowledgePackSupport.DownloadKnowledgePack(listKnowledgePacks);

                if (!result)
                {
                    return;
                }

                // Checked again after the download: if the pack is still cloud-only, the window
                // stays open.
                if (selectedKnowlegePack.ServerState == Enumerations.ServerState.CloudOnly)
                {
                    return;
                }
            }

            Close();

            var origin = KnowledgePackSupport.ModelSelectWindow.WindowOrigin;

            switch (origin)
            {
                case Enumerations.WindowOrigin.ProjectExplorerKnowledgePack:

                    var model = ProjectExplorerSupport.Model.LastRunModelModel;
                    model.SelectedKnowledgePack = selectedKnowlegePack;

                    var session = model.SelectedSession;

                    // When a prompt is needed and the user agrees, a new results session replaces
                    // the selected one and gets focus. If creating it fails, processing stops with
                    // the window already closed.
                    if (LabelExplorerSupport.Model.NeedsCreateSessionPrompt)
                    {
                        var createSession = LogManager.InfoDialogResponse("Create Session", "Do you want to create a new session for your model results?");

                        if (createSession)
                        {
                            var sessionResult = LabelExplorerSupport.CreateModelResultsSession();

                            if (!sessionResult)
                            {
                                return;
                            }

                            session = LabelExplorerSupport.Model.SelectedSecondarySession;
                            LabelExplorerSupport.Model.FocusSessionModel(LabelExplorerSupport.ModelSecondarySession);
                        }
                    }

                    var files = ProjectExplorerSupport.Model.SelectedCaptureFiles;
                    var knowledgePack = model.SelectedKnowledgePack;

                    try
                    {
                        // When RunLocalModel returns null, no results window is shown. Exceptions
                        // are logged, shown as a toast and sent to the server log instead of being
                        // rethrown.
                        var resultsList = KnowledgePackSupport.RunLocalModel(session, model.SelectedKnowledgePack, files);

                        if (resultsList != null)
                        {
                            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SaveKnowledgePackResultsWindow(session, resultsList, knowledgePack), ChildWindowManager.OverlayFillBehavior.FullWindow);
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Error(exc.Message);
                        LogManager.ErrorToast("An exception occured running the model. See event log for details");
                        LogManager.ServerLog("RunLocalModel", exc);
                    }

                    break;

                case Enumerations.WindowOrigin.CaptureModeKnowledgePack:

                    // A false result from CheckCreateSessionPrompt stops before the pack is
                    // assigned to capture mode.
                    var open = LabelExplorerSupport.CheckCreateSessionPrompt();

                    if (!open)
                    {
                        return;
                    }

                    CaptureDataSupport.Model.SelectedKnowledgePack = selectedKnowlegePack;
                    CaptureDataSupport.ConnectToKnowledgePack();

                    break;

                case Enumerations.WindowOrigin.RunModelWindow:

                    // From the run-model window only the choice is recorded; no model runs here.
                    ProjectExplorerSupport.Model.LastRunModelModel.SelectedKnowledgePack = selectedKnowlegePack;
                    break;
            }
        }

        private void ButtonImportKnowledgePack_Click(object sender, RoutedEventArgs e)
        {
            ImportKnowledgePackSupport.OpenImportKnowledgePackWindow();
        }

        private void ButtonImportPython_Click(object sender, RoutedEventArgs e)
        {
            ImportPythonModelSupport.OpenImportModelWindow();
        }

        private void ImportModel_Click(object sender, RoutedEventArgs e)
        {
            // The Hyperlink's parent element is the anchor for the import context menu, which
            // opens to its right.
            var source = (sender as Hyperlink).Parent;
            ContextMenuHelper.OpenContextMenu(source, PlacementMode.Right);
        }
    }
}
