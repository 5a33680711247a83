/*
 * Backs a settings window by mirroring two stores as bindable properties: project-level values
 * from a SettingsDto and user-level values from a UserSettings object. LoadModel copies both
 * stores into the properties; callers edit them, and RunValidationRules normalizes and checks
 * them. SetProjectSettings and SetUserSettings then copy them back. Reset restores defaults only
 * for the tab held in SettingsWindowTab, by resetting the matching store and reloading from it.
 * LoadModel must run before Reset or either Set method, since those read the stores it assigns.
 */
namespace DataStudio.Models.Common
{
    #region Using Directives

    using System;

    using DataStudio.BusinessAccess;
    using DataStudio.Common.Utilities;
    using DataStudio.Common.Utilities.Enumerations;
    using DataStudio.DataAccess.DataTransferObjects.Project;
    using DataStudio.Models.Common.Settings;
    using DataStudio.Support;

    using SciChart.Data.Model;

    #endregion

    public class SettingsModel : ObservableContent
    {
        #region Fields

        /// <summary>
        /// Holds the tab as an enum, alongside its integer index. The two setters below keep them
        /// in step, so assign through the properties rather than these fields.
        /// </summary>
        private SettingsWindowTab tabSetting;

        private int tabIndex;

        private string pythonPath;

        private int segmentLabelTransparency;

        private int defaultSegmentLength;

        private int segmentMoveIncrement;

        private int stepForwardLengthAudio;

        private int stepForwardLengthVideo;

        private int stepForwardLengthTrim;

        private bool showPacketLoss;

        private int windowSize;

        private Range<double> yAxisRange;

        private int liveLabelTransparency;

        private bool isMaxRecordTimeEnabled;

        private int maxRecordTime;

        private bool isMaxLiveLabelLengthEnabled;

        private int maxLiveLabelLength;

        private bool isCountdownTimerEnabled;

        private int countdownTimerLength;

        private bool isSerialLoggingEnabled;

        private bool isSerialUtfEncodingEnabled;

        private bool isMqttSnSettingsEnabled;

        private bool isMqttSnDevicePluginImportEnabled;

        private bool logMqttSnBrokerDebugOutput;

        private bool importMqttSnSdFiles;

        private bool isPrintClassificationResultEnabled;

        private bool isPrintClassProbabilityEnabled;

        private bool isPrintFeatureVectorEnabled;

        private string serverAddress;

        private bool isProxyEnabled;

        private string httpProxy;

        private string httpsProxy;

        private bool proxyUsesCredentials;

        private string proxyUsername;

        #endregion

        #region Public Properties

        public SettingsWindowTab SettingsWindowTab
        {
            get { return tabSetting; }
            // Assigning the current tab does nothing. A new tab is routed through TabIndex, which
            // stores the index, casts it back into tabSetting and raises the TabIndex and ToolTip
            // notifications. No notification is raised under the SettingsWindowTab name itself.
            set
            {
                if (tabSetting == value)
                {
                    return;
                }

                tabSetting = value;
                TabIndex = (int)tabSetting;
            }
        }

        public int TabIndex
        {
            get => tabIndex;
            // There is no equality check, so every assignment raises both notifications. The cast
            // accepts any integer: an index matching no named tab is stored as an unnamed enum
            // value, for which Reset changes nothing and ToolTip shows the general text.
            set
            {
                tabIndex = value;
                tabSetting = (SettingsWindowTab)tabIndex;
                OnPropertyChanged("TabIndex");
                // ToolTip reads the tab, and this is the only place its change is announced.
                OnPropertyChanged("ToolTip");
            }
        }

        public string PythonPath
        {
            get => pythonPath;
            // Like every settings property below, this setter raises PropertyChanged on each
            // assignment, whether or not the value changed, so the Load methods refresh every
            // bound control.
            set
            {
                pythonPath = value;
                OnPropertyChanged("PythonPath");
            }
        }

        public int SegmentLabelTransparency
        {
            get => segmentLabelTransparency;
            set
            {
                segmentLabelTransparency = value;
                OnPropertyChanged("SegmentLabelTransparency");
            }
        }

