/*
 * Lets the user choose a value for each project metadata label and applies the choices either to
 * the label explorer's capture or to a batch of capture files. The constructor builds one
 * AvailableMetadata per project label and binds the resulting MetadataSelectModel as the
 * DataContext. Each entry is preselected from the current capture, from the single batch file or
 * from remembered values. Done validates through CreateCustomValues and closes the window. It then
 * optionally remembers the selections and either runs UpdateMultipleMetadataFiles under a progress
 * dialog and reloads project explorer data, or pushes each selection into the label explorer
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DataStudio.Common.Utilities;
using DataStudio.Controls.LabelExplorer;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.LabelExplorer.SelectMetadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Support;
using DataStudio.Views.ProjectExplorer;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.LabelExplorer
{
    public partial class MetadataLabelSelectWindow
    {
        /// <summary>
        /// Built once in the constructor and used by every button handler; its
        /// AvailableMetadataList holds the user's current choices.
        /// </summary>
        private readonly MetadataSelectModel model;

        public MetadataLabelSelectWindow()
        {
            InitializeComponent();

            var availableMetadataList = new List<AvailableMetadata>();
            var metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;

            foreach (var metadata in metadataLabels)
            {
                var availableMetadata = new AvailableMetadata
                {
                    LabelValues = metadata.LabelValues,
                    Label = metadata
                };

                // In single-capture mode the value already in the label explorer's MetadataList is
                // preselected, matched by label LocalId. A remembered value is used only when no
                // such value exists and remembering is on.
                if (!LabelExplorerSupport.Model.IsMultipleMetadataFileList)
                { 
                    var selectedCaptureMetadataValue = LabelExplorerSupport.Model.MetadataList.FirstOrDefault(m => m.Label.LocalId.Equals(metadata.LocalId));
                    
                    if (selectedCaptureMetadataValue != null)
                    {
                        availableMetadata.SelectedLabelValue = selectedCaptureMetadataValue.LabelValue;
                    }
                    else
                    {
                        if (LabelExplorerSupport.Model.RememberFileMetadata)
                        {
                            availableMetadata.SelectedLabelValue = GetRememberedMetadataValue(metadata.LocalId);
                        }
                    }
                }
                else
                {
                    // With exactly one file in the batch, that file's own stored values are read,
                    // so the user sees its current metadata. With two or more files there is no
                    // single current value, so only remembered values, if enabled, are
                    // preselected.
                    if (LabelExplorerSupport.Model.MultipleMetadataFileList.Count == 1)
                    {
                        var editFile = LabelExplorerSupport.Model.MultipleMetadataFileList.First();
                        var fileMetadataList = editFile.GetCaptureMetadataValues(metadataLabels);
                        var selectedCaptureMetadataValue = fileMetadataList.FirstOrDefault(m => m.Label.LocalId.Equals(metadata.LocalId));

                        if (selectedCaptureMetadataValue != null)
                        {
                            availableMetadata.SelectedLabelValue = selectedCaptureMetadataValue.LabelValue;
                        }
                        else
                        {
                            if (LabelExplorerSupport.Model.RememberFileMetadata)
                            {
                                availableMetadata.SelectedLabelValue = GetRememberedMetadataValue(metadata.LocalId);
                            }
                        }
                    }
                    else
                    {
                        if (LabelExplorerSupport.Model.RememberFileMetadata)
                        {
                            availableMetadata.SelectedLabelValue = GetRememberedMetadataValue(metadata.LocalId);
                        }
                    }
                }

                // Every project label gets an entry; when nothing is preselected,
                // SelectedLabelValue is left null.
                availableMetadataList.Add(availableMetadata);
            }

            model = new MetadataSelectModel
            {
                AvailableMetadataList = availableMetadataList
            };

            DataContext = model;
        }

        /// <summary>
        /// Returns the remembered LabelValue whose Label has this LocalId, or null when none is
        /// remembered.
        /// </summary>
        private LabelValue GetRememberedMetadataValue(int labelId)
        {
            return LabelExplorerSupport.Model.RememberedFileMetadataList.FirstOrDefault(a => a.Label.LocalId.Equals(labelId));
        }

        private async void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // When CreateCustomValues returns false, the window stays open and nothing is saved or
            // remembered.
            var result = model.CreateCustomValues();
            
            if (!result)
            {
                return;
            }
            
            // The window closes before the updates run, and the remaining work continues inside
            // this async handler.
            Close();

            if (LabelExplorerSupport.Model.RememberFileMetadata)
            {
                // remember values
                LabelExplorerSupport.Model.RememberedFileMetadataList = model.AvailableMetadataList
                    .Where(s => s.SelectedLabelValue != null)
                    .Select(l => l.SelectedLabelValue)
                    .ToList();
            }

            if (LabelExplorerSupport.Model.IsMultipleMetadataFileList)
            {
                await UpdateMultipleMetadataFiles();
                // After the batch edit, the project explorer reloads capture metadata and column
                // bindings so the new values are shown.
                ProjectExplorerSupport.LoadCaptureMetadataValues(ProjectExplorerSupport.Model.CaptureFileInfos);
                ProjectExplorerSupport.ReloadProjectExplorerColumnBindings();

                if (LabelExplorerSupport.Model.CurrentFileInfo != null)
                {
                    // A failed reload closes the capture. The label explorer model still reloads
                    // metadata from CurrentFileInfo afterwards.
                    var loaded = MainWindowSupport.Model.ConnectModel.LoadCaptureMetadataValueList(LabelExplorerSupport.Model.CurrentFileInfo.Uuid);

                    if (!loaded)
                    {
                        MainWindowSupport.CloseCapture();
                    }

                    LabelExplorerSupport.Model.LoadCaptureMetadataValues(LabelExplorerSupport.Model.CurrentFileInfo);
                }
            }
            else
            {
                foreach (var availableMetadata in model.AvailableMetadataList)
                {
                    LabelExplorerSupport.Model.SetMetadataLabels(availableMetadata);
                }
            }
        }

        /// <summary>
        /// Opens a progress dialog and may resync the project, dropping batch files the project no
        /// longer lists. It then runs ProjectExplorerSupport.EditMetadata with the current
        /// selections on a worker thread and closes the dialog.
        /// </summary>
        public async Task UpdateMultipleMetadataFiles()
        {
            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading project information...");

            // The sync check is skipped only when the batch is exactly the open capture: one file,
            // a capture open, and matching LocalId.
            if (LabelExplorerSupport.Model.MultipleMetadataFileList.Count != 1 ||
                !LabelExplorerSupport.Model.IsCaptureOpen ||
                LabelExplorerSupport.Model.CurrentFileInfo.LocalId != LabelExplorerSupport.Model.MultipleMetadataFileList.First().LocalId)
            {
                // check if project is synced for capture files
                if (ProjectExplorerSupport.NeedsToBeSynced(15))
                {
                    // If reloading the project children fails, the method returns before any
                    // metadata is edited.
                    var result = await ProjectSelectSupport.LoadProjectChildren(controller);
                    
                    if (!result)
                    {
                        return;
                    }

                    var editCaptureIds = LabelExplorerSupport.Model.MultipleMetadataFileList.Select(c => c.LocalId);
                    var projectCaptureIds = ProjectExplorerSupport.Model.CaptureFileInfos.Select(c => c.LocalId);
                    // Except keeps the batch ids missing from the reloaded project. For example,
                    // batch ids {3, 7, 9} and project ids {3, 9} leave {7}, so file 7 is removed
                    // from MultipleMetadataFileList before editing.
                    var reloadFileIds = editCaptureIds.Except(projectCaptureIds).ToList();

                    foreach (var captureId in reloadFileIds)
                    {
                        var captureToReload = LabelExplorerSupport.Model.MultipleMetadataFileList.FirstOrDefault(c => c.LocalId == captureId);

                        if (captureToReload != null)
                        {
                            LabelExplorerSupport.Model.MultipleMetadataFileList.Remove(captureToReload);
                        }
                    }
                }
            }

            // The edit runs off the UI thread with the dialog passed along, and cancelling is
            // disabled once it starts.
            await Task.Run(() =>
            {
                controller.SetMessage("Loading project metadata...");
                controller.SetCancelable(false);
                var captureFilesToUpdate = LabelExplorerSupport.Model.MultipleMetadataFileList;
                var availableMetadataList = model.AvailableMetadataList;
                ProjectExplorerSupport.EditMetadata(availableMetadataList, captureFilesToUpdate, controller);
            });

            await controller.CloseAsync();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel asks for confirmation and closes only on Yes; no selections are applied.
            var confirmation = Properties.Resources.MessageConfirmCancel;
            var result = MessageBox.Show(confirmation, Properties.Resources.TitleConfirmCancel, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            // Resets every selection in the bound list; nothing is applied until Done.
            foreach (var availableMetadata in this.model.AvailableMetadataList)
            {
                availableMetadata.SelectedLabelValue = null;
            }
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window and opens project properties on the Metadata tab. The finalAction
            // handed to that call shows a new instance of this window, whose constructor rebuilds
            // the list from the project's current labels.
            Close();

            Action finalAction = async () =>
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new MetadataLabelSelectWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
            };

            await MainWindowSupport.Model.ProjectPropertiesModel.OpenProjectPropertiesWindow(Models.ProjectProperties.ProjectPropertiesViewModel.Tab.Metadata, finalAction);
        }
    }
}
