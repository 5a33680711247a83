/*
 * Models one labeling session for data binding: its local and server ids, name, lock state,
 * preprocess and parameter JSON, attached label values and label counts. Setting Preprocess or
 * Parameters parses the JSON into PreprocessSteps and InputContracts, then UpdateToolTip rebuilds
 * the display pairs in InputContractObjects. Add, Update, Remove and Upload write through a cloud
 * SessionDao when a project is connected, then mirror the result into the local SessionEntity;
 * otherwise they save locally and mark the entity with a pending LocalStatus. Selection and
 * enabled state are not stored here but read on each access from the shared LabelExplorerSupport
 * and SessionSelectSupport models, so callers must raise change notifications when those models
 * change.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud.StepManagement;
using DataStudio.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DataStudio.BusinessAccess
{
    public class Session : ObservableContent
    {
        public Session() { }

        /// <summary>
        /// The order of assignments matters. Custom is set before Preprocess and Parameters because
        /// UpdateToolTip returns early for manual sessions. Preprocess is set before Parameters so
        /// that GetInputColumns can find the preprocess steps when the parameters are displayed.
        /// Name comes first so the error toasts can show it.
        /// </summary>
        public Session(DataAccess.Local.SessionEntity sessionEntity)
        {
            LocalId = sessionEntity.Id;
            ServerId = sessionEntity.ServerId;
            Name = sessionEntity.Name;
            Custom = sessionEntity.Custom;
            Preprocess = sessionEntity.PreProcess;
            Parent = sessionEntity.Parent;
            Parameters = sessionEntity.Parameters;
            IsLocked = sessionEntity.IsLocked;
            CreatedAt = sessionEntity.CreatedAt;
        }

        public int LocalId { get; set; }
        public int? ServerId { get; set; }
        public bool Custom { get; set; }
        public int? Parent { get; set; }

        /// <summary>
        /// Holds the raw JSON. PreprocessSteps holds its parsed form.
        /// </summary>
        string preprocess;
        public string Preprocess
        {
            get { return preprocess; }
            // An empty value leaves PreprocessSteps as it was. If the parse or the tooltip rebuild
            // throws, the raw string is still kept, but the steps are reset to an empty
            // dictionary.
            set
            {
                preprocess = value;
                try
                {
                    if (!string.IsNullOrEmpty(Preprocess))
                    {
                        PreprocessSteps = JsonConvert.DeserializeObject<Dictionary<int, PreprocessStep>>(Preprocess);
                    }
                    UpdateToolTip();
                }
                catch (Exception ex)
                {
                    LogManager.ErrorToast($"Could not load preprocess transforms in session '{Name}'");
                    LogManager.ServerLog($"PreprocessSteps Parse", ex);
                    PreprocessSteps = new Dictionary<int, PreprocessStep>();
                }
            }
        }

        /// <summary>
        /// Holds the raw JSON for the segmenter input. SegmenterInputDao and InputContracts hold
        /// its parsed form.
        /// </summary>
        string parameters;
        public string Parameters
        {
            get { return parameters; }
            // A null or empty value leaves SegmenterInputDao and InputContracts as they were.
            // Contracts are rebuilt only when the server's segmenter algorithm list is non-empty.
            // If anything throws, SegmenterInputDao becomes null and InputContracts keeps whatever
            // was added before the failure.
            set
            {
                parameters = value;
                try
                {
                    if (!string.IsNullOrEmpty(parameters))
                    {
                        SegmenterInputDao = JsonConvert.DeserializeObject<DataAccess.Cloud.SegmenterInputDao>(parameters);
                        // Cleared before rebuilding, so assigning the same JSON twice does not
                        // duplicate contracts.
                        InputContracts.Clear();
                        if (SessionSupport.Model.SegmenterAlgorithmsOnServer.Count > 0)
                        {
                            var segmenter = SessionSupport.GetSegmenterAlgorithm(this);
                            if (segmenter == null)
                            {
                                LogManager.Error($"Segmenter algorithm {SegmenterInputDao.Name} could not be found in session {Name}");
                            }
                            SegmenterAlgorithmDao = segmenter;
                            // Each saved input is matched by name to the algorithm's contract. The
                            // saved value is converted to the contract's declared type and set on
                            // a clone, not on the algorithm's own contract object. Inputs with no
                            // matching contract are logged and left out.
                            foreach (var input in SegmenterInputDao.Inputs)
                            {
                                var contract = SegmenterAlgorithmDao.InputContracts.FirstOrDefault(inputs => inputs.Name.Equals(input.Key));
                                if (contract != null)
                                {
                                    var clone = contract.Clone();
                                    var val = ObjectHelper.ConvertToValidType(clone.Name, clone.Type, input.Value);
                                    clone.Value = val;
                                    InputContracts.Add(clone);
                                }
                                else
                                {
                                    LogManager.Error($"Segmenter algorithm input contract not found for {input.Key} in session {Name}");
                                }
                            }
                        }
                    }
                    UpdateToolTip();
                }
                catch (Exception ex)
                {
                    LogManager.ErrorToast($"Could not load parameters in session '{Name}'");
                    LogManager.ServerLog("Session Parameters Parse", ex);
                    SegmenterInputDao = null;
                }
            }
        }

        public DataAccess.Cloud.SegmenterAlgorithmDao SegmenterAlgorithmDao { get; set; }
        public DataAccess.Cloud.SegmenterInputDao SegmenterInputDao { get; private set; }

        /// <summary>
        /// Gives the subset of input contracts flagged as streams. These are the inputs that
        /// UpdateToolTip resolves through GetInputColumns.
        /// </summary>
        public IEnumerable<DataAccess.Cloud.ContractParameterDao> GetStreamInputContract()
        {
            return InputContracts.Where(i => i.Streams);
        }

        /// <summary>
        /// Keyed by the integer keys of the Preprocess JSON object. Only the Preprocess setter
        /// replaces it.
        /// </summary>
        public Dictionary<int, PreprocessStep> PreprocessSteps { get; private set; } = new Dictionary<int, PreprocessStep>();
        public List<DataAccess.Cloud.ContractParameterDao> InputContracts { get; set; } = new List<DataAccess.Cloud.ContractParameterDao>();

        public bool IsAuto => !Custom;

        string name = "";
        public string Name
        {
            get => name;
            // Refreshes the label explorer's primary-session bindings and its active session list
            // before raising the change notification, so lists that show the name pick up the new
            // value.
            set
            {
                name = value;
                LabelExplorerSupport.Model.RefreshPrimarySessionBindings();
                LabelExplorerSupport.Model.RefreshActiveSessionList();
                OnPropertyChanged(nameof(Name));
            }
        }

        public List<CaptureLabelValue> CaptureLabelValues { get; set; } = new List<CaptureLabelValue>();

        public string SessionType => IsAuto ? "Auto" : "Manual";
        /// <summary>
        /// Primary takes precedence: a session selected as both primary and secondary is tagged
        /// "Primary".
        /// </summary>
        public string TagName => IsPrimary ? "Primary" : IsSecondary ? "Secondary" : null;
        public string TagToolTip => IsPrimary ? "The primary session is used as your ground truth for storing labels that are known to be real or true. This is typically the session used to train or label your events of interest. You can select any session in your project to be your primary session." :
                                                IsSecondary ? "The secondary session is used to compare labels against the primary session. This is typically used to compare model results to ground truth or to compare the differences between multiple ground truth sessions." : null;

        public SolidColorBrush TagColor
        {
            // Returns null when no WPF Application is running, because the colors come from
            // application resources. For a session that IsEnabled reports as disabled, the brush
            // is loaded with 0.25 as the second argument.
            get
            {
                if (Application.Current == null)
                {
                    return null;
                }
                if (IsPrimary)
                {
                    var color = (Color)Application.Current.Resources["ColorPrimarySession"];
                    return IsEnabled ? Common.Utilities.SolidColorBrushHelper.Load(color) : Common.Utilities.SolidColorBrushHelper.Load(color, 0.25);
                }
                if (IsSecondary)
                {
                    var color = (Color)Application.Current.Resources["ColorSecondarySession"];
                    return IsEnabled ? Common.Utilities.SolidColorBrushHelper.Load(color) : Common.Utilities.SolidColorBrushHelper.Load(color, 0.25);
                }
                return null;
            }
        }

        /// <summary>
        /// These properties are computed from the shared selection model, so this method only
        /// raises their change notifications after the selection moves away from this session.
        /// </summary>
        public void Unselect()
        {
            OnPropertyChanged(nameof(TagColor));
            OnPropertyChanged(nameof(TagName));
            OnPropertyChanged(nameof(IsPrimary));
            OnPropertyChanged(nameof(IsSecondary));
            OnPropertyChanged(nameof(IsPrimaryOrSecondary));
        }
        /// <summary>
        /// If no primary session is selected, the right side is null and the comparison with an int
        /// is false.
        /// </summary>
        public bool IsPrimary => LocalId == LabelExplorerSupport.Model.SelectedPrimarySession?.LocalId;
        public bool IsSecondary => LocalId == LabelExplorerSupport.Model.SelectedSecondarySession?.LocalId;
        public bool IsPrimaryOrSecondary => IsPrimary || IsSecondary;
        public string TextEditToolTip => IsAuto ? "Edit session algorithm parameters" : "Select an auto-session to edit algorithm parameters";
        /// <summary>
        /// Appends to the existing list without replacing it. Only values that belong to this
        /// session and are not marked ToBeDeleted are kept. The session totals are then recomputed.
        /// </summary>
        public void AddSessionCaptureLabelValues(List<CaptureLabelValue> captureLabelValues)
        {
            CaptureLabelValues.AddRange(captureLabelValues.Where(c => (c.Session.LocalId == LocalId) && c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted));
            DatabaseSupport.UpdateSessionTotals(new List<Session>() { this });
        }

        /// <summary>
        /// Replaces this session's values for one capture: everything for that capture's LocalId is
        /// removed, then the new values are added. Unlike AddSessionCaptureLabelValues, values
        /// without a label or with SaveStatus DeleteCheck are also dropped.
        /// </summary>
        public void UpdateSessionCaptureLabelValues(Capture capture, List<CaptureLabelValue> captureLabelValues)
        {
            CaptureLabelValues.RemoveAll(c => c.Capture.LocalId == capture.LocalId);
            CaptureLabelValues.AddRange(captureLabelValues.Where(c => c.Session.LocalId == LocalId
                                                                      && c.Label != null
                                                                      && c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted
                                                                      && c.SaveStatus != Common.Utilities.Enumerations.SaveStatus.DeleteCheck));
            DatabaseSupport.UpdateSessionTotals(new List<Session>() { this });
        }

        int numberOfFiles;
        public int NumberOfFiles
        {
            get => numberOfFiles;
            set
            {
                numberOfFiles = value;
                OnPropertyChanged(nameof(NumberOfFiles));
            }
        }

        int numberOfSegments;
        public int NumberOfSegments
        {
            get => numberOfSegments;
            set
            {
                numberOfSegments = value;
                OnPropertyChanged(nameof(NumberOfSegments));
            }
        }

        List<DataAccess.DataTransferObjects.Project.LabelDistributionDto> labelDistribution = new List<DataAccess.DataTransferObjects.Project.LabelDistributionDto>();
        public List<DataAccess.DataTransferObjects.Project.LabelDistributionDto> LabelDistribution
        {
            get => labelDistribution;
            // Builds a "color value " string for each entry whose LabelValue is set. For example,
            // two entries (red, "walk") and (blue, "run") give "red walk blue run ", with a
            // trailing space. An empty list gives "", which makes HasLabelDistribution false.
            set
            {
                labelDistribution = value;
                var str = "";
                foreach (var d in labelDistribution)
                {
                    if (d.LabelValue != null)
                    {
                        str += $"{d.LabelValue.AnnotationColor} {d.LabelValue.Value} ";
                    }
                }
                LabelDistributionString = str;
                OnPropertyChanged(nameof(LabelDistribution));
            }
        }

        int currentFileNumberOfSegments;
        public int CurrentFileNumberOfSegments
        {
            get => currentFileNumberOfSegments;
            set
            {
                currentFileNumberOfSegments = value;
                OnPropertyChanged(nameof(CurrentFileNumberOfSegments));
            }
        }

        List<DataAccess.DataTransferObjects.Project.LabelDistributionDto> currentFileLabelDistribution = new List<DataAccess.DataTransferObjects.Project.LabelDistributionDto>();
        public List<DataAccess.DataTransferObjects.Project.LabelDistributionDto> CurrentFileLabelDistribution
        {
            get => currentFileLabelDistribution;
            // Builds the display string in the same way as LabelDistribution, but for the current
            // file only.
            set
            {
                currentFileLabelDistribution = value;
                var str = "";
                foreach (var d in currentFileLabelDistribution)
                {
                    if (d.LabelValue != null)
                    {
                        str += $"{d.LabelValue.AnnotationColor} {d.LabelValue.Value} ";
                    }
                }
                CurrentFileLabelDistributionString = str;
                OnPropertyChanged(nameof(CurrentFileLabelDistribution));
            }
        }

        string currentFileLabelDistributionString;
        public string CurrentFileLabelDistributionString
        {
            get => currentFileLabelDistributionString;
            set
            {
                currentFileLabelDistributionString = value;
                OnPropertyChanged(nameof(CurrentFileLabelDistributionString));
                OnPropertyChanged(nameof(HasCurrentFileLabelDistribution));
            }
        }

        /// <summary>
        /// True once the current file's distribution has at least one entry with a label value.
        /// </summary>
        public bool HasCurrentFileLabelDistribution => !string.IsNullOrEmpty(CurrentFileLabelDistributionString);

        string labelDistributionString;
        public string LabelDistributionString
        {
            get => labelDistributionString;
            set
            {
                labelDistributionString = value;
                OnPropertyChanged(nameof(LabelDistributionString));
                OnPropertyChanged(nameof(HasLabelDistribution));
            }
        }

        public bool HasLabelDistribution => !string.IsNullOrEmpty(LabelDistributionString);

        public ObservableCollection<DataAccess.DataTransferObjects.ObjectHolderDto> InputContractObjects { get; set; } = new ObservableCollection<DataAccess.DataTransferObjects.ObjectHolderDto>();

        bool isLocked;
        public bool IsLocked
        {
            get => isLocked;
            // Raises notifications for the three lock texts as well, because they are derived from
            // this flag.
            set
            {
                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(LockedText));
                OnPropertyChanged(nameof(LockedToolTip));
                OnPropertyChanged(nameof(LockedMenuText));
            }
        }
        public string LockedText => IsLocked ? "Locked" : "Unlocked";
        public string LockedMenuText => IsLocked ? "Unlock" : "Lock";
        string UnlockText => "Segment locations and algorithm parameters can be changed";
        string LockText => "Segment locations and algorithm parameters cannot be changed";
        public string LockedToolTip => "Locked: " + LockText;
        public string LockedMenuToolTip => IsLocked ? "Unlock: " + UnlockText : "Lock: " + LockText;

        DateTime? createdAt;
        public DateTime? CreatedAt
        {
            get => createdAt;
            set
            {
                createdAt = value;
                OnPropertyChanged(nameof(CreatedAt));
                OnPropertyChanged(nameof(CreatedAtLocal));
            }
        }
        /// <summary>
        /// ToLocalTime treats a DateTime of Unspecified kind as UTC, so a stored value with no kind
        /// is shifted by the local offset.
        /// </summary>
        public DateTime? CreatedAtLocal => CreatedAt?.ToLocalTime();

        /// <summary>
        /// Null for manual sessions. An auto session whose parsed input has no name shows "Not
        /// found".
        /// </summary>
        public string Segmenter => IsAuto ? !string.IsNullOrEmpty(SegmenterInputDao?.Name) ? SegmenterInputDao.Name : "Not found" : null;

        public bool IsEnabled
        {
            // In the copy-segments and apply-labels windows, the session the operation starts from
            // cannot be chosen. In the segmenter-algorithm label mode, only auto sessions can be
            // chosen. In any other case the session is enabled.
            get
            {
                var disabled = SessionSelectSupport.Model.DisabledSession;
                switch (SessionSelectSupport.Model.WindowOrigin)
                {
                    case Common.Utilities.Enumerations.WindowOrigin.CopySegments:
                    case Common.Utilities.Enumerations.WindowOrigin.ApplyLabelsFromSession:
                        if (LocalId == disabled?.LocalId)
                        {
                            return false;
                        }
                        break;
                }
                if (!IsAuto && SessionSelectSupport.Model.WindowOrigin == Common.Utilities.Enumerations.WindowOrigin.LabelModeSegmenterAlgorithm)
                {
                    return false;
                }
                return true;
            }
        }

        public string TextDisabledToolTip
        {
            // Repeats the checks in IsEnabled to explain why the session is disabled. Returns null
            // when it is enabled.
            get
            {
                if (!IsEnabled)
                {
                    var disabled = SessionSelectSupport.Model.DisabledSession;
                    switch (SessionSelectSupport.Model.WindowOrigin)
                    {
                        case Common.Utilities.Enumerations.WindowOrigin.CopySegments:
                        case Common.Utilities.Enumerations.WindowOrigin.ApplyLabelsFromSession:
                            if (LocalId == disabled?.LocalId)
                            {
                                return $"Session '{disabled.Name}' is the original session.";
                            }
                            break;
                    }

                    if (SessionSelectSupport.Model.WindowOrigin == Common.Utilities.Enumerations.WindowOrigin.LabelModeSegmenterAlgorithm)
                    {
                        return "Select a session with a segmenter algorithm";
                    }
                }
                return null;
            }
        }

        #region Access to DataAccess or cloud classes

        /// <summary>
        /// When connected, the server insert comes first. If it fails, its result is returned and
        /// nothing is written locally. If it succeeds, the DAO is cached in ProjectSessions, and
        /// ServerId and CreatedAt are copied back before the local row is added. Offline, the row
        /// is marked ToBeAdded. LocalId changes only when the local insert succeeds.
        /// </summary>
        public DataAccess.Cloud.DataAccessResults Add()
        {
            var sessionEntity = new DataAccess.Local.SessionEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId);

            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var sessionDao = new DataAccess.Cloud.SessionDao();
                sessionDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
                sessionDao.Map(this);

                var results = sessionDao.Add();

                if (results.Success)
                {
                    MainWindowSupport.Model.ConnectModel.ProjectSessions.Add(sessionDao);

                    ServerId = sessionDao.ServerId;
                    CreatedAt = sessionDao.CreatedAt;
                    sessionEntity.SetCloudProperties(sessionDao);
                    var localResults = sessionEntity.Add();
                    if (localResults.Success)
                    {
                        LocalId = sessionEntity.Id;
                    }
                    return localResults;
                }
                else
                {
                    return results;
                }
            }
            else
            {
                sessionEntity.Map(this);
                sessionEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                var offlineResults = sessionEntity.Add();
                if (offlineResults.Success)
                {
                    LocalId = sessionEntity.Id;
                }
                return offlineResults;
            }
        }

        /// <summary>
        /// Without a cached server session with a matching ServerId, the change is saved locally.
        /// </summary>
        public DataAccess.Cloud.DataAccessResults Update()
        {
            // The cloud path needs both a connection and a cached DAO with the same ServerId.
            // Offline, a session with a ServerId is marked ToBeUpdated. A session without one
            // keeps its current local status.
            var sessionEntity = DatabaseSupport.GetSessionEntity(this);

            var sessionDao = MainWindowSupport.Model.ConnectModel.ProjectSessions.FirstOrDefault(c => c.ServerId.Equals(ServerId));
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && sessionDao != null)
            {
                sessionDao.Map(this);

                var results = sessionDao.Update();
                if (results.Success)
                {
                    sessionEntity.SetCloudProperties(sessionDao);
                    return sessionEntity.Update();
                }
                else
                {
                    return results;
                }
            }
            else
            {
                sessionEntity.Map(this);
                if (sessionEntity.ServerId.HasValue)
                {
                    sessionEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeUpdated;
                }
                return sessionEntity.Update();
            }
        }

        public DataAccess.Cloud.DataAccessResults Remove()
        {
            // When connected and cached, the server delete runs first. The cached DAO and the
            // local row are removed only if it succeeds. Offline, a session that exists on the
            // server is kept, marked ToBeDeleted and renamed to a unique "ToBeDeleted_" name. A
            // session with no ServerId is deleted locally at once.
            var sessionEntity = DatabaseSupport.GetSessionEntity(this);

            var sessionDao = MainWindowSupport.Model.ConnectModel.ProjectSessions.FirstOrDefault(c => c.ServerId.Equals(ServerId));
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && sessionDao != null)
            {
                var results = sessionDao.Remove();
                if (results.Success)
                {
                    MainWindowSupport.Model.ConnectModel.ProjectSessions.Remove(sessionDao);
                    return sessionEntity.Remove();
                }
                else
                {
                    return results;
                }
            }
            else
            {
                if (sessionEntity.ServerId.HasValue)
                {
                    sessionEntity.LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeDeleted;
                    sessionEntity.Name = "ToBeDeleted_" + Guid.NewGuid();
                    return sessionEntity.Update();
                }
                else
                {
                    return sessionEntity.Remove();
                }
            }
        }

        public DataAccess.Cloud.DataAccessResults Upload()
        {
            // Creates a new server session from this one without checking the connection flag or
            // an existing ServerId. On success the DAO is cached and the existing local row is
            // updated in place, not inserted again.
            var sessionEntity = DatabaseSupport.GetSessionEntity(this);

            var sessionDao = new DataAccess.Cloud.SessionDao();
            sessionDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection, MainWindowSupport.Model.ConnectModel.SelectedProject);
            sessionDao.Map(this);

            var results = sessionDao.Add();

            if (results.Success)
            {
                MainWindowSupport.Model.ConnectModel.ProjectSessions.Add(sessionDao);
                this.ServerId = sessionDao.ServerId;
                sessionEntity.SetCloudProperties(sessionDao);
                return sessionEntity.Update();
            }
            else
            {
                return results;
            }
        }

        /// <summary>
        /// The stored segments of this session that are not waiting to be deleted, or only those
        /// of the given capture.
        /// </summary>
        public IEnumerable<DataAccess.Local.CaptureLabelValueEntity> GetCaptureLabelValueEntities(Capture capture = null)
        {
            // Filters whatever DatabaseSupport returns for this session. A null capture keeps
            // every capture.
            return DatabaseSupport.GetCaptureLabelValueEntities(this)
                .Where(c => (capture == null || c.Capture == capture.LocalId) && c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted);
        }

        #endregion

        public void UpdateToolTip()
        {
            // Manual sessions return before the clear, so their previous entries stay in place.
            if (!IsAuto)
            {
                return;
            }
            InputContractObjects.Clear();
            // Contracts flagged NoDisplay are skipped. Non-stream values are shown as their
            // ToString. Stream values name preprocess steps and are resolved with GetInputColumns.
            foreach (var input in InputContracts)
            {
                if (!input.NoDisplay)
                {
                    var value = input.Value?.ToString();
                    if (input.Streams)
                    {
                        var type = ObjectHelper.GetInputContractType(input.Type);
                        if (type == Common.Utilities.Enumerations.InputContractType.List)
                        {
                            // A list-typed value that is not an enumerable of objects is treated
                            // as empty, which gives "". Each item is resolved on its own and the
                            // results are joined one per line.
                            var values = input.Value as IEnumerable<object> ?? new List<object>();
                            var list = new List<string>();
                            foreach (var item in values)
                            {
                                var cleanedName = GetInputColumns(item.ToString());
                                list.Add(cleanedName);
                            }
                            value = string.Join("\n", list) ?? "";
                        }
                        else
                        {
                            value = GetInputColumns(value);
                        }
                    }

                    var inputContractObject = new DataAccess.DataTransferObjects.ObjectHolderDto() { DisplayName = input.DisplayName, Value = value };
                    InputContractObjects.Add(inputContractObject);
                }
            }
        }

        public string GetInputColumns(string inputContractValue)
        {
            // Looks up the first preprocess step whose ActualName equals the value. For example,
            // with the value "s1" and a step with Params.Name "Filter" and InputColumns ["X","Y"],
            // the result is "Filter (X, Y)". If no step matches, or the step has no input columns,
            // the value is returned unchanged, including null.
            var theStep = PreprocessSteps.Values.FirstOrDefault(v => v.ActualName.Equals(inputContractValue));
            string contractName = "";

            var theStepName = theStep?.Params?.Name ?? inputContractValue;
            var inputs = theStep?.Params?.Inputs?.InputColumns;

            //use the pretty name and the input columns
            if (inputs != null)
            {
                contractName = theStepName + " (" + string.Join(", ", inputs) + ")";
            }
            else
            {
                contractName = inputContractValue;
            }

            return contractName;
        }

        /// <summary>
        /// Auto sessions only, and only while connected, because parameter editing needs the
        /// server's segmenter algorithms.
        /// </summary>
        public bool ShowSegmenterAlgorithmParameters => IsAuto && MainWindowSupport.Model.ConnectModel.Connected;
    }
}