        public int DefaultSegmentLength
        {
            get => defaultSegmentLength;
            set
            {
                defaultSegmentLength = value;
                OnPropertyChanged("DefaultSegmentLength");
            }
        }

        public int SegmentMoveIncrement
        {
            get => segmentMoveIncrement;
            set
            {
                segmentMoveIncrement = value;
                OnPropertyChanged("SegmentMoveIncrement");
            }
        }

        public int StepForwardLengthAudio
        {
            get => stepForwardLengthAudio;
            set
            {
                stepForwardLengthAudio = value;
                OnPropertyChanged("StepForwardLengthAudio");
            }
        }

        public int StepForwardLengthVideo
        {
            get => stepForwardLengthVideo;
            set
            {
                stepForwardLengthVideo = value;
                OnPropertyChanged("StepForwardLengthVideo");
            }
        }

        public int StepForwardLengthTrim
        {
            get => stepForwardLengthTrim;
            set
            {
                stepForwardLengthTrim = value;
                OnPropertyChanged("StepForwardLengthTrim");
            }
        }

        public bool ShowPacketLoss
        {
            get => showPacketLoss;
            set
            {
                showPacketLoss = value;
                OnPropertyChanged("ShowPacketLoss");
            }
        }

        public int WindowSize
        {
            get => windowSize;
            set
            {
                windowSize = value;
                OnPropertyChanged("WindowSize");
            }
        }

        public Range<double> YAxisRange
        {
            get => yAxisRange;
            set
            {
                yAxisRange = value;
                OnPropertyChanged("YAxisRange");
            }
        }

        public int LiveLabelTransparency
        {
            get => liveLabelTransparency;
            set
            {
                liveLabelTransparency = value;
                OnPropertyChanged("LiveLabelTransparency");
            }
        }

        public bool IsMaxRecordTimeEnabled
        {
            get => isMaxRecordTimeEnabled;
            set
            {
                isMaxRecordTimeEnabled = value;
                OnPropertyChanged("IsMaxRecordTimeEnabled");
            }
        }

        public int MaxRecordTime
        {
            get => maxRecordTime;
            set
            {
                maxRecordTime = value;
                OnPropertyChanged("MaxRecordTime");
            }
        }

        public bool IsMaxLiveLabelLengthEnabled
        {
            get => isMaxLiveLabelLengthEnabled;
            set
            {
                isMaxLiveLabelLengthEnabled = value;
                OnPropertyChanged("IsMaxLiveLabelLengthEnabled");
            }
        }

        public int MaxLiveLabelLength
        {
            get => maxLiveLabelLength;
            set
            {
                maxLiveLabelLength = value;
                OnPropertyChanged("MaxLiveLabelLength");
            }
        }

        public bool IsCountdownTimerEnabled
        {
            get => isCountdownTimerEnabled;
            set
            {
                isCountdownTimerEnabled = value;
                OnPropertyChanged("IsCountdownTimerEnabled");
            }
        }

        public int CountdownTimerLength
        {
            get => countdownTimerLength;
            set
            {
                countdownTimerLength = value;
                OnPropertyChanged("CountdownTimerLength");
            }
        }

        public bool IsSerialLoggingEnabled
        {
            get => isSerialLoggingEnabled;
            set
            {
                isSerialLoggingEnabled = value;
                OnPropertyChanged("IsSerialLoggingEnabled");
            }
        }

        public bool IsSerialUtfEncodingEnabled
        {
            get => isSerialUtfEncodingEnabled;
            set
            {
                isSerialUtfEncodingEnabled = value;
                OnPropertyChanged("IsSerialUtfEncodingEnabled");
            }
        }

        public bool IsMqttSnSettingsEnabled
        {
            get => isMqttSnSettingsEnabled;
            set
            {
                isMqttSnSettingsEnabled = value;
                OnPropertyChanged("IsMqttSnSettingsEnabled");
            }
        }

        public bool IsMqttSnDevicePluginImportEnabled
        {
            get => isMqttSnDevicePluginImportEnabled;
            set
            {
                isMqttSnDevicePluginImportEnabled = value;
                OnPropertyChanged("IsMqttSnDevicePluginImportEnabled");
            }
        }

