/*
 * Holds the project explorer's shared state and keeps its grid columns and cloud link in step with
 * the open project. Model.ProjectExplorerColumnHeaders is the list the grid follows: AddColumn and
 * RemoveColumn copy it into a WPF GridView, matching columns by PropertyName and metadata label
 * id. Metadata columns bind by position as FileMetadata[i], so when labels change,
 * ReloadProjectExplorerColumnBindings rebinds them and rebuilds the sort descriptions. The session
 * helpers put secondary-session columns at fixed offsets after primarySessionIndex. The cloud
 * methods match the open project to the connect model's project list by Uuid, and offer an upload
 * through a child window when there is no match.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Views;
using DataStudio.Views.Project;
using MahApps.Metro;
using MahApps.Metro.SimpleChildWindow;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Capture = DataStudio.BusinessAccess.Capture;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        /// <summary>
        /// Shared model whose ProjectExplorerColumnHeaders list sets both the order and the
        /// visibility of the grid columns that the methods below build.
        /// </summary>
        public static readonly ProjectExplorerModel Model = new ProjectExplorerModel();

        /// <summary>
        /// View source whose SortDescriptions the reload clears and then refills through
        /// LoadSortDescriptions.
        /// </summary>
        public static CollectionViewSource CollectionViewSource { get; set; } = new CollectionViewSource();

        /// <summary>
        /// Each entry can keep its metadata label next to the sort, so the sort can be pointed at
        /// the label's new FileMetadata index after labels are reordered or deleted.
        /// </summary>
        public static List<CustomSortDescription> SortDescriptions { get; set; } = new List<CustomSortDescription>();

        public static List<LogDetailDto> CaptureUpdates { get; set; } = new List<LogDetailDto>();

        /// <summary>
        /// Case-insensitive and anchored at the end, so "data.CSV" matches but "data.csv.bak" does
        /// not.
        /// </summary>
        public static Regex CsvSuffixRegex = new Regex(@"\.[c][s][v]$", RegexOptions.IgnoreCase);
        public static Regex VideoSuffixRegex = new Regex(@"\.[m][p]4$|\.[m][o][v]$", RegexOptions.IgnoreCase);
        public static Regex AudioSuffixRegex = new Regex(@"\.[w][a][v]$", RegexOptions.IgnoreCase);

        /// <summary>
        /// These three character sets differ. Values may contain @ and :, and session names may
        /// also contain ( ) &lt; &gt; { } and the apostrophe.
        /// </summary>
        public static Regex InvalidLabelRegex = new Regex(@"[!@#$%^&*()<>;:{},'+=]+");

        public static Regex InvalidValueRegex = new Regex(@"[!#$%^&*()<>;{},'+=]+");

        public static Regex InvalidSessionRegex = new Regex(@"[!#$%^&*;,+=]+");

        /// <summary>
        /// The whole header must be letters, digits or underscores, and the + means an empty header
        /// fails.
        /// </summary>
        public static Regex ValidColumnHeaderRegex = new Regex(@"^[a-zA-Z0-9_]+$");

        private static System.Timers.Timer uploadStatusTimer = new System.Timers.Timer();

        /// <summary>
        /// Secondary session columns go into the header list at primarySessionIndex + 2 and + 3,
        /// which is positions 8 and 9.
        /// </summary>
        private static int primarySessionIndex = 6;

        /// <summary>
        /// The header is made visible first so that it counts in the visible list. Its index there
        /// becomes the grid position, which keeps the grid order the same as the model order. For
        /// example, with visible headers A, B, header, C the column goes in at 2. A header that is
        /// not in the list is added at the end. The grid is expected to already hold one column for
        /// each visible header before it, because Insert throws when the index is past the end.
        /// </summary>
        private static void AddColumn(ColumnHeader header, GridView gridView)
        {
            if (gridView == null) return;

            header.IsHeaderVisible = true;
            var sortedColumns = Model.ProjectExplorerColumnHeaders.Where(c => c.IsHeaderVisible).ToList();
            var existing = sortedColumns.FirstOrDefault(c => c.PropertyName == header.PropertyName && c.MetadataLabel == header.MetadataLabel);
            int insertIndex = sortedColumns.Count;
            if (existing != null)
            {
                insertIndex = sortedColumns.IndexOf(existing);
            }
            var headerTemplate = Application.Current.Resources["TemplateColumnHeaderProjectExplorer"] as DataTemplate;
            var binding = new Binding(header.PropertyName);
            // Uses the current culture's short date followed by its short time. Under en-US that
            // gives a format such as "M/d/yyyy h:mm tt".
            if (header.ColumnType == ColumnType.DateTime)
            {
                var culture = CultureInfo.CurrentCulture;
                var dtInfo = culture.DateTimeFormat;
                binding.StringFormat = dtInfo.ShortDatePattern + " " + dtInfo.ShortTimePattern;
            }
            // The default cell is a 14pt TextBlock bound to the header's property path. A named
            // resource template replaces it only when the header names one and the resource is a
            // DataTemplate.
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, binding);
            text.SetValue(TextBlock.FontSizeProperty, 14.0);
            var dataTemplate = new DataTemplate()
            {
                VisualTree = text,
            };
            if (!string.IsNullOrEmpty(header.CellTemplate) && Application.Current.Resources[header.CellTemplate] is DataTemplate template)
            {
                dataTemplate = template;
            }
            var gridViewColumn = new GridViewColumn()
            {
                Header = header,
                CellTemplate = dataTemplate,
                HeaderTemplate = headerTemplate
            };
            // When no positive width is stored, the column keeps GridViewColumn's default
            // auto-sizing width.
            if (header.Width > 0)
            {
                gridViewColumn.Width = header.Width;
            }
            gridView.Columns.Insert(insertIndex, gridViewColumn);
        }

        /// <summary>
        /// Removes the header from the model as well as the grid. It does nothing when no header
        /// carries this label.
        /// </summary>
        public static void RemoveColumn(Label label)
        {
            var columnHeader = Model.ProjectExplorerColumnHeaders.FirstOrDefault(h => h.MetadataLabel?.LocalId == label.LocalId);
            if (columnHeader is null) return;

            Model.ProjectExplorerColumnHeaders.Remove(columnHeader);
            RemoveColumn(columnHeader);
        }

        public static void RemoveColumn(ColumnHeader columnHeader)
        {
            RemoveColumn(columnHeader, LabelModeFileGridView);
        }

        /// <summary>
        /// The loop does not break, so if more than one column matches both the property path and
        /// the label id, the last one wins. If none match, a column whose header's string form
        /// equals the header text is used.
        /// </summary>
        private static void RemoveColumn(ColumnHeader columnHeaderToRemove, GridView gridView)
        {
            if (gridView == null) return;

            columnHeaderToRemove.IsHeaderVisible = false;
            GridViewColumn column = null;
            foreach (GridViewColumn col in gridView.Columns)
            {
                var header = col.Header as ColumnHeader;
                if (header?.PropertyName == columnHeaderToRemove?.PropertyName && header.MetadataLabel?.LocalId == columnHeaderToRemove.MetadataLabel?.LocalId)
                {
                    column = col;
                }
            }
            if (column is null)
            {
                var defaultColumn = gridView.Columns.FirstOrDefault(c => c.Header.ToString() == columnHeaderToRemove.Header);
                if (defaultColumn != null)
                {
                    column = defaultColumn;
                }
            }
            if (column != null)
            {
                gridView.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Needed because the binding path holds the label's index. This swaps the whole cell
        /// template for a plain 14pt TextBlock, so a custom cell template or a date format is not
        /// kept. The header must have a MetadataLabel, because its LocalId is read.
        /// </summary>
        private static void RefreshMetadataBinding(GridView gridView, ColumnHeader header)
        {
            if (gridView == null) return;

            var column = gridView.Columns.FirstOrDefault(c => c.Header is ColumnHeader h 
                && h.MetadataLabel?.LocalId == header.MetadataLabel.LocalId);
            if (column == null) return;

            var bind = new Binding(header.PropertyName);
            var txt = new FrameworkElementFactory(typeof(TextBlock));
            txt.SetBinding(TextBlock.TextProperty, bind);
            txt.SetValue(TextBlock.FontSizeProperty, 14.0);
            var dataTemplate = new DataTemplate()
            {
                VisualTree = txt
            };
            column.CellTemplate = dataTemplate;
        }

        /// <summary>
        /// The order of the steps matters. Sorts are cleared first because they point at old
        /// FileMetadata indexes. Headers for deleted labels are dropped, and each surviving header
        /// is then re-pointed at its label's current index. Sorts are rebuilt only after that, and
        /// the group label is resolved again last. For example, with labels [A, B, C] and B
        /// deleted, C's column moves from FileMetadata[2] to FileMetadata[1].
        /// </summary>
        public static void ReloadProjectExplorerColumnBindings()
        {
            // Read before anything changes so that the group selection can be found again by id in
            // the new label list.
            var groupColumnId = GroupLabelId;
            ClearSortingDescriptions();
            var metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
            var metadataColumnHeaders = Model.ProjectExplorerColumnHeaders.Where(c => c.MetadataLabel != null).ToList();
            foreach (var metadataColumn in metadataColumnHeaders.ToList())
            {
                if (!metadataLabels.Any(m => m.LocalId == metadataColumn.MetadataLabel.LocalId))
                {
                    Model.ProjectExplorerColumnHeaders.Remove(metadataColumn);
                    RemoveColumn(metadataColumn);
                }
            }
            // Labels that have no header are not given a column here; only existing headers are
            // rebound.
            for (int i = 0; i < metadataLabels.Count; i++)
            {
                var columnHeader = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.MetadataLabel?.LocalId == metadataLabels[i].LocalId);
                if (columnHeader != null)
                {
                    columnHeader.PropertyName = $"FileMetadata[{i}].LabelValue.Value";
                    columnHeader.Header = metadataLabels[i].Name;
                    RefreshMetadataBinding(LabelModeFileGridView, columnHeader);
                }
            }
            LoadSortDescriptions();
            // If the grouped label was deleted, this gives null and the group selection is
            // cleared.
            var selectedGroupLabel = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels.FirstOrDefault(l => l.LocalId == groupColumnId);
            MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel = selectedGroupLabel;
            SetGroupColumnInfo(MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel);
        }

        /// <summary>
        /// Called in the reload after ClearSortingDescriptions. A sort on a label is rebuilt for
        /// that label's current index and keeps its direction. A sort whose label is gone is not
        /// applied, but it stays in SortDescriptions. Sorts that have no label are added back as
        /// they are.
        /// </summary>
        private static void LoadSortDescriptions()
        {
            var metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
            foreach (var sortDescription in SortDescriptions)
            {
                if (sortDescription.Label != null)
                {
                    var labelIndex = metadataLabels.Select(l => l.LocalId).ToList().IndexOf(sortDescription.Label.LocalId);
                    if (labelIndex >= 0)
                    {
                        var propertyName = string.Format("FileMetadata[{0}].LabelValue.Value", labelIndex);
                        sortDescription.SortDescription = new SortDescription(propertyName, sortDescription.SortDescription.Direction);
                        CollectionViewSource.SortDescriptions.Add(sortDescription.SortDescription);
                    }
                }
                else
                {
                    CollectionViewSource.SortDescriptions.Add(sortDescription.SortDescription);
                }
            }
        }

        /// <summary>
        /// The index must be the label's position in the metadata label list, because that is the
        /// FileMetadata slot the binding reads. The header starts hidden, and AddColumn makes it
        /// visible.
        /// </summary>
        private static ColumnHeader CreateColumnHeaderFromLabel(Label label, int index)
        {
            return new ColumnHeader()
            {
                Header = label.Name,
                PropertyName = $"FileMetadata[{index}].LabelValue.Value",
                IsHeaderEnabled = true,
                IsHeaderVisible = false,
                ColumnType = ColumnType.String,
                MetadataLabel = label
            };
        }

        /// <summary>
        /// Updates the captures one at a time on a worker thread while a cancelable progress dialog
        /// is shown. Cancelling stops before the next capture, and captures already updated stay
        /// updated. A failure on one capture is logged and the loop goes on, and any failure
        /// changes the final toast to the error message.
        /// </summary>
        public static async Task UpdateCaptureConfiguration(List<Capture> capturesToUpdate, CaptureConfiguration captureConfiguration)
        {
            // The token source lives until the dialog has closed; the dialog's cancel handler only
            // calls Cancel on it.
            using (var tokenSource = new System.Threading.CancellationTokenSource())
            {
                var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Updating sensor configuration...");
                controller.SetCancelable(true);
                controller.AddCanceledEvent((s, args) => { tokenSource.Cancel(); });
                int totalCaptures = capturesToUpdate.Count;
                int progress = 0;
                bool isErrors = false;
                await Task.Run(() =>
                {
                    foreach (var capture in capturesToUpdate)
                    {
                        if (tokenSource.IsCancellationRequested)
                        {
                            break;
                        }
                        // The counter goes up before the try, so a capture that fails still moves
                        // the bar on.
                        progress++;
                        try
                        {
                            controller.SetMessage("Updating " + capture.NameWithExtension + "...");
                            // Dividing by total + 1 keeps the bar below full during the loop. With
                            // 3 captures it shows 0.25, 0.5 and then 0.75.
                            controller.SetProgress(progress / (totalCaptures + 1d));
                            // The same configuration object is assigned to every capture in the
                            // list.
                            capture.CaptureConfiguration = captureConfiguration;
                            var result = capture.Update();
                            if (!result.Success)
                            {
                                result.PrintError("Could not update file");
                                isErrors = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Error("Could not update local file. " + ex.Message);
                            isErrors = true;
                        }
                    }
                });
                await controller.CloseAsync();
                if (isErrors)
                {
                    LogManager.ErrorToast.Invoke("One or more files could not be updated");
                }
                else
                {
                    // The count shown is the size of the list that was passed in.
                    LogManager.SuccessToast.Invoke($"{capturesToUpdate.Count} files updated");
                }
            }
        }

        /// <summary>
        /// Acts only when the open project's path equals originalLocation, compared without regard
        /// to case. Otherwise nothing changes. The paths are updated before the knowledge pack and
        /// window title refresh.
        /// </summary>
        public static void UpdateProjectLocation(string originalLocation, string newLocation)
        {
            if (string.IsNullOrEmpty(Model.CurrentProjectFilePath) ||
                Model.CurrentProjectFilePath.Equals(originalLocation, StringComparison.OrdinalIgnoreCase) == false) return;

            DatabaseSupport.DatabaseFileLocation = newLocation;
            Model.CurrentProjectFilePath = newLocation;
            KnowledgePackSupport.RefreshKnowledgePackLocations(Model.ModelsDirectory);
            MainWindowSupport.Model.RefreshLabelWindowTitle();
        }

        public static void CopyUuids()
        {
            // Skips captures with no Uuid or an empty Guid. Each id is wrapped in double quotes
            // and the ids are joined with ", ", which gives "id1", "id2".
            var uuidSplitByComma = Model.SelectedCaptureFiles
                .Where(c => c.Uuid.HasValue && c.Uuid.Value != Guid.Empty)
                .Select(c => string.Format("\"{0}\"", c.Uuid)).ToList();

            var uuidText = string.Join(", ", uuidSplitByComma.ToArray()).Trim();
            Clipboard.SetText(uuidText);
        }

        /// <summary>
        /// With no project open, it only sets the sync flag. When the project links, it reloads the
        /// project children and returns with no toast if that fails. It then reloads the file that
        /// was current before the reload, and closes the capture if that fails. The success toast
        /// still shows in that case.
        /// </summary>
        public static async Task CheckProjectOnline(bool showProjectUpload)
        {
            if (Model.IsProjectOpen)
            {
                bool cloudLinked = LinkCloudProject();
                if (cloudLinked)
                {
                    var currentFile = LabelExplorerSupport.Model.CurrentFileInfo;
                    bool loadProjectChildrenSuccessful = await ProjectSelectSupport.LoadProjectChildren();
                    if (!loadProjectChildrenSuccessful) return;
                    bool loadCaptureValuesSuccessful = LabelExplorerSupport.LoadCaptureValues(currentFile);
                    if (!loadCaptureValuesSuccessful)
                    {
                        MainWindowSupport.CloseCapture();
                    }

                    LogManager.SuccessToast.Invoke("Cloud sync enabled");
                }
                else if (showProjectUpload)
                {
                    await CheckProjectUpload();
                }
            }
            else
            {
                MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled = true;
            }
        }

        /// <summary>
        /// Matches on Uuid. When nothing matches, it returns false and leaves the sync flag and the
        /// selected project as they were.
        /// </summary>
        public static bool LinkCloudProject()
        {
            //Check if project is linked to a cloud project
            var cloudProject = MainWindowSupport.Model.ConnectModel.ProjectList.FirstOrDefault(p => p.Uuid == Model.CurrentProject.Uuid);
            if (cloudProject is null)
            {
                return false;
            }

            MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled = true;
            MainWindowSupport.Model.ConnectModel.SetSelectedProject(cloudProject);
            return true;
        }

        public static async Task CheckProjectUpload()
        {
            var message = "This project has not been uploaded to the cloud.\n\nWould you like to upload it now?";
            var caption = "Upload Project";
            // A modal Yes/No prompt; any answer other than Yes leaves the project as it is.
            var result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                await ProjectExplorerSupport.Upload();
            }
        }

        /// <summary>
        /// Builds a summary from the current project path. The summary is loaded and refreshed only
        /// when that file exists on disk, but the import window is still shown either way. The same
        /// summary object is stored on the import model and given to the window.
        /// </summary>
        public static async Task Upload()
        {
            var recentProject = new RecentProjectDto()
            {
                LocalProjectPath = Model.CurrentProjectFilePath,
                LastAccessDate = DateTime.UtcNow
            };

            var projectSummary = new ProjectSummary(recentProject);
            //check to see if project exists before loading.
            if (File.Exists(recentProject.LocalProjectPath))
            {
                ProjectSelectSupport.LoadProjectSummary(projectSummary);
                projectSummary.RefreshBindings();
            }

            ProjectImportSupport.Model.ProjectSummary = projectSummary;

            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ImportProjectWindow(projectSummary), ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        public static void CheckChildWindowState()
        {
            // If a child window, the progress dialog or the explorer is open, the label explorer
            // is marked as covered and ignores keyboard shortcuts. HideSummaryWindow then gets
            // true, unless the compare-files window is open.
            if (MainWindowSupport.Model.OpenChildWindows.Count > 0 || Model.IsProgressDialogOpen || Model.IsProjectExplorerOpen)
            {
                LabelExplorerSupport.Model.IsChildWindowOpen = true;
                LabelExplorerSupport.Model.IgnoreKeyboardShortcuts = true;
                if (CompareFilesSupport.Model.IsWindowOpen)
                {
                    SegmentStatisticsSupport.Model.HideSummaryWindow(false);
                }
                else
                {
                    SegmentStatisticsSupport.Model.HideSummaryWindow(true);
                }
            }
            else
            {
                SegmentStatisticsSupport.Model.HideSummaryWindow(false);
                LabelExplorerSupport.Model.IsChildWindowOpen = false;
                LabelExplorerSupport.Model.IgnoreKeyboardShortcuts = false;
            }
        }

        public static void RemoveSessionColumns(Session session)
        {
            // ToList takes a copy, because removing items from ProjectExplorerColumnHeaders while
            // the lazy query still reads it would throw. The changed header set is saved after the
            // removals.
            List<ColumnHeader> columnsToRemove = Model.ProjectExplorerColumnHeaders.Where(p => p.Session?.LocalId == session.LocalId).ToList();
            foreach (var col in columnsToRemove)
            {
                RemoveColumn(col);
                Model.ProjectExplorerColumnHeaders.Remove(col);
            }
            SaveColumnHeaders();
        }

        /// <summary>
        /// Both primary columns must already be in the header list, because the result of each
        /// lookup is used without a null check. A null session clears the tooltip prefix.
        /// </summary>
        public static void UpdatePrimarySessionColumns(Session session)
        {
            var segmentsColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == "NumberOfSegmentsPrimary");
            segmentsColumn.Session = session;
            if (session == null)
            {
                segmentsColumn.CustomHeaderToolTip = null;
            }
            else
            {
                segmentsColumn.CustomHeaderToolTip = "Total labels in ";
            }
            var distributionColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == "LabelDistributionPrimaryString");
            distributionColumn.Session = session;
            if (session == null)
            {
                distributionColumn.CustomHeaderToolTip = null;
            }
            else
            {
                distributionColumn.CustomHeaderToolTip = "Label distribution for ";
            }
        }

        /// <summary>
        /// An existing secondary header is only pointed at the new session. A missing one is
        /// created and added to both the model and the grid. Segments go in at index 8 first and
        /// distribution at 9, so distribution ends up right after segments.
        /// </summary>
        public static void AddSecondarySessionColumns(Session session)
        {
            var segmentsColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == SECONDARY_SEGMENTS_COLUMN_HEADER);
            if (segmentsColumn != null)
            {
                segmentsColumn.Session = session;
            }
            else
            {
                var segmentsColumnHeader = new ColumnHeader()
                {
                    Header = $"Labels",
                    Session = session,
                    PropertyName = SECONDARY_SEGMENTS_COLUMN_HEADER,
                    IsHeaderVisible = true,
                    IsHeaderEnabled = true,
                    ColumnType = ColumnType.Integer,
                    CustomHeaderToolTip = "Total labels in ",
                    CellTemplate = "TemplateSecondaryNumberOfSegments",
                    Width = 86,
                };
                Model.ProjectExplorerColumnHeaders.Insert(primarySessionIndex + 2, segmentsColumnHeader);
                AddColumn(segmentsColumnHeader);
            }

            var distributionColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == SECONDARY_DISTRIBUTION_COLUMN_HEADER);
            if (distributionColumn != null)
            {
                distributionColumn.Session = session;
            }
            else
            {
                var distributionColumnHeader = new ColumnHeader()
                {
                    Header = "Distribution",
                    Session = session,
                    PropertyName = SECONDARY_DISTRIBUTION_COLUMN_HEADER,
                    IsHeaderVisible = true,
                    IsHeaderEnabled = true,
                    ColumnType = ColumnType.String,
                    Width = 94,
                    CustomHeaderToolTip = "Label distribution for ",
                    CellTemplate = "TemplateSecondaryLabelDistribution"
                };
                Model.ProjectExplorerColumnHeaders.Insert(primarySessionIndex + 3, distributionColumnHeader);
                AddColumn(distributionColumnHeader);
            }
        }

        /// <summary>
        /// Both secondary headers must exist, because their Header text is read in the lookups. A
        /// saved entry is found by header text and session id. A column is hidden only when its
        /// saved entry is unselected and it is visible now. Hiding takes it out of the grid and
        /// clears IsHeaderVisible, but leaves the header in the model list.
        /// </summary>
        public static void LoadSavedSecondarySessionColumnsSettings(Session session)
        {
            var columnHeadersDto = Model.CurrentProject?.Settings?.ProjectExplorerColumnHeaders;

            if (columnHeadersDto != null)
            {
                var segmentsColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == SECONDARY_SEGMENTS_COLUMN_HEADER);
                var segmentsDto = columnHeadersDto.FirstOrDefault(c => c.HeaderName == segmentsColumn.Header && c.SessionId == session.LocalId);
                if (segmentsDto != null && segmentsDto.IsSelected == false && segmentsColumn.IsHeaderVisible)
                {
                    RemoveColumn(segmentsColumn);
                }

                var distributionColumn = Model.ProjectExplorerColumnHeaders.FirstOrDefault(c => c.PropertyName == SECONDARY_DISTRIBUTION_COLUMN_HEADER);
                var distributionDto = columnHeadersDto.FirstOrDefault(c => c.HeaderName == distributionColumn.Header && c.SessionId == session.LocalId);
                if (distributionDto != null && distributionDto.IsSelected == false && distributionColumn.IsHeaderVisible)
                {
                    RemoveColumn(distributionColumn);
                }
            }
        }

    }
}
