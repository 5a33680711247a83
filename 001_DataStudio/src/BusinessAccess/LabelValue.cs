/*
 * Represents one value a label can take, with an optional annotation color, and binds it to the
 * label explorer views. Renaming goes through the Rename property, which validates the new text,
 * saves it through Update and then refreshes the label explorer, filters, ordering and, for
 * non-metadata labels, the confusion matrix and segment views. Add goes to the server first
 * whenever a cloud project is connected; Update and Remove do so only when the record is also
 * found in the parent label's cached LabelValues. Otherwise only the local row changes and is
 * flagged for later sync, and Upload later creates the server record for an existing local row.
 */
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Support;
using DataStudio.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using DataStudio.Common.Utilities.Enumerations;
using System.Windows.Media;

namespace DataStudio.BusinessAccess
{
    public class LabelValue : ObservableContent
    {
        string labelValue;
        bool isRename;
        bool isLabelValueFiltered;
        SolidColorBrush annotationColor;

        /// <summary>
        /// Assigned only from a loaded entity or after a successful local insert in Add.
        /// </summary>
        public int LocalId { get; private set; }

        /// <summary>
        /// Server identifier; Update and Remove use it to find the cached server record under the
        /// parent label.
        /// </summary>
        public Guid? Uuid { get; set; }

        public string Value
        {
            get
            {
                return labelValue;
            }

            set
            {
                labelValue = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Binding target for inline editing: it reads as Value and commits the change when
        /// written.
        /// </summary>
        public string Rename
        {
            get
            {
                return Value;
            }

            set
            {
                string origValue = Value;
                // Input is trimmed, so " Walk " is stored as "Walk"; a null input stays null.
                string newValue = value?.Trim();
                // Nothing is saved when the original value is empty or the trimmed input equals
                // it, but rename mode still ends below.
                if (!string.IsNullOrEmpty(origValue) && !origValue.Equals(newValue))
                {
                    string nameValidation = ProjectPropertiesSupport.LabelValueNameValidation(newValue, Label, this);
                    if (!string.IsNullOrEmpty(nameValidation))
                    {
                        LogManager.ErrorToast(nameValidation);
                        // Returning here leaves IsRename true, so the edit stays open after the
                        // error toast.
                        return;
                    }
                    // Value is set before Update because Update maps this object onto the stored
                    // row.
                    Value = newValue;
                    DataAccessResults dataAccessResults = Update();
                    if (dataAccessResults.Success)
                    {
                        if (Label != null)
                        {
                            if (Label.IsMetadata)
                            {
                                LabelExplorerSupport.Model.RefreshMetadataBinding();
                            }
                            else
                            {
                                LabelExplorerSupport.Model.RefreshLabelDataBinding();
                                // Only non-metadata labels restart the confusion matrix
                                // computation and refresh segment bindings.
                                ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
                            }
                        }
                        ProjectExplorerSupport.CheckGroupUpdate(Label);
                        LabelExplorerSupport.RefreshFilter(this);
                        Label.ReorderLabelValues();
                        if (!Label.IsMetadata)
                        {
                            CaptureDataSupport.RefreshLabelValueBindings();
                        }
                    }
                    else
                    {
                        // On a failed save the old name is restored in memory and rename mode
                        // stays on.
                        Value = origValue;
                        dataAccessResults.PrintErrorToast("Could not rename label");
                        return;
                    }
                }
                // Leaving rename mode and re-raising Value and Rename makes the view show the
                // committed or unchanged text.
                IsRename = false;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Rename));
            }
        }

        public bool IsRename
        {
            get
            {
                return isRename;
            }

            set
            {
                isRename = value;
                OnPropertyChanged(nameof(IsRename));
            }
        }

        public bool IsLabelValueFiltered
        {
            get
            {
                return isLabelValueFiltered;
            }
            set
            {
                isLabelValueFiltered = value;
                OnPropertyChanged(nameof(IsLabelValueFiltered));
            }
        }

        public string LabelValueFilterName
        {
            get
            {
                // With segment groups shown the label name is prefixed, e.g. "Gesture - Walk";
                // otherwise only "Walk".
                return MainWindowSupport.Model.ProjectPropertiesModel.ShowSegmentGroups ? Label.Name + " - " + Value : Value;
            }
        }

        public SolidColorBrush AnnotationColor
        {
            get
            {
                return annotationColor;
            }
            set
            {
                annotationColor = value;
                OnPropertyChanged(nameof(AnnotationColor));
            }
        }

        public Label Label { get; set; }

        public LabelValue(Label label)
        {
            Label = label;
        }

        /// <summary>
        /// Builds from a stored row; the color string is parsed by SetColor.
        /// </summary>
        public LabelValue(LabelValueEntity labelValueEntity, Label label)
        {
            LocalId = labelValueEntity.Id;
            Uuid = labelValueEntity.Uuid;
            Label = label;
            Value = labelValueEntity.Value;
            SetColor(labelValueEntity.Color);
        }

        private void SetColor(string colorString)
        {
            // A null or empty color string means no color.
            if (string.IsNullOrEmpty(colorString))
            {
                AnnotationColor = null;
            }
            else
            {
                try
                {
                    AnnotationColor = SolidColorBrushHelper.Load(colorString);
                }
                catch (FormatException)
                {
                    // An unparsable color is logged and AnnotationColor is left as it was, which
                    // is null for a newly built object.
                    LogManager.Error("Label color '" + colorString + "' was invalid");
                }
            }
        }

