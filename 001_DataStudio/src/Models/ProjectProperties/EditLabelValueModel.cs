/*
 * Backs the dialog that lists, renames and deletes the values of one label, either metadata values
 * or segment labels. DeleteLabelValue asks for confirmation and records which captures use the
 * value. It then deletes the value from storage, reports those captures as changed, and strips
 * in-memory references to the value, with separate cleanup paths for metadata and segment labels.
 * CheckForSegmentLabel supplies a label when none was given and the project has no segment labels.
 * Choosing a different value ends rename mode on the previous one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Local;
using DataStudio.Support;

namespace DataStudio.Models.ProjectProperties
{
    using Capture = DataStudio.BusinessAccess.Capture;
    public class EditLabelValueModel : ObservableContent
    {
        private Label label;
        private LabelValue selectedLabelValue;
        /// <summary>
        /// The message and title are null until a label is assigned, then worded for metadata
        /// values or for segment labels.
        /// </summary>
        public string Message => 
            Label == null ? null :
            Label.IsMetadata ? 
            "Update values for " + Label.Name :
            "Update labels in the " + Label.Name + " group";
        public string Title =>
            Label == null ? null :
            Label.IsMetadata ?
            "Edit Metadata Values" :
            "Edit Labels";
        public Label Label
        {
            get => label;
            set
            {
                label = value;
                OnPropertyChanged("Label");
                OnPropertyChanged("Message");
                OnPropertyChanged("Title");
            }
        }
        public LabelValue SelectedLabelValue
        {
            get => selectedLabelValue;
            set
            {
                // Rename mode is only turned off when the selection moves to a different value;
                // selecting the same value again keeps it renaming.
                if (selectedLabelValue != null && selectedLabelValue != value)
                    selectedLabelValue.IsRename = false;
                selectedLabelValue = value;
                OnPropertyChanged("SelectedLabelValue");
            }
        }
        public void DeleteLabelValue()
        {
            // Does nothing when no value is selected.
            if (SelectedLabelValue == null)
                return;

            // The name is kept up front so the final toast can still show it after the value has
            // been removed.
            string name = SelectedLabelValue.Value;
            string message = "Are you sure you want to delete '" + name + "'?";
            if (Label.IsMetadata)
                message += "\n\nDeleting a metadata value will permanently delete the property from all files in your project.";
            else
                message += "\n\nDeleting a segment label will permanently delete all segments in your project that use the label.";
            // Only Yes deletes; both No and Cancel leave everything unchanged.
            var result = MessageBox.Show(message, "Delete confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // The captures linked to the value are gathered before Remove, so the list
                // reflects the links as they were before the deletion. It is later passed to
                // CheckChangedCaptureLabelValues.
                List<System.Tuple<Capture, int>> initialList = new List<System.Tuple<Capture, int>>();
                if (Label.IsMetadata)
                {
                    List<CaptureMetadataValueEntity> metadataValueEntityList = DatabaseSupport.GetCaptureMetadataValueEntities(SelectedLabelValue);
                    initialList = ProjectSelectSupport.GetChangedCaptureList(metadataValueEntityList.Select(c => c.Capture).ToList());
                }
                else
                {
                    List<CaptureLabelValueEntity> labelValueEntityList = DatabaseSupport.GetCaptureLabelValueEntities(SelectedLabelValue);
                    initialList = ProjectSelectSupport.GetChangedCaptureList(labelValueEntityList.Select(c => c.Capture).ToList());
                }
                // If the storage removal fails, an error toast is shown and the method returns
                // before any in-memory list is touched, so every list still holds the value.
                var localResult = SelectedLabelValue.Remove();
                if (!localResult.Success)
                {
                    localResult.PrintErrorToast("Could not delete value");
                    return;
                }
                ProjectSelectSupport.CheckChangedCaptureLabelValues(initialList);
                // Metadata cleanup matches by LocalId. It removes the first matching capture
                // metadata binding and the matching remembered file metadata entry. It then
                // deletes the value's project explorer rows, checks the group for updates, and
                // finally removes the value from the label.
                if (SelectedLabelValue.Label.IsMetadata)
                {
                    CaptureMetadataValue captureMetadataValue = LabelExplorerSupport.Model.CaptureMetadataValueList.FirstOrDefault(c => c.LabelValue.LocalId.Equals(SelectedLabelValue.LocalId));
                    if (captureMetadataValue != null)
                        LabelExplorerSupport.Model.RemoveCaptureMetadataValueBindings(captureMetadataValue);
                    LabelValue labelValue = LabelExplorerSupport.Model.RememberedFileMetadataList.FirstOrDefault(l => l.LocalId.Equals(SelectedLabelValue.LocalId));
                    if (labelValue != null)
                        LabelExplorerSupport.Model.RememberedFileMetadataList.Remove(labelValue);
                    ProjectExplorerSupport.DeleteLabelValueRows(SelectedLabelValue);
                    ProjectExplorerSupport.CheckGroupUpdate(Label);
                    Label.LabelValues.Remove(selectedLabelValue);
                }
                else
                {
                    // Segment cleanup first collects every capture label value that points at this
                    // value by LocalId; the ?. skips entries with no label value. It then removes
                    // the value's segment filter, those bindings and its auto-add entry.
                    List<CaptureLabelValue> labelValueList = LabelExplorerSupport.Model.CaptureLabelValueList.Where(c => c.LabelValue?.LocalId == SelectedLabelValue.LocalId).ToList();
                    LabelExplorerSupport.RemoveSegmentFilter(SelectedLabelValue);
                    LabelExplorerSupport.Model.RemoveCaptureLabelValueBindings(labelValueList);
                    LabelValue labelValue = LabelExplorerSupport.Model.AutoAddSegmentLabels.FirstOrDefault(l => l.LocalId.Equals(SelectedLabelValue.LocalId));
                    if (labelValue != null)
                        LabelExplorerSupport.Model.AutoAddSegmentLabels.Remove(labelValue);
                    // The value is taken out of the label before the totals are refreshed, so the
                    // project explorer and every session recount without it. The confusion matrix
                    // thread is then started and the capture label bindings are refreshed.
                    Label.LabelValues.Remove(selectedLabelValue);
                    ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals();
                    SessionSupport.RefreshSessionSegmentTotals(SessionSupport.Model.ProjectSessions.ToList());
                    ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
                    CaptureDataSupport.RefreshLabelValueBindings();
                }
                LogManager.SuccessToast("'" + name + "' deleted");
            }
        }
        /// <summary>
        /// A label is only needed when none is set and the project has zero segment labels;
        /// AutoAddlabel is then asked for one. The method returns false only when that call gives
        /// null. It returns true in every other case, including when Label stays null because
        /// segment labels already exist.
        /// </summary>
        public bool CheckForSegmentLabel()
        {
            if (Label == null && MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabels.Count == 0)
            {
                Label newLabelNullable = ProjectPropertiesSupport.AutoAddlabel();
                if (newLabelNullable == null)
                    return false;
                Label = newLabelNullable;
            }
            return true;
        }
    }
}
