/*
 * Holds the state of the session editing screens: the project's sessions, the session being
 * edited, the chosen segmenter algorithm, the stream and parameter models built for it, and an
 * IsChanges flag. The column, stream and parameter models set that flag when the user edits
 * something. It also validates new session names and reads segment files. Changes to
 * ProjectSessions are forwarded to the label explorer model so that its custom session list is
 * rebuilt.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Segments;
using DataStudio.Models.LabelExplorer.Segments;
using DataStudio.Properties;
using DataStudio.Support;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DataStudio.Models.Session
{
    public class SessionModel : ObservableContent
    {
        public CancellationTokenSource CancellationTokenLoadingSessionDetails { get; set; }
        public Task TaskLoadingSessionDetails { get; set; }
        public bool IsLoadingSessionDetails
        {
            get
            {
                // A missing task counts as completed, so loading is reported only while a task
                // exists and has not finished.
                bool result = TaskLoadingSessionDetails?.IsCompleted ?? true;
                return !result;
            }
        }

        public ObservableCollection<DataStudio.BusinessAccess.Session> ProjectSessions { get; } = new ObservableCollection<DataStudio.BusinessAccess.Session>();

        public SessionModel()
        {
            // Any add, remove or reset on ProjectSessions triggers a rebuild of the label
            // explorer's custom session objects.
            ProjectSessions.CollectionChanged += (sender, e) => LabelExplorerSupport.Model.RefreshCustomSessionObjects();
        }

        private bool isSessionSegmentsEmpty = false;
        public bool IsSessionSegmentsEmpty
        {
            get { return isSessionSegmentsEmpty; }
            set
            {
                isSessionSegmentsEmpty = value;
                OnPropertyChanged("IsSessionSegmentsEmpty");
                OnPropertyChanged("IsSessionSegmentsCreated");
            }
        }
        /// <summary>
        /// Reads SelectedEditSession directly, so a session must be selected whenever this is
        /// evaluated.
        /// </summary>
        public bool IsSessionSegmentsCreated => SelectedEditSession.IsLocked && !IsSessionSegmentsEmpty;
        public bool IsCloudConnected => MainWindowSupport.Model.ConnectModel.Connected;

        private string newSessionName;
        public string NewSessionName
        {
            get { return newSessionName; }
            set
            {
                newSessionName = value;
                // Only the Next flag is notified; evaluating that flag recomputes the watermark
                // from the new name.
                OnPropertyChanged("NewSessionNameNextEnabled");
            }
        }

        private string newSessionNameWatermark;
        public string NewSessionNameWatermark
        {
            get => newSessionNameWatermark;
            set
            {
                newSessionNameWatermark = value;
                OnPropertyChanged("NewSessionNameWatermark");
            }
        }
        public bool NewSessionNameNextEnabled
        {
            get
            {
                // The getter has a side effect: it stores the validation message, or null for a
                // valid name, in NewSessionNameWatermark, which raises its own notification.
                // Example: a name that matches an existing session ignoring case yields "Walk
                // already exists" and disables Next.
                NewSessionNameWatermark = CheckSessionName(NewSessionName);
                if (!string.IsNullOrEmpty(NewSessionNameWatermark)) { return false; }
                if (ShowError) { return false; }
                return true;
            }
        }

        private string sessionDescriptor;
        public string SessionDescriptor
        {
            get { return sessionDescriptor; }
            set
            {
                sessionDescriptor = value;
                OnPropertyChanged("SessionDescriptor");
            }
        }

        private string addSessionError;
        public string AddSessionError
        {
            get { return addSessionError; }
            set
            {
                addSessionError = value;
                OnPropertyChanged("AddSessionError");
                OnPropertyChanged("ShowError");
                // NewSessionNameNextEnabled depends on ShowError, so it is notified again here.
                OnPropertyChanged("NewSessionNameNextEnabled");
            }
        }
        public bool ShowError => !string.IsNullOrEmpty(AddSessionError);

        /// <summary>
        /// The optional session is the one being renamed; it is left out of the duplicate check so
        /// that it can keep its own name.
        /// </summary>
        public string CheckSessionName(string newValue, DataStudio.BusinessAccess.Session session = null)
        {
            // Trimming comes first, so " Walk " is checked as "Walk" and a name of only spaces
            // counts as empty.
            newValue = newValue?.Trim();

            var error = SessionNameValidation(newValue);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            // check for duplicate session name
            var duplicatedSessionName = ProjectSessions.Where(s => s.LocalId != session?.LocalId).
                                                        Any(s => s.Name.Equals(newValue, System.StringComparison.OrdinalIgnoreCase));
            if (duplicatedSessionName)
            {
                return $"{newValue} already exists";
            }

            return null;
        }

        /// <summary>
        /// Returns the message of the first failing rule, or null when all pass: empty name, then
        /// characters matched by InvalidSessionRegex, then the reserved all-sessions label compared
        /// ignoring case.
        /// </summary>
        public string SessionNameValidation(string sessionName)
        {
            if (string.IsNullOrEmpty(sessionName))
            {
                return "Session name cannot be empty";
            }
            if (ProjectExplorerSupport.InvalidSessionRegex.IsMatch(sessionName))
            {
                return $"{sessionName} contains invalid characters";
            }
            if (sessionName.Equals(DataStudio.Properties.Resources.TextAllSessions, System.StringComparison.OrdinalIgnoreCase))
            {
                return $"{DataStudio.Properties.Resources.TextAllSessions} is a reserved session name";
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when the file is missing, deserializes to null or has no
        /// DetectedSegments. Read and JSON errors are not caught here.
        /// </summary>
        public List<DetectedSegment> LoadSegmentsByFile(string segmentFilePath)
        {
            var detectedSegments = new List<DetectedSegment>();
            if (File.Exists(segmentFilePath))
            {
                var json = File.ReadAllText(segmentFilePath);
                var localSegmentInfo = JsonConvert.DeserializeObject<LocalSegmentInfo>(json);

                if (localSegmentInfo != null && localSegmentInfo.DetectedSegments != null)
                {
                    detectedSegments = localSegmentInfo.DetectedSegments;
                }
            }

            return detectedSegments;
        }

        private DataStudio.BusinessAccess.Session selectedEditSession = null;
        public DataStudio.BusinessAccess.Session SelectedEditSession
        {
            get => selectedEditSession;
            set
            {
                selectedEditSession = value;
                OnPropertyChanged("SelectedEditSession");
            }
        }

        private SegmenterAlgorithmDao selectedSegmenterAlgorithm;
        public SegmenterAlgorithmDao SelectedSegmenterAlgorithm
        {
            get => selectedSegmenterAlgorithm;
            set
            {
                selectedSegmenterAlgorithm = value;
                OnPropertyChanged("SelectedSegmenterAlgorithm");

                // A non-null algorithm clears the edited session's input contract values for that
                // algorithm; assigning null only notifies.
                if (selectedSegmenterAlgorithm != null)
                {
                    SessionSupport.ClearInputContractValues(SelectedEditSession, selectedSegmenterAlgorithm);
                }
            }
        }

        public void LoadSegmenterAlgorithm(DataStudio.BusinessAccess.Session session)
        {
            // Writes the field directly, so loading a session's saved algorithm neither notifies
            // nor clears its input contract values.
            selectedSegmenterAlgorithm = session?.SegmenterAlgorithmDao;
        }

        /// <summary>
        /// Has no change notification. Reset and checked by other code; set by the column, stream
        /// and parameter models on each user edit.
        /// </summary>
        public bool IsChanges { get; set; } = false;

        public int GetTotalProjectSegments()
        {
            // Counts CaptureLabelValues over all sessions; gives 0 when the project has no
            // sessions.
            return ProjectSessions.Sum(so => so.CaptureLabelValues.Count);
        }
        public ObservableCollection<SegmenterAlgorithmDao> SegmenterAlgorithmsOnServer { get; } = new ObservableCollection<SegmenterAlgorithmDao>();
        /// <summary>
        /// StreamModel copies this list when constructed, so later changes here do not reach stream
        /// models that already exist.
        /// </summary>
        public List<ColumnOfInterest> AvailableColumnsOfInterest { get; set; } = new List<ColumnOfInterest>();
        public ObservableCollection<StreamModel> StreamModels { get; set; } = new ObservableCollection<StreamModel>();
        public ObservableCollection<InputContractParameterModel> ParameterModels { get; set; } = new ObservableCollection<InputContractParameterModel>();
        public List<TransformInfo> TransformInfoList { get; set; } = new List<TransformInfo>();
    }
}
