/*
 * Holds the project's labels and the views derived from them for the project properties window.
 * The label lists and their flags are recomputed from the labels field on every read. Callers
 * therefore change that list and then call RefreshLabelBindings or ReorderLabels so bindings
 * re-read it. RefreshLabelBindings also turns on segment groups when more than one segment label
 * exists, and reloads label groups in the confusion matrix and label explorer. The class also
 * loads a local label config JSON beside the project file, and opens the properties window only
 * for subscribed accounts after saving the last used labels and project settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Properties;
using DataStudio.Support;
using DataStudio.Views.ProjectProperties;
using MahApps.Metro.SimpleChildWindow;
using Newtonsoft.Json;

namespace DataStudio.Models.ProjectProperties
{
    public class ProjectPropertiesModel : ObservableContent
    {
        #region Public Members

        /// <summary>
        /// The single backing list that every derived label property reads. The Labels property
        /// returns this same instance.
        /// </summary>
        public List<Label> labels = new List<Label>();

        private int projectPropertyTabIndex;
        private bool showSegmentGroups;

        public ProjectPropertiesModel()
        {
        }

        public int ProjectPropertyTabIndex
        {
            get
            {
                return this.projectPropertyTabIndex;
            }
            set
            {
                this.projectPropertyTabIndex = value;
                this.OnPropertyChanged("ProjectPropertyTabIndex");
            }
        }

        public List<LabelValue> SegmentLabelValues
        {
            get
            {
                var segmentValues = new List<LabelValue>();
                // Flattens the values of each segment label in name order, so values appear
                // grouped by their label. LabelValues uses the same pattern but walks labels in
                // stored order.
                var groups = SegmentLabels.Select(c => c.LabelValues).ToList();

                foreach (var group in groups)
                {
                    segmentValues.AddRange(group);
                }

                return segmentValues;
            }
        }

        public List<LabelValue> LabelValues
        {
            get
            {
                var labelValues = new List<LabelValue>();
                var groups = labels.Select(c => c.LabelValues).ToList();

                foreach (var group in groups)
                {
                    labelValues.AddRange(group);
                }

                return labelValues;
            }
        }

        public List<Label> SegmentLabels
        {
            get
            {
                // Segment labels are the non-metadata labels other than the one named by
                // Resources.SegmentIDLabelName, sorted by name. A new list is built on each read.
                return labels
                    .Where(l => !l.IsMetadata && !l.Name.Equals(Resources.SegmentIDLabelName))
                    .OrderBy(s => s.Name)
                    .ToList();
            }
        }

        public List<Label> MetadataLabels
        {
            get
            {
                return labels
                    .Where(l => l.IsMetadata)
                    .OrderBy(s => s.Name)
                    .ToList();
            }
        }

        /// <summary>
        /// This only notifies; the list itself is rebuilt and re-sorted by name when the binding
        /// reads it again.
        /// </summary>
        public void ReorderLabels(bool isMetadata)
        {
            if (isMetadata)
            {
                this.OnPropertyChanged("MetadataLabels");
            }
            else
            {
                this.OnPropertyChanged("SegmentLabels");
            }
        }

        public void RefreshLabelBindings()
        {
            this.OnPropertyChanged("MetadataLabels");
            this.OnPropertyChanged("SegmentLabels");
            this.OnPropertyChanged("SegmentLabelValues");
            this.OnPropertyChanged("HasMetadataLabels");
            this.OnPropertyChanged("HasSegmentLabelValues");
            this.OnPropertyChanged("HasMultipleSegmentLabels");
            this.OnPropertyChanged("MultipleSegmentLabelTooltip");

            // Groups are switched on automatically once more than one segment label exists, but
            // this method never switches them off.
            if (HasMultipleSegmentLabels)
            {
                ShowSegmentGroups = true;
            }

            ConfusionMatrixSupport.Model.ReloadLabelGroups();
            LabelExplorerSupport.RefreshGroupColumnBinding();
        }

        public bool HasSegmentLabelValues
        {
            get
            {
                // Reads through MainWindowSupport.Model.ProjectPropertiesModel rather than this
                // instance. HasMetadataLabels does the same.
                return MainWindowSupport.Model.ProjectPropertiesModel.SegmentLabelValues.Count > 0;
            }
        }

        public bool HasMetadataLabels
        {
            get
            {
                return MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels.Count > 0;
            }
        }

        public bool ShowSegmentGroups
        {
            get
            {
                return this.showSegmentGroups;
            }
            set
            {
                this.showSegmentGroups = value;
                // Label groups are reloaded before notifying, so views refreshed by the
                // notifications see the reloaded groups. SegmentLabelsTabHeader depends on this
                // flag and is raised with it.
                ProjectPropertiesSupport.ReloadLabelGroups();
                OnPropertyChanged("ShowSegmentGroups");
                OnPropertyChanged("SegmentLabelsTabHeader");
            }
        }

        public bool HasMultipleSegmentLabels
        {
            get
            {
                return this.SegmentLabels.Count > 1;
            }
        }

        public string SegmentLabelsTabHeader
        {
            get
            {
                if (ShowSegmentGroups)
                {
                    return " Segment Groups  ";
                }

                return " Segment Labels  ";
            }
        }

        public string MultipleSegmentLabelTooltip
        {
            get
            {
                if (HasMultipleSegmentLabels)
                {
                    return "Cannot disable if your project has more than one label group";
                }

                return "Enables ability to create multiple segment label groups in your project";
            }
        }

        public List<Label> Labels
        {
            get
            {
                return labels;
            }
        }

        private Label selectedSegmentLabel;

        public Label SelectedSegmentLabel
        {
            get
            {
                return selectedSegmentLabel;
            }
            set
            {
                // A label that loses selection has IsRename cleared. Reselecting the same label
                // keeps its rename state.
                if (selectedSegmentLabel != null && selectedSegmentLabel != value)
                {
                    selectedSegmentLabel.IsRename = false;
                }
                selectedSegmentLabel = value;
                OnPropertyChanged("SelectedSegmentLabel");
            }
        }

        private Label selectedMetadataLabel;

        public Label SelectedMetadataLabel
        {
            get
            {
                return selectedMetadataLabel;
            }
            set
            {
                if (selectedMetadataLabel != null && selectedMetadataLabel != value)
                {
                    selectedMetadataLabel.IsRename = false;
                }
                selectedMetadataLabel = value;
                OnPropertyChanged("SelectedMetadataLabel");
            }
        }

        private Label selectedGroupLabel;

        public Label SelectedGrouplabel
        {
            get
            {
                return selectedGroupLabel;
            }
            set
            {
                // IsGroupSelected is derived from this value and is raised alongside it.
                selectedGroupLabel = value;
                OnPropertyChanged("SelectedGrouplabel");
                OnPropertyChanged("IsGroupSelected");
            }
        }

        public bool IsGroupSelected
        {
            get
            {
                return SelectedGrouplabel != null;
            }
        }

        #endregion

        #region Public Methods

        public LabelConfigTemplateDao GetLocalLabelConfigTemplate(string localProjectPath)
        {
            // The config file is looked up in the directory that contains the project file, under
            // the name in Resources.LabelConfigFileName.
            var labelConfigPath = Path.Combine(Path.GetDirectoryName(localProjectPath),
                Resources.LabelConfigFileName);
            if (File.Exists(labelConfigPath))
            {
                var labelConfigJson = File.ReadAllText(labelConfigPath);
                // A missing file returns null silently. Bad JSON is reported through the error
                // toast and also returns null. A JSON null literal deserializes to null and is
                // returned as is.
                try
                {
                    var labelConfig = JsonConvert.DeserializeObject<LabelConfigTemplateDao>(labelConfigJson);
                    // ExpandFromMobile is applied before the template is returned, and only when
                    // deserialization produced an object.
                    labelConfig?.ExpandFromMobile();
                    return labelConfig;
                }
                catch (Exception e)
                {
                    LogManager.ErrorToast.Invoke("Could not deserialize local label config template. " + e.Message);
                }
            }
            return null;
        }

        public async Task OpenProjectPropertiesWindow(int index = 0, Action onCloseAction = null)
        {
            // Unsubscribed accounts get an info toast, and the method returns before anything is
            // saved or shown.
            if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
            {
                LogManager.InfoToast.Invoke("Must have an active subscription to update project properties");
                return;
            }

            // Last used labels and project settings are saved before the window is created and
            // shown.
            CaptureDataSupport.SetLastUsedLabels();
            SettingsSupport.SaveProjectSettings();

            // The window receives the starting tab index and the optional close action. It is
            // shown as an overlay filling the current main window's content.
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow,
                new ProjectPropertiesWindow(index, onCloseAction),
                ChildWindowManager.OverlayFillBehavior.WindowContent);
        }
        #endregion
    }
}