        public bool LogMqttSnBrokerDebugOutput
        {
            get => logMqttSnBrokerDebugOutput;
            set
            {
                logMqttSnBrokerDebugOutput = value;
                OnPropertyChanged("LogMqttSnBrokerDebugOutput");
            }
        }

        public bool ImportMqttSnSdFiles
        {
            get => importMqttSnSdFiles;
            set
            {
                importMqttSnSdFiles = value;
                OnPropertyChanged("ImportMqttSnSdFiles");
            }
        }

        public bool IsPrintClassificationResultEnabled
        {
            get => isPrintClassificationResultEnabled;
            set
            {
                isPrintClassificationResultEnabled = value;
                OnPropertyChanged("IsPrintClassificationResultEnabled");
            }
        }

        public bool IsPrintClassProbabilityEnabled
        {
            get => isPrintClassProbabilityEnabled;
            set
            {
                isPrintClassProbabilityEnabled = value;
                OnPropertyChanged("IsPrintClassProbabilityEnabled");
            }
        }

        public bool IsPrintFeatureVectorEnabled
        {
            get => isPrintFeatureVectorEnabled;
            set
            {
                isPrintFeatureVectorEnabled = value;
                OnPropertyChanged("IsPrintFeatureVectorEnabled");
            }
        }

        public string ServerAddress
        {
            get => serverAddress;
            set
            {
                serverAddress = value;
                OnPropertyChanged("ServerAddress");
            }
        }

        public bool IsProxyEnabled
        {
            get => isProxyEnabled;
            set
            {
                isProxyEnabled = value;
                OnPropertyChanged("IsProxyEnabled");
            }
        }

        public string HttpProxy
        {
            get => httpProxy;
            set
            {
                httpProxy = value;
                OnPropertyChanged("HttpProxy");
            }
        }

        public string HttpsProxy
        {
            get => httpsProxy;
            set
            {
                httpsProxy = value;
                OnPropertyChanged("HttpsProxy");
            }
        }

        public bool ProxyUsesCredentials
        {
            get => proxyUsesCredentials;
            set
            {
                proxyUsesCredentials = value;
                OnPropertyChanged("ProxyUsesCredentials");
            }
        }

        public string ProxyUsername
        {
            get => proxyUsername;
            set
            {
                proxyUsername = value;
                OnPropertyChanged("ProxyUsername");
            }
        }

        // Dynamic
        public bool IsProjectLoaded => Project != null;

        /// <summary>
        /// With no project, the text depends on the tab: Label Explorer and Capture get their own
        /// wording, and every other tab gets the general one. IsProjectLoaded has no notification
        /// of its own, so this text is re-read only when ToolTip itself is announced.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (!IsProjectLoaded)
                {
                    switch (SettingsWindowTab)
                    {
                        case SettingsWindowTab.LabelExplorer:
                            return "Open a project to edit Label Explorer settings";
                        case SettingsWindowTab.Capture:
                            return "Open a project to edit Capture settings";
                        default:
                            return "Open a project to edit settings";
                    }
                }

