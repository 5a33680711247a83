using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.Local;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.LabelExplorer.SelectMetadata;
using DataStudio.Models.ProjectExplorer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Threading.Tasks;
using Label = DataStudio.BusinessAccess.Label;

namespace DataStudio.Support
{
    public static partial class ProjectExplorerSupport
    {
        /// <summary>
        /// Applies the edited metadata values to the given captures
        /// </summary>
        /// <param name="availableMetadatas">List of avaliable data</param>
        /// <param name="captures">captures</param>
        /// <param name="controller">Dialog controller</param>
        public static void EditMetadata(List<AvailableMetadata> availableMetadatas, List<Capture> captures, CustomDialogController controller)
        {
            // The values for these captures are read once up front. The update query and the
            // create step both work off this same snapshot.
            var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(captures);

            // Get all available metadata with newly selected labelValue
            var selectedAvailableMetadata = availableMetadatas.Where(a => a.SelectedLabelValue != null);

            // convert to label
            var selectedLabels = selectedAvailableMetadata.Select(a => a.Label).ToList();

            // Values are kept only when their label is one of the project's metadata labels and
            // the chosen value belongs to that label. A label given a value from another label is
            // skipped silently: nothing is created or updated for it.
            var availableLabelValues = new List<LabelValue>();
            
            // Figure out which of the availableMetadata were assigned during the MetadataLabel Editing Process
            // We need to check for this because a Metadata Label can have many values but we may not have control over them
            // This is because the value we use does not get changed according to the code assigned above.
            // Only a value that is editable will get added here by this point
            foreach (var metadata in selectedAvailableMetadata)
            {
                // check if theres a match in availableLabels so we know its actually our metadatalabel
                var metadataLabel = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels.FirstOrDefault(l => l.LocalId == metadata.Label.LocalId);

                // so we make sure the metadata we have in the entry actually belongs to the label
                if (metadataLabel != null 
                    && metadataLabel.LabelValues.Any(v => v.LocalId == metadata.SelectedLabelValue.LocalId))
                {
                    availableLabelValues.Add(metadata.SelectedLabelValue);
                }
            }

            // get all the values for all captures and labels
            var captureMetadataValues = DatabaseSupport.GetCaptureMetadataValues(captureMetadataValueEntities, captures, selectedLabels);

            // Create and update are split because a capture either already has a row for a label
            // (update it) or has none (create it). The same capture and label never lands in both
            // lists.
            var captureMetadataValuesToCreate = new List<CaptureMetadataValue>();
            var captureMetadataValuesToUpdate = new List<CaptureMetadataValue>();

            // Figure out which need to be added and which need to be updated
            {
                //Linq explained
                //First we Join the `captureMetadataValues` (CMVs) with the availableLabelValues (valuesToApply)
                //You can imagine this as cell(i,j) where i = list1 and j = list2. We compare every CMV with every
                //value to apply making sure that they are both for the same label
                //We return a new object where item1 is the CMV and item2 is the availableLabelValue
                //We then filter where
                //the Ids between the CMV and the value to apply are different
                //    (we do this bc every file will have at least one join with the respective other elements on the opposite row, meaning not every value was updated)

                //or where the captureMetadataValues are marked ToBeDeleted
                //    (if they were marked to be deleted we might as well use the opportunity to fix them)

                //Once that is completed we assign the new value to each CMV

                //What we end up with is a CMV that we can simply call update on
                var query = captureMetadataValues.Join(availableLabelValues,
                        captureMetadataValue => captureMetadataValue.Label.LocalId,
                        newLabelValue => newLabelValue.Label.LocalId,
                        (captureMetadataValue, newLabelValue) => new { captureMetadataValue, newLabelValue })
                    .Where(a =>
                        a.newLabelValue.LocalId != a.captureMetadataValue.LabelValue.LocalId ||
                        a.captureMetadataValue.LocalStatus == LocalStatus.ToBeDeleted)
                    .Select(a => new { a.captureMetadataValue, a.newLabelValue });

                // Each pair in the query is a value whose label matches a value being applied but
                // whose chosen value differs, or which is marked ToBeDeleted. Setting LabelValue
                // here mutates the object from captureMetadataValues, so the later left join still
                // sees it as existing and won't create a duplicate for that capture and label.
                foreach (var v in query)
                {
                    v.captureMetadataValue.LabelValue = v.newLabelValue;
                    captureMetadataValuesToUpdate.Add(v.captureMetadataValue);
                }
            }

            // Only captures whose values actually change or get created go here, so captures that
            // already held the chosen value keep their last-modified time.
            var capturesToRefresh = new List<Capture>();
            capturesToRefresh.AddRange(captureMetadataValuesToUpdate.Select(c => c.Capture));

            // loop through the values to apply, generate the capture metadata value where it doesnt exist
            foreach (var labelValue in availableLabelValues)
            {
                // LEFT JOIN the full list of capturess to the captureMetadataValues list
                // where there are not matches the selected captureMetadataValue will be null
                var newCaptureMetadataValues = captures.GroupJoin(captureMetadataValues,
                        capture => new { cId = capture.LocalId, lId = labelValue.Label.LocalId },
                        captureMetadataValue => new { cId = captureMetadataValue.Capture.LocalId, lId = captureMetadataValue.Label.LocalId },
                        (capture, cmv) => new { capture, cmv })
                    .SelectMany(a => a.cmv.DefaultIfEmpty(),
                        (a, captureMetadataValue) => new { a, captureMetadataValue })
                    .Where(a => a.captureMetadataValue == null)
                    .Select(a => new CaptureMetadataValue(a.a.capture, labelValue.Label, labelValue))
                    .ToList();

                // add them to the list to be created
                captureMetadataValuesToCreate.AddRange(newCaptureMetadataValues);
            }

            // A capture with both an updated value and a created value (for different labels)
            // shows up twice here, which is why Distinct follows.
            capturesToRefresh.AddRange(captureMetadataValuesToCreate.Select(c => c.Capture));

            // convert to list and eliminate dupes
            capturesToRefresh = capturesToRefresh.Distinct().ToList();

            controller.SetMessage("Saving metadata...");

            // Create and update are tried independently. If one fails the other still runs, but
            // the success toast and last-modified refresh are skipped. Work already saved by the
            // other batch is not undone.
            var fail = false;

            // create if theres items to create
            if (captureMetadataValuesToCreate.Count > 0)
            {
                var results = Model.CurrentProject.AddCaptureMetadataValuesBatch(captureMetadataValuesToCreate, true);

                if (!results.Success)
                {
                    results.PrintErrorToast("Could not add metadata");
                    fail = true;
                }
            }

            // update if theres items to update
            if (captureMetadataValuesToUpdate.Count > 0)
            {
                var results = Model.CurrentProject.UpdateCaptureMetadataValuesBatch(captureMetadataValuesToUpdate, true);

                if (!results.Success)
                {
                    results.PrintErrorToast("Could not update metadata");
                    fail = true;
                }
            }

            // Last-modified is refreshed only when every batch that ran succeeded. When both lists
            // are empty nothing is saved, but the success toast is still shown.
            if (!fail)
            {
                MainWindowSupport.Model.ConnectModel.RefreshLastModified(capturesToRefresh);
                LogManager.SuccessToast("Metadata updated");
            }
        }