        /// <summary>
        /// A new value gets a local row under the parent label's LocalId.
        /// </summary>
        public DataAccessResults Add()
        {
            LabelValueEntity labelValueEntity = new LabelValueEntity(Label.LocalId);
            labelValueEntity.Map(this);

            // When connected, the value is created on the server under the parent label's Uuid
            // before the local row is written.
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                LabelDao labelDao = MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(c => c.Uuid.Equals(Label.Uuid));
                LabelValueDao labelValueDao = new LabelValueDao(Label.IsMetadata, Label.Uuid);
                labelValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                labelValueDao.Map(this);
                DataAccessResults dataAccessResults = labelValueDao.Add();
                if (dataAccessResults.Success)
                {
                    // Caching the record under the parent label lets Update and Remove find it
                    // later.
                    labelDao.LabelValues.Add(labelValueDao);
                    Uuid = labelValueDao.Uuid;
                    labelValueEntity.SetCloudProperties(labelValueDao);
                    DataAccessResults localDataAccessResults = labelValueEntity.Add();
                    if (localDataAccessResults.Success)
                    {
                        LocalId = labelValueEntity.Id;
                    }
                    return localDataAccessResults;
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                // While disconnected the row is flagged ToBeAdded for a later upload.
                labelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                DataAccessResults localDataAccessResults = labelValueEntity.Add();
                if (localDataAccessResults.Success)
                {
                    LocalId = labelValueEntity.Id;
                }
                return localDataAccessResults;
            }
        }

        public DataAccessResults Update()
        {
            LabelValueEntity labelValueEntity = DatabaseSupport.GetLabelValueEntity(this);
            labelValueEntity.Map(this);

            LabelDao labelDao = MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(s => s.Uuid.Equals(Label.Uuid));
            // The record is found through the parent label's cached list, matched on this
            // value's Uuid; without one the change is saved locally.
            LabelValueDao labelValueDao = labelDao?.LabelValues.FirstOrDefault(c => c.Uuid.Equals(Uuid));
            // The server path needs both a connection and a cached record.
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && labelValueDao != null)
            {
                labelValueDao.Map(this);
                DataAccessResults dataAccessResults = labelValueDao.Update();
                if (dataAccessResults.Success)
                {
                    labelValueEntity.SetCloudProperties(labelValueDao);
                    return labelValueEntity.Update();
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                // Only rows already on the server are flagged ToBeUpdated; a row awaiting its
                // first upload keeps its status.
                if (labelValueEntity.Uuid.HasValue)
                {
                    labelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
                }
                return labelValueEntity.Update();
            }
        }
        
        public DataAccessResults Remove()
        {
            LabelValueEntity labelValueEntity = DatabaseSupport.GetLabelValueEntity(this);

            LabelDao labelDao = MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(s => s.Uuid.Equals(Label.Uuid));
            LabelValueDao labelValueDao = labelDao?.LabelValues.FirstOrDefault(c => c.Uuid.Equals(Uuid));
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && labelValueDao != null)
            {
                DataAccessResults dataAccessResults = labelValueDao.Remove();
                if (dataAccessResults.Success)
                {
                    // The cached record is dropped after the server delete succeeds, then the
                    // local row is deleted.
                    labelDao.LabelValues.Remove(labelValueDao);
                    return labelValueEntity.Remove();
                }
                else
                {
                    return dataAccessResults;
                }
            }
            else
            {
                if (labelValueEntity.Uuid.HasValue)
                {
                    labelValueEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                    // The stored text is replaced with a unique name carrying a new GUID, so the
                    // row pending deletion no longer holds the original name.
                    labelValueEntity.Value = "ToBeDeleted_" + Guid.NewGuid().ToString();
                    return labelValueEntity.Update();
                }
                else
                {
                    // A row never uploaded has nothing on the server, so it is deleted outright.
                    return labelValueEntity.Remove();
                }
            }
        }

        /// <summary>
        /// Creates the server record for a value that already has a local row and writes the
        /// returned cloud properties onto that row; the connection state is not checked here.
        /// </summary>
        public DataAccessResults Upload()
        {
            LabelValueEntity labelValueEntity = DatabaseSupport.GetLabelValueEntity(this);
            LabelValueDao labelValueDao = new LabelValueDao(Label.IsMetadata, Label.Uuid);
            labelValueDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
            labelValueDao.Map(this);
            DataAccessResults dataAccessResults = labelValueDao.Add();
            if (dataAccessResults.Success)
            {
                // The cache entry is added only when the parent label's server record is cached;
                // otherwise the null-conditional skips it.
                MainWindowSupport.Model.ConnectModel.LabelList.FirstOrDefault(c => c.Uuid.Equals(Label.Uuid))?.LabelValues.Add(labelValueDao);
                Uuid = labelValueDao.Uuid;
                labelValueEntity.SetCloudProperties(labelValueDao);
                return labelValueEntity.Update();
            }
            else
            {
                return dataAccessResults;
            }
        }
    }
}