                // "Tooltip" off if project is open
                return null;
            }
        }

        /// <summary>
        /// Project, UserSettings and SettingsDto are assigned only by LoadModel.
        /// SetProjectSettings, SetUserSettings and Reset dereference them without null checks.
        /// </summary>
        private Project Project { get; set; }

        private UserSettings UserSettings { get; set; }

        private SettingsDto SettingsDto { get; set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Fills the label, capture and model groups from the project store. LoadUserSettings fills
        /// the general, capture and network groups, and the two sets of properties do not overlap,
        /// so their order affects only the order of notifications.
        /// </summary>
        private void LoadProjectSettings(SettingsDto settingsDto)
        {
            LoadLabelSettings(settingsDto);
            LoadCaptureSettings(settingsDto);
            LoadModelSettings(settingsDto);
        }

        private void LoadUserSettings(UserSettings userSettings)
        {
            LoadGeneralSettings(userSettings);
            LoadCaptureSettings(userSettings);
            LoadNetworkSettings(userSettings);
        }

        private void LoadGeneralSettings(UserSettings userSettings)
        {
            PythonPath = userSettings.PythonPath;
        }

        private void LoadLabelSettings(SettingsDto settingsDto)
        {
            SegmentLabelTransparency = settingsDto.SegmentLabelTransparency;
            DefaultSegmentLength = settingsDto.DefaultSegmentLength;
            SegmentMoveIncrement = settingsDto.SegmentMoveIncrement;
            ShowPacketLoss = settingsDto.ShowPacketLoss;
            StepForwardLengthAudio = settingsDto.StepForwardLengthAudio;
            StepForwardLengthVideo = settingsDto.StepForwardLengthVideo;
            StepForwardLengthTrim = settingsDto.StepForwardLengthTrim;
        }

        /// <summary>
        /// The Capture tab spans both stores. This overload fills the project-owned capture fields,
        /// and the UserSettings overload below fills only the device plugin import flag.
        /// </summary>
        private void LoadCaptureSettings(SettingsDto settingsDto)
        {
            WindowSize = settingsDto.WindowSize;
            YAxisRange = settingsDto.YAxisRange;
            LiveLabelTransparency = settingsDto.LiveLabelTransparency;
            IsMaxRecordTimeEnabled = settingsDto.IsMaxRecordTimeEnabled;
            MaxRecordTime = settingsDto.MaxRecordTime;
            IsMaxLiveLabelLengthEnabled = settingsDto.IsMaxLiveLabelLengthEnabled;
            MaxLiveLabelLength = settingsDto.MaxLiveLabelLength;
            IsCountdownTimerEnabled = settingsDto.IsCountdownTimerEnabled;
            CountdownTimerLength = settingsDto.CountdownTimerLength;
            IsSerialLoggingEnabled = settingsDto.IsSerialLoggingEnabled;
            IsSerialUtfEncodingEnabled = settingsDto.IsSerialUtfEncodingEnabled;
            IsMqttSnSettingsEnabled = settingsDto.IsMqttSnSettingsEnabled;
            LogMqttSnBrokerDebugOutput = settingsDto.LogMqttSnBrokerDebugOutput;
            ImportMqttSnSdFiles = settingsDto.ImportMqttSnSdFiles;
        }

        /// <summary>
        /// This is the one capture setting held per user, stored as EnableMqttSnImport.
        /// </summary>
        private void LoadCaptureSettings(UserSettings userSettings)
        {
            IsMqttSnDevicePluginImportEnabled = userSettings.EnableMqttSnImport;
        }

        private void LoadModelSettings(SettingsDto settingsDto)
        {
            IsPrintClassificationResultEnabled = settingsDto.IsPrintClassificationResultEnabled;
            IsPrintClassProbabilityEnabled = settingsDto.IsPrintClassProbabilityEnabled;
            IsPrintFeatureVectorEnabled = settingsDto.IsPrintFeatureVectorEnabled;
        }

        /// <summary>
        /// Network settings live only in UserSettings, so they stay the same whichever project is
        /// loaded.
        /// </summary>
        private void LoadNetworkSettings(UserSettings userSettings)
        {
            ServerAddress = userSettings.ServerAddress;
            IsProxyEnabled = userSettings.IsProxyEnabled;
            HttpProxy = userSettings.HttpProxy;
            HttpsProxy = userSettings.HttpsProxy;
            ProxyUsesCredentials = userSettings.ProxyUsesCredentials;
            ProxyUsername = userSettings.ProxyUsername;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The tab is set first, then the stores, then both loads. With a null project, Project is
        /// cleared and a new SettingsDto supplies the project fields, so they show its defaults.
        /// Otherwise the fields come from project.Settings.
        /// </summary>
        public void LoadModel(Project project, UserSettings userSettings, SettingsWindowTab settingsTabIndex)
        {
            UserSettings = userSettings;
            SettingsWindowTab = settingsTabIndex;

            if (project == null)
            {
                Project = null;
                SettingsDto = new SettingsDto();
            }
            else
            {
                Project = project;
                SettingsDto = project.Settings;
            }

            LoadProjectSettings(SettingsDto);
            LoadUserSettings(UserSettings);
        }

        /// <summary>
        /// Copies every project-owned property into SettingsDto and then assigns it to
        /// Project.Settings. It needs a project from LoadModel: with Project null, the final
        /// assignment throws a NullReferenceException after the copy. Validation is separate, in
        /// RunValidationRules.
        /// </summary>
        public void SetProjectSettings()
        {

            SettingsDto.SegmentLabelTransparency = SegmentLabelTransparency;
            SettingsDto.DefaultSegmentLength = DefaultSegmentLength;
            SettingsDto.SegmentMoveIncrement = SegmentMoveIncrement;
            SettingsDto.ShowPacketLoss = ShowPacketLoss;
            SettingsDto.StepForwardLengthAudio = StepForwardLengthAudio;
            SettingsDto.StepForwardLengthVideo = StepForwardLengthVideo;
            SettingsDto.StepForwardLengthTrim = StepForwardLengthTrim;
            SettingsDto.WindowSize = WindowSize;
            SettingsDto.YAxisRange = YAxisRange;
            SettingsDto.LiveLabelTransparency = LiveLabelTransparency;
            SettingsDto.IsMaxRecordTimeEnabled = IsMaxRecordTimeEnabled;
            SettingsDto.MaxRecordTime = MaxRecordTime;
            SettingsDto.IsMaxLiveLabelLengthEnabled = IsMaxLiveLabelLengthEnabled;
            SettingsDto.MaxLiveLabelLength = MaxLiveLabelLength;
            SettingsDto.IsCountdownTimerEnabled = IsCountdownTimerEnabled;
            SettingsDto.CountdownTimerLength = CountdownTimerLength;
            SettingsDto.IsSerialLoggingEnabled = IsSerialLoggingEnabled;
            SettingsDto.IsSerialUtfEncodingEnabled = IsSerialUtfEncodingEnabled;
            SettingsDto.IsMqttSnSettingsEnabled = IsMqttSnSettingsEnabled;
            SettingsDto.LogMqttSnBrokerDebugOutput = LogMqttSnBrokerDebugOutput;
            SettingsDto.ImportMqttSnSdFiles = ImportMqttSnSdFiles;
            SettingsDto.IsPrintClassificationResultEnabled = IsPrintClassificationResultEnabled;
            SettingsDto.IsPrintClassProbabilityEnabled = IsPrintClassProbabilityEnabled;
            SettingsDto.IsPrintFeatureVectorEnabled = IsPrintFeatureVectorEnabled;

            Project.Settings = SettingsDto;
        }

        /// <summary>
        /// Copies the eight user-owned properties into UserSettings and hands that object to
        /// Properties.Settings.Default.UserSettings. Settings.Default.Save is not called here.
        /// </summary>
        public void SetUserSettings()
        {
            UserSettings.PythonPath = PythonPath;
            UserSettings.EnableMqttSnImport = IsMqttSnDevicePluginImportEnabled;
            UserSettings.ServerAddress = ServerAddress;
            UserSettings.IsProxyEnabled = IsProxyEnabled;
            UserSettings.HttpProxy = HttpProxy;
            UserSettings.HttpsProxy = HttpsProxy;
            UserSettings.ProxyUsesCredentials = ProxyUsesCredentials;
            UserSettings.ProxyUsername = ProxyUsername;
            
            // This is the same object LoadModel received, so the caller's reference sees the new
            // values too.
            Properties.Settings.Default.UserSettings = UserSettings;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Restores defaults for the current tab only. It resets the backing store itself and then
        /// reloads the properties from it, so the defaults reach the store even before any Set
        /// call.
        /// </summary>
        public void Reset()
        {
            switch (SettingsWindowTab)
            {
                // Although listed first, this is reached only when no case below matches; such a
                // tab returns with nothing changed.
                default:
                    return;
                // The General tab resets only the Python path.
                case SettingsWindowTab.General:
                    UserSettings.ResetGeneralSettings();
                    LoadGeneralSettings(UserSettings);
                    return;
                case SettingsWindowTab.LabelExplorer:
                    SettingsDto.ResetLabelSettings();
                    LoadLabelSettings(SettingsDto);
                    return;
                // Capture defaults live in both stores, so both are reset and both capture
                // overloads reload.
                case SettingsWindowTab.Capture:
                    SettingsDto.ResetCaptureSettings();
                    LoadCaptureSettings(SettingsDto);
                    UserSettings.ResetCaptureSettings();
                    LoadCaptureSettings(UserSettings);
                    return;
                case SettingsWindowTab.Model:
                    SettingsDto.ResetModelSettings();
                    LoadModelSettings(SettingsDto);
                    return;
                case SettingsWindowTab.Network:
                    UserSettings.ResetNetworkSettings();
                    LoadNetworkSettings(UserSettings);
                    return;
            }
        }

        /// <summary>
        /// Accepts transparency from 0 to 100 inclusive, a default segment length of at least 2 and
        /// a move increment of at least 1. It also needs an audio step of at least 100 and video
        /// and trim steps of at least 1. The first failing rule shows a toast and returns false, so
        /// later rules are not checked.
        /// </summary>
        public bool RunLabelValidationRules()
        {
            if (SegmentLabelTransparency < 0)
            {
                LogManager.ErrorToast("Label Transparency must be greater than 0");
                return false;
            }

            if (SegmentLabelTransparency > 100)
            {
                LogManager.ErrorToast("Label Transparency must be less than 100");
                return false;
            }

            // Example: a length of 1 fails and 2 passes.
            if (DefaultSegmentLength <= 1)
            {
                LogManager.ErrorToast("Default Segment Length must be greater than 1");
                return false;
            }

            if (SegmentMoveIncrement <= 0)
            {
                LogManager.ErrorToast("Segment Move Increment must be greater than 0");
                return false;
            }

            // Exactly 100 passes; 99 fails.
            if (StepForwardLengthAudio < 100)
            {
                LogManager.ErrorToast("Step Forward Length (Audio) must be greater than 100 milliseconds");
                return false;
            }

            if (StepForwardLengthVideo < 1)
            {
                LogManager.ErrorToast("Step Forward Length (Video) must be greater than 0");
                return false;
            }

            if (StepForwardLengthTrim < 1)
            {
                LogManager.ErrorToast("Step Forward Length (Trim) must be greater than 0");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts a window of at least 5, a Y range whose Min is not above its Max, and
        /// transparency from 0 to 100. The three optional limits are checked only when enabled.
        /// Stops at the first failure with a toast.
        /// </summary>
        public bool RunCaptureValidationRules()
        {
            if (WindowSize < 5)
            {
                LogManager.ErrorToast("Window Size must be greater than 5 seconds");
                return false;
            }

            // Equal bounds pass, e.g. Min 2 and Max 2.
            if (YAxisRange.Min > YAxisRange.Max)
            {
                LogManager.ErrorToast("Y-Axis Range minimum bound is greater than maximum bound");
                return false;
            }

            if (LiveLabelTransparency < 0)
            {
                LogManager.ErrorToast("Label Transparency must be greater than 0");
                return false;
            }

            if (LiveLabelTransparency > 100)
            {
                LogManager.ErrorToast("Label Transparency must be less than 100");
                return false;
            }

            // A disabled limit is never checked. MaxRecordTime 0 passes while
            // IsMaxRecordTimeEnabled is false, but 4 fails once it is true.
            if (IsMaxRecordTimeEnabled && MaxRecordTime < 5)
            {
                LogManager.ErrorToast("Max Record Time must be greater than 5 seconds");
                return false;
            }

            if (IsMaxLiveLabelLengthEnabled && MaxLiveLabelLength < 2)
            {
                LogManager.ErrorToast("Default Live Label Length must be greater than 2 samples");
                return false;
            }

            // Zero passes here; only a negative length fails.
            if (IsCountdownTimerEnabled && CountdownTimerLength < 0)
            {
                LogManager.ErrorToast("Countdown Timer must be greater than 0");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a non-empty absolute server URI. With a proxy enabled, only the proxy matching
        /// the server's scheme must be valid; the other proxy field is ignored.
        /// </summary>
        public bool RunNetworkValidationRules()
        {
            // Whitespace-only text passes this check and then fails TryCreate below.
            if (string.IsNullOrEmpty(ServerAddress))
            {
                LogManager.ErrorToast("Server Address is empty");
                return false;
            }

            // Relative text such as api/v1 fails, because an absolute URI is required.
            var isValid = Uri.TryCreate($"{ServerAddress}", UriKind.Absolute, out _);
            if (!isValid)
            {
                LogManager.ErrorToast("Server Address is invalid");
                return false;
            }

            if (IsProxyEnabled)
            {
                if (ServerAddress.StartsWith("https"))
                {
                    // Interpolating a null proxy yields an empty string, which makes TryCreate
                    // fail instead of throwing.
                    var isHttpsProxyValid = Uri.TryCreate($"{HttpsProxy}", UriKind.Absolute, out _);
                    if (!isHttpsProxyValid)
                    {
                        LogManager.ErrorToast("HTTPS Proxy is invalid");
                        return false;
                    }
                }
                else
                {
                    var isHttpProxyValid = Uri.TryCreate($"{HttpProxy}", UriKind.Absolute, out _);
                    if (!isHttpProxyValid)
                    {
                        LogManager.ErrorToast("HTTP Proxy is invalid");
                        return false;
                    }
                }
            }

            return true;
        }

        // Perform validation checks on user input.
        public bool RunGeneralValidationRules()
        {
            // The trim goes through the property, so the window and a later SetUserSettings see
            // the trimmed path; null stays null.
            PythonPath = PythonPath?.Trim();

            // An empty or null path skips every check and passes, so leaving Python unset is
            // accepted.
            if (!string.IsNullOrEmpty(PythonPath))
            {
                try
                {
                    // A file that exists but is not a Python DLL passes this check and fails later
                    // at Initialize, landing in the catch below.
                    if (!System.IO.File.Exists(PythonPath))
                    {
                        LogManager.ErrorToast("Python file could not be found");
                        return false;
                    }

                    // pythonnet reads PYTHONNET_PYDLL when the engine initializes, so the variable
                    // must be set before Initialize. It is process-wide, and it is set even when
                    // an engine is already running.
                    Environment.SetEnvironmentVariable("PYTHONNET_PYDLL", PythonPath);
                    // An engine started here lets go of the GIL as FileOperations.InitializePythonInstance
                    // does, since transforms and models take it on other threads; a running engine
                    // is left as it is.
                    if (!Python.Runtime.PythonEngine.IsInitialized)
                    {
                        Python.Runtime.PythonEngine.Initialize();
                        Python.Runtime.PythonEngine.BeginAllowThreads();
                    }
                }
                catch (Exception ex)
                {
                    // Failures from setting the variable or starting the engine land here and show
                    // the exception message. The variable keeps the new path even then.
                    LogManager.ErrorToast("Error loading Python DLL. The file may not be a valid Python DLL file." +
                                          $"\n\nError Log: {ex.Message}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs CleanUp first so the network rules see the normalized address, then checks capture,
        /// label, network and general in that order. At the first failing group it switches
        /// SettingsWindowTab to that group's tab and returns false, leaving later groups unchecked.
        /// </summary>
        public bool RunValidationRules()
        {
            CleanUp();

            var isCaptureValid = RunCaptureValidationRules();
            if (!isCaptureValid)
            {
                // The tab change runs through TabIndex, so the view is notified to show the tab
                // with the failing value.
                SettingsWindowTab = SettingsWindowTab.Capture;
                return false;
            }

            var isLabelValid = RunLabelValidationRules();
            if (!isLabelValid)
            {
                SettingsWindowTab = SettingsWindowTab.LabelExplorer;
                return false;
            }

            var isNetworkValid = RunNetworkValidationRules();
            if (!isNetworkValid)
            {
                SettingsWindowTab = SettingsWindowTab.Network;
                return false;
            }

            // General runs last, so the Python engine is started only after every other group has
            // passed.
            var isGeneralValid = RunGeneralValidationRules();
            if (!isGeneralValid)
            {
                SettingsWindowTab = SettingsWindowTab.General;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalizes input through the bindable properties, so the user sees the changed values.
        /// </summary>
        private void CleanUp()
        {
            ServerAddress = ConnectionSupport.BuildBaseServerUrl(ServerAddress);

            if (!ServerAddress.StartsWith("http"))
            {
                ServerAddress = $"https://{ServerAddress}";
            }

            // The null-conditional trims keep a null proxy null.
            HttpsProxy = HttpsProxy?.Trim();
            HttpProxy = HttpProxy?.Trim();
        }

        #endregion
    }
}