        /// <summary>
        ///     Removes metadata from the given files
        /// </summary>
        /// <param name="captures">Captures to remove metadata from</param>
        public static async Task RemoveMetadata(List<Capture> captures)
        {
            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Clearing metadata...");
            controller.SetCancelable(false);

            try
            {
                await Task.Run(() =>
                {
                    // The whole body runs on a background thread, so the column rebuild below has
                    // to be pushed back to the UI thread through ThreadInvoke.
                    var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities();

                    var labels = MainWindowSupport.Model.ProjectPropertiesModel.Labels;

                    // Values are gathered for every label in the project, not only the metadata
                    // labels, and all of them are removed in one batch.
                    var captureMetadataValues = DatabaseSupport.GetCaptureMetadataValues(captureMetadataValueEntities, captures, labels);

                    var results = Model.CurrentProject.RemoveCaptureMetadataValuesBatch(captureMetadataValues);

                    // On failure the return only leaves the lambda. RefreshCurrentFile below still
                    // runs, and the dialog is closed by the finally block either way.
                    if (!results.Success)
                    {
                        results.PrintErrorToast("Could not clear metadata from files");
                        return;
                    }

                    MainWindowSupport.Model.ConnectModel.RefreshLastModified(captures);

                    // This next line makes sure that if we are editing similar files in sequential order
                    // That the meta data doesnt get added in twice
                    LoadCaptureMetadataValues(Model.CaptureFileInfos);

                    // Columns are rebuilt because the metadata columns depend on values that were
                    // just removed.
                    ObjectHelper.ThreadInvoke(() => { ReloadProjectExplorerColumnBindings(); });

                    // This log is needed here as we remove some of the columns above and this will evaluate during the time when
                    // The columns are removed before the loading of the columns during the reloadprocess,
                    // meaning it will be logged before it takes place
                    LogManager.SuccessToast("Metadata values deleted");
                });


                // This runs back on the calling context after the background work. It still runs
                // even when removal failed.
                RefreshCurrentFile(captures);
            }
            finally
            {
                // Closing in finally keeps the non-cancelable dialog from staying open if the
                // background work throws.
                await controller.CloseAsync();
            }
        }

