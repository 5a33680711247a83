/*
 * Represents one bindable project label: its name, type, metadata and dropdown flags, and its
 * values, and saves it to the local project database and, when a cloud project is connected, to
 * the cloud. Add, Update, Remove and Upload each take the local entity and, on the cloud path,
 * change the cloud object first. Only after the cloud call succeeds do they copy its cloud
 * properties onto the local entity and save that. Offline changes set a local status on the entity
 * instead. Rename validates an edited name, saves it through Update, puts the old name back on
 * failure and refreshes the label and project explorer views.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using DataStudio.Support;
using System;
using System.ComponentModel;
using System.Linq;

namespace DataStudio.BusinessAccess
{
    public class Label : ObservableContent
    {
        private string name;
        private bool isRename;
        private BindingList<LabelValue> labelValues = new BindingList<LabelValue>();
        private bool isDropdown;

        public int LocalId { get; private set; }
        public Guid? Uuid { get; set; }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Target for an inline rename edit. The getter returns Name, and the setter checks, saves
        /// and rolls back the new name.
        /// </summary>
        public string Rename
        {
            get { return Name; }
            set
            {
                var oldName = Name;
                // The value is trimmed, so "  Speed " is saved as "Speed". The comparison is
                // ordinal, so a change of case alone counts as a rename. If the current name is
                // empty, nothing is checked or saved, but the rename state is still cleared below.
                var newName = value?.Trim();
                if (!string.IsNullOrEmpty(oldName) && !oldName.Equals(newName))
                {
                    var error = ProjectPropertiesSupport.LabelValidation(newName, this);
                    if (!string.IsNullOrEmpty(error))
                    {
                        LogManager.ErrorToast(error);
                        return;
                    }

                    // Metadata labels may not take the reserved default segment name in any
                    // casing. This check runs after the general label validation.
                    if (IsMetadata && newName.Equals(Resources.LabelDefaultSegmentName, StringComparison.OrdinalIgnoreCase))
                    {
                        LogManager.ErrorToast(Resources.LabelDefaultSegmentName + " is a reserved label name");
                        return;
                    }

                    // Name is set before Update because Update maps this label's current fields
                    // onto the entity and the cloud object; the old name is put back if the save
                    // fails.
                    Name = newName;
                    var results = Update();
                    if (!results.Success)
                    {
                        Name = oldName;
                        results.PrintErrorToast("Could not rename label");
                        return;
                    }
                    else
                    {
                        if (IsMetadata)
                        {
                            LabelExplorerSupport.Model.RefreshMetadataBinding();
                        }
                        else
                        {
                            LabelExplorerSupport.Model.RefreshLabelDataBinding();
                        }

                        // After a successful save, labels are reordered, capture metadata values
                        // are reloaded and explorer columns are rebound, so every view shows the
                        // new name.
                        MainWindowSupport.Model.ProjectPropertiesModel.ReorderLabels(IsMetadata);
                        ProjectExplorerSupport.LoadCaptureMetadataValues(ProjectExplorerSupport.Model.CaptureFileInfos);
                        ProjectExplorerSupport.ReloadProjectExplorerColumnBindings();
                    }
                }
                // Reached on success and when the name is unchanged. The error paths return
                // earlier and leave IsRename as it was.
                IsRename = false;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Rename));
            }
        }

        /// <summary>
        /// Labels built with the parameterless constructor default to "string". The entity
        /// constructor overwrites this.
        /// </summary>
        public string Type { get; set; } = ("string");

        public bool IsRename
        {
            get { return isRename; }
            set
            {
                isRename = value;
                OnPropertyChanged(nameof(IsRename));
            }
        }

        public bool IsMetadata { get; set; }

        public bool IsDropdown
        {
            get { return isDropdown; }
            set
            {
                isDropdown = value;
                OnPropertyChanged(nameof(IsDropdown));
            }
        }

        public BindingList<LabelValue> LabelValues
        {
            get { return labelValues; }
            set
            {
                labelValues = value;
                OnPropertyChanged(nameof(LabelValues));
            }
        }

        public Label()
        {
        }

        /// <summary>
        /// Copies the stored columns from a local entity. LabelValues starts empty.
        /// </summary>
        public Label(LabelEntity labelEntity)
        {
            LocalId = labelEntity.Id;
            Uuid = labelEntity.Uuid;
            Name = labelEntity.Name;
            Type = labelEntity.Type;
            IsMetadata = labelEntity.IsMetadata;
            IsDropdown = labelEntity.IsDropdown;
        }

        /// <summary>
        /// The entity belongs to the current project's LocalId. When connected, the cloud add runs
        /// first, and its object joins LabelList, where Update and Remove look it up by Uuid. A
        /// failed cloud add returns its results and creates no local row. LocalId is set only when
        /// the local add succeeds.
        /// </summary>
        public DataAccessResults Add()
        {
            var labelEntity = new LabelEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId);
            labelEntity.Map(this);
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                //Server add
                var labelDao = new LabelDao();
                labelDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection,
                    MainWindowSupport.Model.ConnectModel.SelectedProject);
                labelDao.Map(this);
                var results = labelDao.Add();
                if (results.Success)
                {
                    MainWindowSupport.Model.ConnectModel.LabelList.Add(labelDao);
                    Uuid = labelDao.Uuid;
                    labelEntity.SetCloudProperties(labelDao);
                    var addResults = labelEntity.Add();
                    if (addResults.Success)
                    {
                        LocalId = labelEntity.Id;
                    }
                    return addResults;
                }
                return results;
            }
            //Local add
            labelEntity.LocalStatus = LocalStatus.ToBeAdded;
            var localResults = labelEntity.Add();
            if (localResults.Success)
            {
                LocalId = labelEntity.Id;
            }

            return localResults;
        }

        /// <summary>
        /// The cloud object is found by Uuid in LabelList; a label without a matching entry there
        /// is saved locally, as offline.
        /// </summary>
        public DataAccessResults Update()
        {
            var labelEntity = DatabaseSupport.GetLabelEntity(this);
            labelEntity.Map(this);

            var labelDao = MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(c => c.Uuid.Equals(Uuid));
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && labelDao != null)
            {
                labelDao.Map(this);
                var results = labelDao.Update();
                if (results.Success)
                {
                    labelEntity.SetCloudProperties(labelDao);
                    return labelEntity.Update();
                }
                return results;
            }
            // An entity with a Uuid exists in the cloud, so it is marked ToBeUpdated. One without
            // a Uuid keeps its status.
            if (labelEntity.Uuid != null)
            {
                labelEntity.LocalStatus = LocalStatus.ToBeUpdated;
            }

            return labelEntity.Update();
        }

        /// <summary>
        /// On the cloud path the label is removed from the cloud, then from LabelList, then from
        /// the local database. A failed cloud removal leaves both in place.
        /// </summary>
        public DataAccessResults Remove()
        {
            var labelEntity = DatabaseSupport.GetLabelEntity(this);
            var labelDao = MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(c => c.Uuid.Equals(Uuid));
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && labelDao != null)
            {
                var results = labelDao.Remove();
                if (results.Success)
                {
                    MainWindowSupport.Model.ConnectModel.LabelList.Remove(labelDao);
                    return labelEntity.Remove();
                }
                return results;
            }
            if (labelEntity.Uuid != null)
            {
                // An offline label known to the cloud stays as a ToBeDeleted row. Its name gets a
                // random GUID suffix so it no longer carries the label's name.
                labelEntity.LocalStatus = LocalStatus.ToBeDeleted;
                labelEntity.Name = "ToBeDeleted_" + Guid.NewGuid().ToString();
                return labelEntity.Update();
            }

            return labelEntity.Remove();
        }

        /// <summary>
        /// Creates the cloud copy of a label that already has a local row, so the row is updated
        /// rather than added. Unlike Add, it does not check IsCloudProjectConnected.
        /// </summary>
        public DataAccessResults Upload()
        {
            var labelEntity = DatabaseSupport.GetLabelEntity(this);

            //Server add
            var labelDao = new LabelDao();
            labelDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection,
                MainWindowSupport.Model.ConnectModel.SelectedProject);
            labelDao.Map(this);
            var results = labelDao.Add();
            if (results.Success)
            {
                MainWindowSupport.Model.ConnectModel.LabelList.Add(labelDao);
                Uuid = labelDao.Uuid;
                labelEntity.SetCloudProperties(labelDao);
                return labelEntity.Update();
            }
            return results;
        }

        public void ReorderLabelValues()
        {
            // Sorts by Value with the default comparer, then assigns a new list so the LabelValues
            // change notification fires. The items themselves are the same objects.
            var newLabelValues = LabelValues.OrderBy(c => c.Value).ToList();
            LabelValues = new BindingList<LabelValue>(newLabelValues);
        }
    }
}