        /// <summary>
        /// Opens the given Capture and its segment
        /// </summary>
        /// <param name="captureLabelValueEntity">Capture label value to open</param>
        public static async Task<bool> OpenCaptureByCaptureLabelValue(CaptureLabelValueEntity captureLabelValueEntity)
        {
            if (captureLabelValueEntity is null)
            {
                return false;
            }

            // close the project explorer
            MainWindowSupport.ToggleFlyout(FlyoutIndexes.ProjectExplorer, false);

            // Find the session
            var session = SessionSupport.Model.ProjectSessions.FirstOrDefault(s => s.LocalId == captureLabelValueEntity.Session);
            // A null session or capture, or no box matching the entity Id, returns false. The
            // flyout stays closed in those cases.
            if (session != null)
            {
                // Find the model that holds this session
                var modelToFocus = LabelExplorerSupport.GetSegmentExplorerModelFromSession(session);
                // Should already be in focus, but just to make sure
                LabelExplorerSupport.Model.FocusSessionModel(modelToFocus);

                // Locate the capture
                var capture = Model.CaptureFileInfos.FirstOrDefault(c => c.LocalId == captureLabelValueEntity.Capture);
                if (capture != null)
                {
                    // The mode is switched before opening the file so the file loads into label
                    // mode. The file is only opened when it is not already the current one, which
                    // avoids reloading it.
                    await MainWindowSupport.ChangeMode(ApplicationMode.Label);
                    // Load the model if its not already loaded
                    if (LabelExplorerSupport.Model.CurrentFileInfo != capture)
                    {
                        await OpenCaptureFile(capture);
                    }

                    // Find the box that corresponds to the label and select its parent
                    var labelModel = modelToFocus.SegmentBoxModels.FirstOrDefault(l => l.CaptureLabelValue.LocalId == captureLabelValueEntity.Id);
                    if (labelModel != null)
                    {
                        // Selecting the segment that owns the box, not the box itself, is what
                        // ScrollToSegment moves to.
                        modelToFocus.CurrentSegmentModel = labelModel.SegmentModel;
                        modelToFocus.ScrollToSegment();
                        return true;
                    }
                }


            }
            return false;
        }

        /// <summary>
        ///     Removes the columns from the GridView. Only removes enabled ones
        /// </summary>
        /// <param name="gridView">GridView to remove columns from</param>
        private static void ClearEnabledColumns(GridView gridView)
        {
            if (gridView == null)
                return;

            // The columns are copied to a list first because removing from gridView.Columns while
            // iterating over it directly would throw. Columns whose header is not a ColumnHeader,
            // and columns that are always shown, are kept.
            var enabledColumns = gridView.Columns.ToList();
            foreach (var column in enabledColumns)
            {
                if (column.Header is ColumnHeader columnHeader && columnHeader.IsHeaderEnabled)
                    gridView.Columns.Remove(column);
            }
        }

        /// <summary>
        ///     Initializes the headers
        /// </summary>
        private static void InitializeHeaders()
        {
            // The always-shown headers are added only when the list is empty, because
            // ClearEnabledColumns leaves those columns in place. Enabled and metadata headers are
            // appended on every call, so the caller has to clear them beforehand or they will be
            // duplicated.
            var defaultHeaders = GetDefaultColumnHeaders();

            // If we don't have any in the list yet
            if (Model.ProjectExplorerColumnHeaders.Count == 0)
            {
                // Iterate over all "always" display columns and add them to the global list
                var alwaysDisplayedHeaders = defaultHeaders.Where(c => !c.IsHeaderEnabled);
                foreach (var header in alwaysDisplayedHeaders)
                {
                    Model.ProjectExplorerColumnHeaders.Add(header);
                }
            }

            // Iterate over all enabled columns and add them to the global list
            var enabledHeaders = defaultHeaders.Where(c => c.IsHeaderEnabled).ToList();
            foreach (var header in enabledHeaders)
            {
                Model.ProjectExplorerColumnHeaders.Add(header);

                if (header.IsHeaderVisible)
                    AddColumn(header);
            }

            // Get the metadata and add a column header for each
            var metadataLabels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
            // The loop index is passed along with each label, so a metadata header depends on the
            // label's position in MetadataLabels.
            for (var i = 0; i < metadataLabels.Count; i++)
            {
                var c = CreateColumnHeaderFromLabel(metadataLabels[i], i);
                Model.ProjectExplorerColumnHeaders.Add(c);
            }


            // Read the Project's settings to see if it contains information about
            // which columns to show the user
            LoadSavedColumns();

            // If this is a new project/dataset, we need to create that settings object
            // Save the column headers initially. Handy if you crash the 
            // program before explicitly saving
            if (Model.CurrentProject?.Settings?.ProjectExplorerColumnHeaders == null)
            {
                SaveColumnHeaders();
            }
        }

        /// <summary>
        ///     Gets the default column headers
        /// </summary>
        /// <returns>default column headers</returns>
        public static List<ColumnHeader> GetDefaultColumnHeaders()
        {
            // IsHeaderEnabled false marks the columns that are always shown and cannot be toggled.
            // IsHeaderVisible sets whether an enabled column starts shown. A new list is built on
            // every call, so callers can modify the result without touching anyone else's.
            return new List<ColumnHeader>()
            {
                new ColumnHeader() {Header = "Status", PropertyName = "ServerState", IsHeaderVisible = true, IsHeaderEnabled = false, ColumnType = ColumnType.String, Width = 58},
                new ColumnHeader() {Header = "Video", PropertyName = "VideoStatus", IsHeaderVisible = true, IsHeaderEnabled = false, ColumnType = ColumnType.String},
                new ColumnHeader() {Header = "File", PropertyName = "NameWithExtension", IsHeaderVisible = true, IsHeaderEnabled = false, ColumnType = ColumnType.String, Width = 340},
                new ColumnHeader() {Header = "Time", PropertyName = "TotalSeconds", IsHeaderVisible = true, IsHeaderEnabled = true, ColumnType = ColumnType.String, CellTemplate = "TemplateFileTime", Width = 82},
                new ColumnHeader() {Header = "Length", PropertyName = "NumberSamples", IsHeaderVisible = true, IsHeaderEnabled = true, ColumnType = ColumnType.Integer, CustomHeaderToolTip = "Total samples in file", CellTemplate = "TemplateNumberSamples", Width=82},
                new ColumnHeader() {Header = "Size", PropertyName = "FileSize", IsHeaderVisible = false, IsHeaderEnabled = true, ColumnType = ColumnType.Integer, CellTemplate = "TemplateFileSize", Width = 82},
                new ColumnHeader() {Header = "Labels", Session = null, PropertyName = "NumberOfSegmentsPrimary", IsHeaderVisible = true, IsHeaderEnabled = true,  ColumnType = ColumnType.Integer, CellTemplate = "TemplatePrimaryNumberOfSegments", Width = 86},
                new ColumnHeader() {Header = "Distribution", Session = null, PropertyName = "LabelDistributionPrimaryString", IsHeaderVisible = true, IsHeaderEnabled = true,  ColumnType = ColumnType.String, Width = 94, CellTemplate = "TemplatePrimaryLabelDistribution"},
                new ColumnHeader() {Header = "Uploaded", PropertyName = "CreatedAtLocal", IsHeaderVisible = true, IsHeaderEnabled = true, ColumnType = ColumnType.DateTime, CellTemplate = "TemplateCreatedAt", Width = 165},
                new ColumnHeader() {Header = "Sample Rate", PropertyName = "CaptureConfiguration.SampleRate", IsHeaderVisible = false, IsHeaderEnabled = true, ColumnType = ColumnType.Integer, CellTemplate = "TemplateSampleRate"},
                new ColumnHeader() {Header = "Sensor Configuration", PropertyName = "CaptureConfiguration.Name", IsHeaderVisible = false, IsHeaderEnabled = true, ColumnType = ColumnType.String, CellTemplate = "TemplateSensorConfiguraton"},
                new ColumnHeader() {Header = "UUID", PropertyName = "Uuid", IsHeaderVisible = false, IsHeaderEnabled = true, Width = 275, ColumnType = ColumnType.String},

            };
        }

        private static void LoadSavedColumns()
        {
            var currentColumnHeaders = Model.CurrentProject?.Settings?.ProjectExplorerColumnHeaders;

            if (currentColumnHeaders != null)
            {
                // Look at the columns that we currently have and compare it with what we should have
                // If for some reason we have more columns (maybe the user adds another Metadata label), then just add that column

                // What we do first is compare what we have in our GridView. We are shifting through the i=0..i=n elements
                foreach (var columnHeader in Model.ProjectExplorerColumnHeaders)
                {
                    // Then we need to see if what we have has a match within the Model
                    // We are comparing the Gridview Header "i", with the column header that comes from the saved project settings

                    ColumnHeaderDto savedColumnHeader;

                    // Session columns are matched on header name plus session id. Other columns
                    // are matched on header name plus whether they are metadata, so a metadata
                    // label with the same name as a built-in column does not take over its
                    // setting.
                    if (columnHeader.Session != null)
                    {
                        savedColumnHeader = currentColumnHeaders.FirstOrDefault(c => c.HeaderName == columnHeader.Header && c.SessionId == columnHeader.Session?.LocalId);
                    }
                    else
                    {
                        savedColumnHeader = currentColumnHeaders.FirstOrDefault(c =>
                            c.HeaderName == columnHeader.Header && c.IsMetadata == (columnHeader.MetadataLabel != null));
                    }


                    // The grid is changed only when the saved state and the current state
                    // disagree. This keeps a column from being added twice or removed when it is
                    // absent.
                    if (savedColumnHeader != null)
                    {
                        // If the columnHeader exists, add or remove it based on if it should be visible
                        if (!savedColumnHeader.IsSelected && columnHeader.IsHeaderVisible)
                        {
                            RemoveColumn(columnHeader);
                        }
                        else if (savedColumnHeader.IsSelected && !columnHeader.IsHeaderVisible)
                        {
                            AddColumn(columnHeader);
                        }

                        // make sure they match, they dont hafta match, but why not? it makes me feel good
                        columnHeader.IsHeaderVisible = savedColumnHeader.IsSelected;
                    }
                }
            }
        }

        /// <summary>
        ///     Saves the current column headers to the user config file
        /// </summary>
        public static void SaveColumnHeaders()
        {
            // This throws if CurrentProject is null. Only the null Settings case is guarded.
            var projectSettings = Model.CurrentProject.Settings;

            // Project Settings are null when the project is not reader
            // Newly created projects will never have project settings because 
            // they are created by the client. The client will "initalize"
            // the settings after asking the user to create one
            if (projectSettings == null)
                return;

            var dtoColumnHeaders = new List<ColumnHeaderDto>();

            // Each header is saved by name, session id and metadata flag, the same keys
            // LoadSavedColumns matches on. Changing one side without the other loses the saved
            // visibility.
            foreach (var columnHeader in Model.ProjectExplorerColumnHeaders)
            {
                var dtoColumnHeader = new ColumnHeaderDto()
                {
                    HeaderName = columnHeader.Header,
                    IsSelected = columnHeader.IsHeaderVisible,
                    SessionId = columnHeader.Session?.LocalId,
                    IsMetadata = columnHeader.MetadataLabel != null,
                };

                dtoColumnHeaders.Add(dtoColumnHeader);
            }

            Model.CurrentProject.Settings.ProjectExplorerColumnHeaders = dtoColumnHeaders;

            SettingsSupport.SaveProjectSettings();
        }

        /// <summary>
        ///     Adds the given column header to the current GridView
        /// </summary>
        /// <param name="columnHeader">Column to add</param>
        public static void AddColumn(ColumnHeader columnHeader)
        {
            ProjectExplorerSupport.AddColumn(columnHeader, LabelModeFileGridView);
        }

        /// <summary>
        /// The header is registered in the model before the column is added, so a later
        /// SaveColumnHeaders includes it.
        /// </summary>
        private static void AddColumn(Label label, int index)
        {
            var columnHeader = CreateColumnHeaderFromLabel(label, index);

            Model.ProjectExplorerColumnHeaders.Add(columnHeader);

            ProjectExplorerSupport.AddColumn(columnHeader);
        }
    }
}
