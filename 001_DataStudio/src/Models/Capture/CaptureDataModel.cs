/*
 * Holds the bindable state of the capture screen: device plugin and connection, recording,
 * scanning, file naming, live labels and knowledge pack status. Many setters cascade into one
 * another. Setting CurrentCaptureConfiguration calls LoadDevicePlugin, which sets
 * CurrentSensorConfiguration and then SelectedPluginHelper; that fills CollectionMethods and
 * ConnectionMethods, whose setters pick a default, and picking a connection method clears the
 * found devices. Setters raise change notifications for the computed colour and text properties
 * that read them, and several methods act on the instance held in CaptureDataSupport.Model rather
 * than on this one. Async Wait methods poll the loading flags every 500 ms, so connect and
 * disconnect calls run only after any status change already under way has finished.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using DataStudio.Views;
using DataStudio.Views.Capture;
using DataStudio.Views.CaptureConfiguration;
using MahApps.Metro.SimpleChildWindow;
using MahApps.Metro.SimpleChildWindow.Utils;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DataStudio.Models.Capture
{
    /// <summary>
    /// Derives from ObservableContent and raises OnPropertyChanged by name. A computed property
    /// refreshes only when some setter it reads from names it, so a new computed property needs its
    /// name added to each of those setters.
    /// </summary>
    public class CaptureDataModel : ObservableContent
    {
        // Live capture mode graph properties.
        public ObservableCollection<CaptureGraphModel> CaptureGraphModels { get; } = new ObservableCollection<CaptureGraphModel>();
        /// <summary>
        /// Created when recording starts while LiveStreamIsSaved is true. It is stopped and set
        /// back to null when recording stops under the same condition.
        /// </summary>
        public DispatcherTimer AutoSave { get; set; }
        /// <summary>
        /// Set when recording starts, from whether the capture source is named "Audio". While it is
        /// true, AutoSaveTimerEvent writes no CSV.
        /// </summary>
        public bool StreamingAudioData { get; set; }

        private bool showLiveGraphs = true;
        public bool ShowLiveGraphs
        {
            get
            {
                return showLiveGraphs;
            }
            set
            {
                showLiveGraphs = value;
                OnPropertyChanged(nameof(ShowLiveGraphs));
            }
        }
        // Device properties
        private bool deviceFlashDataOnly;
        /// <summary>
        /// The setter hides live graphs whenever flash-only data is set. It also notifies
        /// LiveStreamIsSaved, because that computed flag reads this value.
        /// </summary>
        public bool DeviceFlashDataOnly
        {
            get
            {
                return deviceFlashDataOnly;
            }
            set
            {
                deviceFlashDataOnly = value;
                ShowLiveGraphs = !value;
                OnPropertyChanged(nameof(DeviceFlashDataOnly));
                OnPropertyChanged(nameof(LiveStreamIsSaved));
            }
        }

        private bool deviceHasDownSampledData;
        /// <summary>
        /// Like DeviceFlashDataOnly, this also notifies LiveStreamIsSaved, which reads it.
        /// </summary>
        public bool DeviceHasDownSampledData
        {
            get
            {
                return deviceHasDownSampledData;
            }
            set
            {
                deviceHasDownSampledData = value;
                OnPropertyChanged(nameof(DeviceHasDownSampledData));
                OnPropertyChanged(nameof(LiveStreamIsSaved));
            }
        }

        private bool deviceSavingToFlash;
        /// <summary>
        /// A true value makes LiveStreamIsSaved false, so starting a recording then skips the
        /// autosave timer and the start timestamp.
        /// </summary>
        public bool DeviceSavingToFlash
        {
            get
            {
                return deviceSavingToFlash;
            }
            set
            {
                deviceSavingToFlash = value;
                OnPropertyChanged(nameof(DeviceSavingToFlash));
                OnPropertyChanged(nameof(LiveStreamIsSaved));
            }
        }

        private string deviceFlashText = string.Empty;
        public string DeviceFlashText
        {
            get
            {
                return deviceFlashText;
            }
            set
            {
                deviceFlashText = value;
                OnPropertyChanged(nameof(DeviceFlashText));
            }
        }

        /// <summary>
        /// Each flag depends on which configuration the selected connection method carries. Both
        /// are false when no method is selected.
        /// </summary>
        public bool IsWiFiConnection => SelectedConnectionMethod?.PluginWiFiConfiguration != null;
        public bool IsSerialConnection => SelectedConnectionMethod?.PluginSerialConfiguration != null;

        private string bindingIPAddressString = string.Empty;
        public string BindingIpAddressString
        {
            get
            {
                return bindingIPAddressString;
            }
            set
            {
                bindingIPAddressString = value;
                OnPropertyChanged(nameof(BindingIpAddressString));
            }
        }

        /// <summary>
        /// Starts at 80 until some caller assigns a port.
        /// </summary>
        private int devicePort = 80;
        public int DevicePort
        {
            get
            {
                return devicePort;
            }
            set
            {
                devicePort = value;
                OnPropertyChanged(nameof(DevicePort));
            }
        }

        private ObservableCollection<Sensor> remoteDeviceSensors;
        /// <summary>
        /// Created on first read, so callers never get null, even before anything is assigned.
        /// </summary>
        public ObservableCollection<Sensor> RemoteDeviceSensors => remoteDeviceSensors ?? (remoteDeviceSensors = new ObservableCollection<Sensor>());

        private DateTime? firstRecordedSampleTimeStamp;
        /// <summary>
        /// Has no change notification. The IsRecording setter writes it through
        /// CaptureDataSupport.Model when recording starts.
        /// </summary>
        public DateTime? FirstRecordedSampleTimeStamp
        {
            get
            {
                return firstRecordedSampleTimeStamp;
            }
            set
            {
                firstRecordedSampleTimeStamp = value;
            }
        }
        private DateTime? lastRecordedSampleTimeStamp;
        public DateTime? LastRecordedSampleTimeStamp
        {
            get
            {
                return lastRecordedSampleTimeStamp;
            }
            set
            {
                lastRecordedSampleTimeStamp = value;
            }
        }
        /// <summary>
        /// True only when none of the three flash flags is set. For example,
        /// DeviceHasDownSampledData true makes it false, and the IsRecording setter then neither
        /// starts autosave nor stamps the times.
        /// </summary>
        public bool LiveStreamIsSaved => !DeviceFlashDataOnly && !DeviceHasDownSampledData && !DeviceSavingToFlash;
        // Recording properties.
        private bool isRecording;
        /// <summary>
        /// The setter first notifies every computed property that reads IsRecording, then runs the
        /// side effects. Turning it on logs the start, stamps the first sample time, notes whether
        /// the source is audio and starts a 10 second autosave timer at Background priority.
        /// Turning it off stamps the last sample time and drops the timer. Both side effects run
        /// only while LiveStreamIsSaved is true at that moment.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return isRecording;
            }
            set
            {
                isRecording = value;
                OnPropertyChanged(nameof(RecordingButtonText));
                OnPropertyChanged(nameof(IsRecording));
                OnPropertyChanged(nameof(IsRecordingColor));
                OnPropertyChanged(nameof(DeviceStatusColor));
                OnPropertyChanged(nameof(IsDeviceConnected));
                OnPropertyChanged(nameof(DeviceStatusText));
                OnPropertyChanged(nameof(DeviceConnectionText));
                OnPropertyChanged(nameof(DeviceStatusToolBarColor));
                OnPropertyChanged(nameof(DeviceStatusToolBarText));
                OnPropertyChanged(nameof(ColorKnowledgePackStatus));
                OnPropertyChanged(nameof(TextKnowledgePackStatus));
                OnPropertyChanged(nameof(IsNotCaptureModeAndRecording));
                if (isRecording)
                {
                    LogManager.Info("Recording started");
                    LogManager.Info("Start time - " + DateTime.Now.ToLongTimeString());
                    if (LiveStreamIsSaved)
                    {
                        CaptureDataSupport.Model.FirstRecordedSampleTimeStamp = DateTime.Now;
                        StreamingAudioData = CaptureSource.Name.Equals("Audio");
                        // The timer runs on the dispatcher of the thread that sets IsRecording, so
                        // AutoSaveTimerEvent fires on that thread.
                        AutoSave = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Background, AutoSaveTimerEvent, Dispatcher.CurrentDispatcher);
                        AutoSave.Start();
                    }
                }
                else
                {
                    LogManager.Info("Recording stopped");
                    LogManager.Info("End time - " + DateTime.Now.ToLongTimeString());
                    if (LiveStreamIsSaved)
                    {
                        CaptureDataSupport.Model.LastRecordedSampleTimeStamp = DateTime.Now;
                        AutoSave?.Stop();
                        AutoSave = null;
                    }
                }
            }
        }

        public SolidColorBrush IsRecordingColor
        {
            get
            {
                if (IsRecording)
                {
                    return SolidColorBrushHelper.Load(Colors.Red);
                }
                else
                {
                    return SolidColorBrushHelper.Load(Colors.White);
                }
            }
        }
        /// <summary>
        /// Keeps at most one trim task running for RecentLiveEvents.
        /// </summary>
        public void StartTaskMaxRecentEventLimit(int currentNumberOfEvents)
        {
            // When no task exists, IsCompleted?. yields null, !null stays null, and ?? false lets
            // the call go on. A task that is still running gives !false = true, so the call
            // returns.
            if (!TaskCheckMaxRecentEvents?.IsCompleted ?? false)
            {
                return;
            }
            TaskCheckMaxRecentEvents = Task.Factory.StartNew(() => { CheckMaxLiveEventLimit(currentNumberOfEvents); });
        }
        public Task TaskCheckMaxRecentEvents { get; set; }

        /// <summary>
        /// Starts the check only once, since a second call while the timer exists returns. The
        /// timer ticks every 5000 ms at Loaded priority on the current dispatcher.
        /// StopTimerCheckMaxGraphedSegments nulls it, so a later call makes a new timer.
        /// </summary>
        public void StartTimerCheckMaxGraphedSegments()
        {
            if (TimerCheckMaxGraphedSegments != null)
            {
                return;
            }
            TimerCheckMaxGraphedSegments = new DispatcherTimer(TimeSpan.FromMilliseconds(5000), DispatcherPriority.Loaded, this.EventHandler_MaxGraphedSegmentsCheck, Dispatcher.CurrentDispatcher);
            TimerCheckMaxGraphedSegments.Start();
        }
        public void StopTimerCheckMaxGraphedSegments()
        {
            if (TimerCheckMaxGraphedSegments != null)
            {
                TimerCheckMaxGraphedSegments?.Stop();
                TimerCheckMaxGraphedSegments = null;
            }
        }
        /// <summary>
        /// Each tick runs CheckMaxGraphedSegmentsLimit on a background task. It uses the same
        /// null-or-completed guard as StartTaskMaxRecentEventLimit, so ticks that come while a
        /// check is still running are skipped.
        /// </summary>
        public void EventHandler_MaxGraphedSegmentsCheck(object source, EventArgs e)
        {
            if (!TaskCheckMaxGraphedSegments?.IsCompleted ?? false)
            {
                return;
            }
            TaskCheckMaxGraphedSegments = Task.Factory.StartNew(() => { CheckMaxGraphedSegmentsLimit(); });
        }
        public DispatcherTimer TimerCheckMaxGraphedSegments { get; set; }
        public Task TaskCheckMaxGraphedSegments { get; set; }
        /// <summary>
        /// Keeps only the last 5000 indices in RecentLiveEvents, while LiveEvents itself is not
        /// trimmed. With 6000 events, entries with Index &lt;= 1000 are removed. With 5000 or
        /// fewer, nothing happens. The removal runs through ObjectHelper.ThreadInvoke, like every
        /// other change this class makes to RecentLiveEvents.
        /// </summary>
        public void CheckMaxLiveEventLimit(int currentNumberOfEvents)
        {
            if (currentNumberOfEvents > 5000)
            {
                ObjectHelper.ThreadInvoke(new Action(() =>
                {
                    CaptureDataSupport.Model.RecentLiveEvents.RemoveWhere(c => c.Index <= (currentNumberOfEvents - 5000));
                }));
            }
        }

        /// <summary>
        /// For each graph, takes xMin from the first renderable series' data series. It selects
        /// annotations whose X2 lies before xMin and whose LiveEvent's GraphSampleEnd is not 0. An
        /// annotation whose DataContext is not a LiveEvent also passes, because null != 0. It
        /// removes them only once more than 500 qualify, so fewer stale annotations are left in
        /// place.
        /// </summary>
        public void CheckMaxGraphedSegmentsLimit()
        {
            foreach (CaptureGraphModel graphModel in CaptureDataSupport.Model.CaptureGraphModels)
            {
                ObjectHelper.ThreadInvoke(new Action(() =>
                {
                    // XMin is turned into an int through its text form, so it can be compared with
                    // the annotations' X2 as a sample position.
                    var xMin = int.Parse(graphModel.RenderableSeriesCollection.FirstOrDefault().DataSeries.XMin.ToString());
                    IEnumerable<IAnnotation> annotationsToRemove = graphModel.LiveAnnotations
                                        .Where(a => a.X2 != null && (int)a.X2 < xMin && (a.DataContext as LiveEvent)?.GraphSampleEnd != 0);
                    if (annotationsToRemove.Count() > 500)
                    {
                        graphModel.LiveAnnotations.RemoveWhere(a => a.X2 != null && (int)a.X2 < xMin && (a.DataContext as LiveEvent)?.GraphSampleEnd != 0);
                    }
                }));
            }
        }

        /// <summary>
        /// Static, so it reads CaptureDataSupport.Model on every tick. The checks are repeated per
        /// tick because a flash flag or audio source set during recording must stop further writes.
        /// Each tick rewrites the capture to CurrentCapture.LocalFilePath and saves the calculated
        /// sample rate.
        /// </summary>
        private static void AutoSaveTimerEvent(object source, EventArgs e)
        {
            if (CaptureDataSupport.Model.LiveStreamIsSaved && !CaptureDataSupport.Model.StreamingAudioData)
            {
                CaptureDataSupport.WriteCaptureToCsv(CaptureDataSupport.Model.CurrentCapture.LocalFilePath);
                CaptureDataSupport.SaveCalculatedSampleRate();
            }
        }

        public string RecordingButtonText
        {
            get
            {
                if (IsRecording)
                {
                    return "Stop Recording";
                }
                return "Start Recording";
            }
        }
        // Device connection properties.
        public ObservableCollection<DeviceModel> AvailableDevices { get; } = new ObservableCollection<DeviceModel>();

        /// <summary>
        /// Raises the device-related notifications, then checks the device name and the connection
        /// property as metadata under their reserved resource names. A null or empty value is not
        /// checked.
        /// </summary>
        public void RefreshDeviceModel()
        {
            OnPropertyChanged(nameof(HasAvailableDevices));
            OnPropertyChanged(nameof(TextDeviceName));
            OnPropertyChanged(nameof(IsDevicePluginSelected));
            OnPropertyChanged(nameof(IsDeviceConnected));
            OnPropertyChanged(nameof(DeviceConnectionText));
            OnPropertyChanged(nameof(TextDeviceConnectionProperty));

            var tempDeviceName = SelectedDeviceModel?.DeviceName;
            if (!string.IsNullOrEmpty(tempDeviceName))
            {
                CaptureDataSupport.CheckForDeviceMetadata(Properties.Resources.ReservedDeviceName, tempDeviceName);
            }
            var tempDeviceConnectionProperty = SelectedDeviceModel?.ConnectionProperty;
            if (!string.IsNullOrEmpty(tempDeviceConnectionProperty))
            {
                CaptureDataSupport.CheckForDeviceMetadata(Properties.Resources.ReservedDeviceConnection, tempDeviceConnectionProperty);
            }
        }

        public string TextDeviceConnectionProperty => SelectedDeviceModel?.ConnectionProperty;

        public string TextDeviceName
        {
            get
            {
                // Falls back to "Sensor" when no plugin is selected or its device name is empty.
                string tempDeviceName = SelectedPluginHelper?.DevicePlugin?.DeviceName;
                if (string.IsNullOrEmpty(tempDeviceName))
                {
                    return "Sensor";
                }
                return tempDeviceName;
            }
        }

        public bool IsDevicePluginSelected => SelectedPluginHelper?.DevicePlugin != null;

        private bool isDeviceConnectionLoading;
        public bool IsDeviceConnectionLoading
        {
            get
            {
                return isDeviceConnectionLoading;
            }
            set
            {
                isDeviceConnectionLoading = value;
                OnPropertyChanged(nameof(IsDeviceConnectionLoading));
                OnPropertyChanged(nameof(IsStatusLoading));
            }
        }

        /// <summary>
        /// Polls every 500 ms with no time limit, so the caller waits as long as the flag stays
        /// true. It returns at once when the flag is already false.
        /// </summary>
        public async Task WaitForDeviceConnectionStatus()
        {
            while (IsDeviceConnectionLoading)
            {
                await Task.Delay(500);
            }
        }
        public async Task WaitForKnowledgePackConnectionStatus()
        {
            while (IsKnowledgePackConnectionLoading)
            {
                await Task.Delay(500);
            }
        }
        public async Task WaitForRecordingStatus()
        {
            while (IsLoadingRecordStatus)
            {
                await Task.Delay(500);
            }
        }
        /// <summary>
        /// Waits for device, then knowledge pack, then recording status. A flag that turns true
        /// again after its own wait has passed is not checked again.
        /// </summary>
        public async Task WaitForBackgroundCaptureObjects()
        {
            await WaitForDeviceConnectionStatus();
            await WaitForKnowledgePackConnectionStatus();
            await WaitForRecordingStatus();
        }
        /// <summary>
        /// Covers device and recording loading only. Knowledge pack loading is left out.
        /// </summary>
        public bool IsStatusLoading => IsDeviceConnectionLoading || IsLoadingRecordStatus;
        private string deviceStatusText = "Disconnected";
        /// <summary>
        /// While recording, the getter returns "Recording" whatever was stored. The setter stores
        /// the raw text and notifies the toolbar, colour and connection properties that read it.
        /// </summary>
        public string DeviceStatusText
        {
            get
            {
                if (IsRecording)
                {
                    return "Recording";
                }
                return deviceStatusText;
            }
            set
            {
                deviceStatusText = value;
                OnPropertyChanged(nameof(DeviceStatusText));
                OnPropertyChanged(nameof(DeviceStatusToolBarText));
                OnPropertyChanged(nameof(IsDeviceConnected));
                OnPropertyChanged(nameof(DeviceConnectionText));
                OnPropertyChanged(nameof(DeviceStatusColor));
                OnPropertyChanged(nameof(DeviceStatusToolBarColor));
            }
        }

        public bool IsDeviceConnected => SelectedDeviceModel?.IsConnected ?? false;

        /// <summary>
        /// Red while recording. Green only for the exact text "Connected". Gray for anything else,
        /// such as "Disconnected".
        /// </summary>
        public SolidColorBrush DeviceStatusColor
        {
            get
            {
                if (IsRecording)
                {
                    return SolidColorBrushHelper.Load(Colors.Red);
                }
                if (DeviceStatusText.Equals("Connected"))
                {
                    return SolidColorBrushHelper.Load(Colors.MediumSeaGreen);
                }
                return SolidColorBrushHelper.Load(Colors.Gray);
            }
        }

        /// <summary>
        /// Reads the isRecording field directly. While recording it appends the timer, e.g. "Device
        /// Recording 00:01:23"; RecordingTimerText notifies this property on every change.
        /// Otherwise it strips a "Please wait. " prefix, so "Please wait. Connecting..." shows as
        /// "Device Connecting...".
        /// </summary>
        public string DeviceStatusToolBarText
        {
            get
            {
                if (isRecording)
                {
                    return "Device " + DeviceStatusText + " " + RecordingTimerText;
                }
                var strippedDeviceStatusText = DeviceStatusText.Replace("Please wait. ", "");
                return "Device " + strippedDeviceStatusText;
            }
        }

        /// <summary>
        /// Same order of checks as DeviceStatusColor, but with hex brushes for the toolbar.
        /// </summary>
        public SolidColorBrush DeviceStatusToolBarColor
        {
            get
            {
                if (IsRecording)
                {
                    return SolidColorBrushHelper.Load(Colors.Red);
                }
                if (DeviceStatusText.Equals("Connected"))
                {
                    return SolidColorBrushHelper.Load("#3cb371");
                }
                return SolidColorBrushHelper.Load("#b5b5b5");
            }
        }

        public string DeviceConnectionText
        {
            get
            {
                if (IsDeviceConnected)
                {
                    return "Disconnect";
                }
                return "Connect";
            }
        }

        public DeviceModel FindDeviceModel { get; set; }

        private DeviceModel selectedDeviceModel;
        /// <summary>
        /// A newly selected device gets the current sensor configuration pushed into it through
        /// SetConfig. The flash flags are then cleared, which also turns live graphs back on.
        /// RefreshDeviceModel runs last, so the metadata checks see the new device.
        /// </summary>
        public DeviceModel SelectedDeviceModel
        {
            get
            {
                return selectedDeviceModel;
            }
            set
            {
                selectedDeviceModel = value;
                if (selectedDeviceModel != null && CurrentSensorConfiguration != null)
                {
                    selectedDeviceModel.Device.SetConfig(CurrentSensorConfiguration);
                }
                ClearDeviceFlashStatus();
                OnPropertyChanged(nameof(SelectedDeviceModel));
                OnPropertyChanged(nameof(IsDeviceConnectionSetup));
                RefreshDeviceModel();
            }
        }
        /// <summary>
        /// Clearing DeviceFlashDataOnly also sets ShowLiveGraphs back to true through its setter.
        /// </summary>
        public void ClearDeviceFlashStatus()
        {
            this.DeviceFlashDataOnly = false;
            this.DeviceHasDownSampledData = false;
            this.DeviceSavingToFlash = false;
        }
        public bool IsDeviceConnectionSetup => SelectedDeviceModel != null;

        public bool HasAvailableDevices => AvailableDevices.Any();

        private DataStudio.DataAccess.DataTransferObjects.DevicePlugin.PluginDeviceConnectionDto selectedConnectionMethod;
        /// <summary>
        /// Any assignment, even null or the same method, empties AvailableDevices and sets
        /// SelectedDeviceModel to null, which also clears the flash flags.
        /// IsSerialConnectionSettingsVisible is notified here because it reads the selected method.
        /// </summary>
        public DataStudio.DataAccess.DataTransferObjects.DevicePlugin.PluginDeviceConnectionDto SelectedConnectionMethod
        {
            get
            {
                return selectedConnectionMethod;
            }
            set
            {
                selectedConnectionMethod = value;
                AvailableDevices.Clear();
                SelectedDeviceModel = null;
                OnPropertyChanged(nameof(SelectedConnectionMethod));
                OnPropertyChanged(nameof(IsWiFiConnection));
                OnPropertyChanged(nameof(IsSerialConnectionSettingsVisible));
            }
        }

        private List<PluginDeviceConnectionDto> connectionMethods = new List<PluginDeviceConnectionDto>();
        /// <summary>
        /// Selects the first method marked IsDefault, or else the first one. An empty list selects
        /// null, which still clears the devices. A null list leaves the current selection as it
        /// was.
        /// </summary>
        public List<PluginDeviceConnectionDto> ConnectionMethods
        {
            get
            {
                return connectionMethods;
            }
            set
            {
                connectionMethods = value;
                if (connectionMethods != null)
                {
                    var defaultConnection = connectionMethods.FirstOrDefault(c => c.IsDefault);
                    if (defaultConnection != null)
                    {
                        SelectedConnectionMethod = defaultConnection;
                    }
                    else
                    {
                        SelectedConnectionMethod = connectionMethods.FirstOrDefault();
                    }
                }
                OnPropertyChanged(nameof(ConnectionMethods));
                OnPropertyChanged(nameof(ShowConnectionMethods));
            }
        }

        private DataStudio.DataAccess.DataTransferObjects.DevicePlugin.PluginCollectionMethodDto selectedCollectionMethod;
        /// <summary>
        /// Changing the collection method clears the device flash flags, as selecting a device
        /// does.
        /// </summary>
        public DataStudio.DataAccess.DataTransferObjects.DevicePlugin.PluginCollectionMethodDto SelectedCollectionMethod
        {
            get
            {
                return selectedCollectionMethod;
            }
            set
            {
                selectedCollectionMethod = value;
                ClearDeviceFlashStatus();
                OnPropertyChanged(nameof(SelectedCollectionMethod));
            }
        }

        private List<PluginCollectionMethodDto> collectionMethods = new List<PluginCollectionMethodDto>();
        /// <summary>
        /// Picks the default in the same way as ConnectionMethods, preferring the first IsDefault
        /// entry and otherwise taking the first one.
        /// </summary>
        public List<PluginCollectionMethodDto> CollectionMethods
        {
            get
            {
                return collectionMethods;
            }
            set
            {
                collectionMethods = value;
                if (collectionMethods != null)
                {
                    var defaultCollection = collectionMethods.FirstOrDefault(c => c.IsDefault);
                    if (defaultCollection != null)
                    {
                        SelectedCollectionMethod = defaultCollection;
                    }
                    else
                    {
                        SelectedCollectionMethod = collectionMethods.FirstOrDefault();
                    }
                }
                OnPropertyChanged(nameof(CollectionMethods));
                OnPropertyChanged(nameof(ShowCollectionMethods));
            }
        }
        /// <summary>
        /// The collection picker shows only with two or more methods. The connection picker shows
        /// with at least one.
        /// </summary>
        public bool ShowCollectionMethods => CollectionMethods.Count > 1;
        public bool ShowConnectionMethods => ConnectionMethods.Any();

        private string recordingTimerText = "00:00:00";
        /// <summary>
        /// The setter also notifies DeviceStatusToolBarText, which shows this text while recording.
        /// </summary>
        public string RecordingTimerText
        {
            get
            {
                return recordingTimerText;
            }
            set
            {
                recordingTimerText = value;
                OnPropertyChanged(nameof(RecordingTimerText));
                OnPropertyChanged(nameof(DeviceStatusToolBarText));
            }
        }

        // Scan properties.
        private string textScanStatus;
        public string TextScanStatus
        {
            get
            {
                return textScanStatus;
            }
            set
            {
                textScanStatus = value;
                OnPropertyChanged(nameof(TextScanStatus));
            }
        }

        public string ScanText
        {
            get
            {
                if (IsScanning)
                {
                    return "Stop";
                }
                return "Scan";
            }
        }

        private bool isScanning;
        public bool IsScanning
        {
            get
            {
                return isScanning;
            }
            set
            {
                isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
                OnPropertyChanged(nameof(ScanText));
            }
        }

        public bool IsStoppingScan { get; set; }

        /// <summary>
        /// Sets the scanning flag and status text before handing off to the plugin helper.
        /// SelectedPluginHelper must be set before this is called.
        /// </summary>
        public void StartScan()
        {
            IsScanning = true;
            TextScanStatus = "Please wait. Scanning...";
            SelectedPluginHelper.StartScan();
        }
        /// <summary>
        /// IsStoppingScan is true only while the helper's StopScan runs, and it raises no change
        /// notification. IsScanning is cleared only after the helper returns.
        /// </summary>
        public void StopScan()
        {
            IsStoppingScan = true;
            SelectedPluginHelper.StopScan();
            IsStoppingScan = false;
            IsScanning = false;
        }

        // Sensor configuration properties.
        private CaptureDeviceInfo currentSensorConfiguration;
        public CaptureDeviceInfo CurrentSensorConfiguration
        {
            get
            {
                return currentSensorConfiguration;
            }
            set
            {
                currentSensorConfiguration = value;
                OnPropertyChanged(nameof(CurrentSensorConfiguration));
            }
        }

        private CaptureSource captureSource;
        /// <summary>
        /// Loads the sensor columns for the new source, then rebuilds the file name, because
        /// FileNamePreview picks its extension from the source name. No change notification is
        /// raised for CaptureSource itself.
        /// </summary>
        public CaptureSource CaptureSource
        {
            get
            {
                return captureSource;
            }
            set
            {
                captureSource = value;
                CaptureDataSupport.LoadSensorColumns(captureSource);
                UpdateFileName();
            }
        }

        private PluginHelpers.CapturePluginHelper selectedPluginHelper;
        /// <summary>
        /// Compares plugin Uuids so that a different plugin clears the found devices. Assigning
        /// ConnectionMethods below selects a connection method, and that setter clears
        /// AvailableDevices and SelectedDeviceModel as well. Null method lists from the plugin
        /// become empty lists. The capture source is the first one in CurrentSensorConfiguration,
        /// so that configuration has to be set before this property.
        /// </summary>
        public PluginHelpers.CapturePluginHelper SelectedPluginHelper
        {
            get
            {
                return selectedPluginHelper;
            }
            set
            {
                var previousPluginUuid = selectedPluginHelper?.DevicePlugin?.Uuid;
                selectedPluginHelper = value;
                var currentPluginUuid = selectedPluginHelper?.DevicePlugin?.Uuid;
                if (previousPluginUuid != currentPluginUuid)
                {
                    AvailableDevices.Clear();
                    SelectedDeviceModel = null;
                }
                if (selectedPluginHelper != null && selectedPluginHelper.DevicePlugin != null)
                {
                    CollectionMethods = selectedPluginHelper.DevicePlugin.CollectionMethods ?? new List<PluginCollectionMethodDto>();
                    ConnectionMethods = selectedPluginHelper.DevicePlugin.DeviceConnections ?? new List<PluginDeviceConnectionDto>();
                    if (CurrentSensorConfiguration != null && CurrentSensorConfiguration.CaptureSources.Count() > 0)
                    {
                        CaptureSource = CurrentSensorConfiguration.CaptureSources.FirstOrDefault();
                    }
                    else
                    {
                        CaptureSource = null;
                    }
                }
                else
                {
                    CollectionMethods = new List<PluginCollectionMethodDto>();
                    ConnectionMethods = new List<PluginDeviceConnectionDto>();
                    CaptureSource = null;
                }
                OnPropertyChanged(nameof(SelectedPluginHelper));
            }
        }

        /// <summary>
        /// Disconnects the knowledge pack first. The sensor configuration is set before the plugin
        /// helper because the helper setter reads it. LoadLastUsedDevice runs last, after the
        /// helper setter has cleared the device list. A missing configuration, a missing helper or
        /// an exception all leave both properties null; an exception is also logged.
        /// </summary>
        public void LoadDevicePlugin(BusinessAccess.CaptureConfiguration captureConfiguration)
        {
            CaptureDataSupport.DisconnectFromKnowledgePack();
            var tempSensorConfiguration = captureConfiguration?.SensorConfiguration;
            if (tempSensorConfiguration == null)
            {
                CurrentSensorConfiguration = null;
                SelectedPluginHelper = null;
                return;
            }
            try
            {
                var tempPluginHelper = DevicePluginSupport.GetCapturePluginHelper(captureConfiguration);
                if (tempPluginHelper != null)
                {
                    CurrentSensorConfiguration = tempSensorConfiguration;
                    SelectedPluginHelper = tempPluginHelper;
                    CaptureDataSupport.LoadLastUsedDevice();
                }
                else
                {
                    CurrentSensorConfiguration = null;
                    SelectedPluginHelper = null;
                }
            }
            catch (Exception ex)
            {
                CurrentSensorConfiguration = null;
                SelectedPluginHelper = null;
                LogManager.Info("Could not load device plugin settings");
                LogManager.ServerLog("Capture Mode LoadDevicePlugin", ex);
            }
        }
        private BusinessAccess.CaptureConfiguration currentCaptureConfiguration;
        /// <summary>
        /// Stores the value and loads its plugin. If loading left no sensor configuration, the
        /// stored value is dropped, so the getter then returns null. A null result also clears the
        /// selected device. Notification is raised in every case, so bindings see any reset.
        /// </summary>
        public BusinessAccess.CaptureConfiguration CurrentCaptureConfiguration
        {
            get
            {
                return currentCaptureConfiguration;
            }
            set
            {
                currentCaptureConfiguration = value;
                LoadDevicePlugin(currentCaptureConfiguration);
                if (CurrentSensorConfiguration == null)
                {
                    currentCaptureConfiguration = null;
                }
                if (currentCaptureConfiguration == null)
                {
                    SelectedDeviceModel = null;
                }
                OnPropertyChanged(nameof(CurrentCaptureConfiguration));
            }
        }

        public List<BusinessAccess.CaptureConfiguration> DataCollectionConfigurations
        {
            // Filter out empty data collection configurations. Normal users should not need to see them.
            get
            {
                // Leaves out configurations whose protocol is the empty device plugin's protocol.
                return ProjectExplorerSupport.Model.CaptureConfigurations.Where(c => c.SensorConfiguration?.ProtocolUuid != PluginHelpers.EmptyDevice.EmptyDevicePluginHelper.PROTOCOL_UUID).ToList();
            }
        }

        // File name and re-captioning properties.
        public void UpdateFileName()
        {
            FileNameNoExtension = GenerateFileName();
            OnPropertyChanged(nameof(FileNamePreview));
            if (IsRecording && CurrentCapture != null)
            {
                bool success = CaptureDataSupport.UpdateFileName();
                if (!success)
                {
                    LogManager.ErrorToast("Could not update file name. See event log for details.");
                }
            }
        }
        /// <summary>
        /// Walks the template items in ItemOrderNumber order. Each part that has a value is
        /// appended with Separator after it, and a part without a value adds nothing. For example,
        /// with Separator "_", custom text "walk" and a label value "left" give "walk_left_", and
        /// the trailing "_" is then removed.
        /// </summary>
        private string GenerateFileName()
        {
            var modelName = "";
            var nameFormatObjects = FileTemplateItems.OrderBy(n => n.ItemOrderNumber);
            foreach (var nameFormatObject in nameFormatObjects)
            {
                switch (nameFormatObject.ItemType)
                {
                    case FileTemplateItemType.Date:
                        // DateFormatIndex is -1 when the template's date format was not found in
                        // DateFormats, and then no date is added.
                        if (DateFormatIndex >= 0)
                        {
                            var tempDate = FileNameTemplateSupport.GetDate(DateFormatIndex);
                            modelName += tempDate + Separator;
                        }
                        break;
                    case FileTemplateItemType.CustomText:
                        if (!string.IsNullOrEmpty(CustomFileText))
                        {
                            modelName += CustomFileText + Separator;
                        }
                        break;
                    case FileTemplateItemType.Label:
                        // Labels are matched by their LocalId, as text, against the item's
                        // ItemValue, and only labels that have a file template item are
                        // considered. A label with no selected value adds nothing.
                        var normalLabel = CaptureLabels.FirstOrDefault(c => c.HasFileTemplateItem && c.Label.LocalId.ToString() == nameFormatObject.ItemValue);
                        var normalSettingValue = normalLabel?.SelectedSettingValue?.Value;
                        if (normalSettingValue != null)
                        {
                            modelName += normalSettingValue + Separator;
                        }
                        break;
                    case FileTemplateItemType.Metadata:
                        var metadataLabel = CaptureMetadata.FirstOrDefault(c => c.HasFileTemplateItem && c.Label.LocalId.ToString() == nameFormatObject.ItemValue);
                        var metadataSettingValue = metadataLabel?.SelectedSettingValue?.Value;
                        if (metadataSettingValue != null)
                        {
                            modelName += metadataSettingValue + Separator;
                        }
                        break;
                }
            }
            if (!string.IsNullOrEmpty(modelName))
            {
                // Remove the last separator.
                modelName = modelName.Remove(modelName.LastIndexOf(Separator), 1);
                // Replace the forbidden windows file system char with allow characters.
                modelName = modelName.Replace(":", "_");
                // Every existing capture name except the current capture's own counts as taken.
                // The current name is left out so that rebuilding the name during a recording does
                // not clash with the file's own name. FindUniqueName uses the underscore style and
                // the "00#" number format.
                var fileNameList = ProjectExplorerSupport.Model.CaptureFileInfos.Select(c => c.NameNoExtension).ToList();
                if (CurrentCapture != null)
                {
                    fileNameList.Remove(CurrentCapture.NameNoExtension);
                }
                modelName = modelName.FindUniqueName(fileNameList, UniqueNameType.Underscore, "00#");
            }
            return modelName;
        }

        /// <summary>
        /// An empty base name stays empty without an extension. An "Audio" source gets the wav
        /// extension resource, and every other source gets the csv one.
        /// </summary>
        public string FileNamePreview
        {
            get
            {
                var fileName = this.FileNameNoExtension;
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (CaptureSource?.Name == "Audio")
                    {
                        fileName += Properties.Resources.ExtensionWav;
                    }
                    else
                    {
                        fileName += Properties.Resources.ExtensionCsv;
                    }
                }
                return fileName;
            }
        }

        private List<FileTemplateItemDto> fileTemplateItems = new List<FileTemplateItemDto>();
        /// <summary>
        /// Takes DateFormatIndex from the position of the first Date item's value in DateFormats;
        /// -1 there means no date in the name. Without a Date item the index keeps its old value.
        /// UseCustomText follows whether a CustomText item exists, and the name is rebuilt last.
        /// </summary>
        public List<FileTemplateItemDto> FileTemplateItems
        {
            get
            {
                return fileTemplateItems;
            }
            set
            {
                fileTemplateItems = value;
                OnPropertyChanged(nameof(FileTemplateItems));
                var dateItem = fileTemplateItems.FirstOrDefault(f => f.ItemType == FileTemplateItemType.Date);
                if (dateItem != null)
                {
                    DateFormatIndex = FileNameTemplateSupport.Model.DateFormats.IndexOf(dateItem.ItemValue);
                }
                var customTextItem = fileTemplateItems.FirstOrDefault(f => f.ItemType == FileTemplateItemType.CustomText);
                UseCustomText = customTextItem != null;
                UpdateFileName();
            }
        }
        public string Separator { get; set; }

        public int DateFormatIndex { get; set; }

        private bool useCustomText;
        public bool UseCustomText
        {
            get
            {
                return useCustomText;
            }
            set
            {
                useCustomText = value;
                OnPropertyChanged(nameof(UseCustomText));
            }
        }
        private string customFileText;
        /// <summary>
        /// Trims the input, so text of only spaces becomes empty. Text containing a character that
        /// is invalid in file names, such as "a/b" on Windows, shows a toast and keeps the previous
        /// value. The notification and name rebuild still run, so the bound text box shows the kept
        /// value.
        /// </summary>
        public string CustomFileText
        {
            get
            {
                return customFileText;
            }
            set
            {
                var tempText = value?.Trim();
                if (!string.IsNullOrEmpty(tempText))
                {
                    var indexOfInvalidChar = tempText.IndexOfAny(Path.GetInvalidFileNameChars());
                    if (indexOfInvalidChar >= 0)
                    {
                        LogManager.ErrorToast(string.Format("'{0}' contains invalid chararacters: '{1}'", tempText, tempText[indexOfInvalidChar]));
                        tempText = customFileText;
                    }
                }
                customFileText = tempText;
                OnPropertyChanged(nameof(CustomFileText));
                UpdateFileName();
            }
        }
        // Live capture labeling properties.
        private List<TimeMarkerLabelValue> timeMarkerLabelValues = new List<TimeMarkerLabelValue>();
        public List<TimeMarkerLabelValue> TimeMarkerLabelValues
        {
            get
            {
                return timeMarkerLabelValues;
            }
            set
            {
                timeMarkerLabelValues = value;
                OnPropertyChanged(nameof(TimeMarkerLabelValues));
            }
        }
        public List<UnknownLabel> UnknownLabels { get; set; } = new List<UnknownLabel>();
        private List<LiveEvent> liveEvents = new List<LiveEvent>();
        /// <summary>
        /// The full list of live events for the capture. Only RecentLiveEvents is trimmed to the
        /// newest 5000.
        /// </summary>
        public List<LiveEvent> LiveEvents
        {
            get
            {
                return liveEvents;
            }
            set
            {
                liveEvents = value;
                OnPropertyChanged(nameof(LiveEvents));
            }
        }
        private BindingList<LiveEvent> recentEvents = new BindingList<LiveEvent>();
        /// <summary>
        /// Held as a BindingList and changed only through ObjectHelper.ThreadInvoke, both here and
        /// in the trim task.
        /// </summary>
        public BindingList<LiveEvent> RecentLiveEvents
        {
            get
            {
                return recentEvents;
            }
            set
            {
                recentEvents = value;
                OnPropertyChanged(nameof(RecentLiveEvents));
            }
        }

        /// <summary>
        /// LiveEvents changes on the calling thread, while RecentLiveEvents changes through
        /// ObjectHelper.ThreadInvoke.
        /// </summary>
        public void RemoveLiveEvent(LiveEvent liveEvent)
        {
            LiveEvents.Remove(liveEvent);
            ObjectHelper.ThreadInvoke(new Action(() =>
            {
                RecentLiveEvents.Remove(liveEvent);
            }));
        }
        /// <summary>
        /// New events go in at index 0, so RecentLiveEvents lists the newest first. At each
        /// multiple of 1000 in LiveEvents.Count (1000, 2000 and so on) a trim task starts and the
        /// graph segment timer is started. The timer starts only once, since later calls return
        /// while it exists.
        /// </summary>
        public void AddLiveEvent(LiveEvent liveEvent)
        {
            LiveEvents.Add(liveEvent);
            ObjectHelper.ThreadInvoke(new Action(() =>
            {
                RecentLiveEvents.Insert(0, liveEvent);
            }));
            if (LiveEvents.Count % 1000 == 0)
            {
                StartTaskMaxRecentEventLimit(LiveEvents.Count);
                StartTimerCheckMaxGraphedSegments();
            }
        }
        /// <summary>
        /// Clears the full list, the recent list, the last event and every graph's live
        /// annotations. The graph segment timer keeps running.
        /// </summary>
        public void ClearEvents()
        {
            LiveEvents.Clear();
            ObjectHelper.ThreadInvoke(new Action(() =>
            {
                RecentLiveEvents.Clear();
            }));
            LastLiveEvent = null;
            foreach (CaptureGraphModel graphModel in CaptureGraphModels)
            {
                ObjectHelper.ThreadInvoke(new Action(() =>
                {
                    graphModel.LiveAnnotations.Clear();
                }));
            }
        }

        private LiveEvent lastLiveEvent;
        public LiveEvent LastLiveEvent
        {
            get
            {
                return lastLiveEvent;
            }
            set
            {
                lastLiveEvent = value;
                OnPropertyChanged(nameof(LastLiveEvent));
            }
        }

        public DateTime LastKnowledgePackResultTime { get; set; } = DateTime.Now;

        private List<CaptureLabel> captureLabels = new List<CaptureLabel>();
        public List<CaptureLabel> CaptureLabels
        {
            get
            {
                return captureLabels;
            }
            set
            {
                captureLabels = value;
                OnPropertyChanged(nameof(CaptureLabels));
            }
        }

        private List<CaptureLabel> captureMetadata = new List<CaptureLabel>();
        public List<CaptureLabel> CaptureMetadata
        {
            get
            {
                return captureMetadata;
            }
            set
            {
                captureMetadata = value;
                OnPropertyChanged(nameof(CaptureMetadata));
            }
        }

        private List<BusinessAccess.CaptureLabelValue> captureLabelValuesToSave = new List<BusinessAccess.CaptureLabelValue>();
        public List<BusinessAccess.CaptureLabelValue> CaptureLabelValuesToSave
        {
            get
            {
                return captureLabelValuesToSave;
            }
            set
            {
                captureLabelValuesToSave = value;
            }
        }

        // Files settings tab properties.
        private string fileNameNoExtension;
        /// <summary>
        /// An equal value returns early, with no notification and with NeedsFileName unchanged. Any
        /// new name, including null, clears NeedsFileName.
        /// </summary>
        public string FileNameNoExtension
        {
            get
            {
                return fileNameNoExtension;
            }
            set
            {
                if (fileNameNoExtension == value)
                {
                    return;
                }
                fileNameNoExtension = value;
                NeedsFileName = false;
                OnPropertyChanged(nameof(FileNameNoExtension));
            }
        }

        private TabIndexTestModel tabIndexTestModelMode;
        public TabIndexTestModel TabIndexTestModelMode
        {
            get
            {
                return tabIndexTestModelMode;
            }
            set
            {
                tabIndexTestModelMode = value;
                OnPropertyChanged(nameof(TabIndexTestModelMode));
            }
        }

        private TabIndexLiveCapture tabIndexLiveCaptureMode;
        public TabIndexLiveCapture TabIndexLiveCaptureMode
        {
            get
            {
                return tabIndexLiveCaptureMode;
            }
            set
            {
                tabIndexLiveCaptureMode = value;
                OnPropertyChanged(nameof(TabIndexLiveCaptureMode));
            }
        }

        private bool needsFileName;
        /// <summary>
        /// Setting true moves to the file settings tab of the current mode, and it does so again on
        /// every true assignment.
        /// </summary>
        public bool NeedsFileName
        {
            get
            {
                return needsFileName;
            }
            set
            {
                needsFileName = value;
                if (NeedsFileName)
                {
                    SwitchToFileSettingsTab();
                }
                OnPropertyChanged(nameof(NeedsFileName));
            }
        }
        /// <summary>
        /// The two mode checks are independent, so each mode that reports true gets its tab set.
        /// </summary>
        public void SwitchToLabelingTab()
        {
            if (IsLiveCaptureMode)
            {
                TabIndexLiveCaptureMode = TabIndexLiveCapture.LiveLabeling;
            }
            if (IsTestModelMode)
            {
                TabIndexTestModelMode = TabIndexTestModel.TestModel;
            }
        }
        public void SwitchToFileSettingsTab()
        {
            if (IsLiveCaptureMode)
            {
                TabIndexLiveCaptureMode = TabIndexLiveCapture.FileSettings;
            }
            if (IsTestModelMode)
            {
                TabIndexTestModelMode = TabIndexTestModel.FileSettings;
            }
        }
        // Live capture mode general settings.
        public int WindowSize { get; set; }

        /// <summary>
        /// Turns the 0 to 100 transparency into a fraction; the default 50 gives 0.5.
        /// </summary>
        public double LabelOpacity => LiveLabelTransparency / 100.0;

        private int liveLabelTransparency = 50;
        /// <summary>
        /// Asks every live event, and LastLiveEvent, to refresh its label opacity after the value
        /// changes. No change notification is raised for this property or for LabelOpacity.
        /// </summary>
        public int LiveLabelTransparency
        {
            get
            {
                return liveLabelTransparency;
            }
            set
            {
                liveLabelTransparency = value;
                foreach (var liveEvent in this.LiveEvents)
                {
                    liveEvent.RefreshLabelOpacity();
                }
                if (this.LastLiveEvent != null)
                {
                    this.LastLiveEvent.RefreshLabelOpacity();
                }
            }
        }

        public bool IsMaxRecordTimeEnabled { get; set; }
        public int MaxRecordTime { get; set; }

        public bool IsMaxLiveLabelLengthEnabled { get; set; }
        public int MaxLiveLabelLength { get; set; }

        public bool IsCountdownTimerEnabled { get; set; }
        public int CountdownTimerLength { get; set; }

        public bool LogMqttSnBrokerDebugMessages { get; set; }
        public bool ImportMqttSnSdFiles { get; set; }

        private Range<double> yAxisVisisbleRange;
        /// <summary>
        /// Each graph model is told about the change before the notification is raised.
        /// </summary>
        public Range<double> YAxisVisisbleRange
        {
            get
            {
                return yAxisVisisbleRange;
            }
            set
            {
                yAxisVisisbleRange = value;
                foreach (CaptureGraphModel graphModel in CaptureGraphModels)
                {
                    graphModel.YAxisChanged();
                }
                OnPropertyChanged(nameof(YAxisVisisbleRange));
            }
        }
        // Knowledge pack properties.
        private BusinessAccess.KnowledgePack selectedKnowledgePack;
        /// <summary>
        /// A pack with no local directory path is turned into null. Notifications are still raised,
        /// so the bound selection shows that nothing is selected.
        /// </summary>
        public BusinessAccess.KnowledgePack SelectedKnowledgePack
        {
            get
            {
                return selectedKnowledgePack;
            }
            set
            {
                selectedKnowledgePack = value;
                // Make sure the knowledge pack has a local directory.
                if (selectedKnowledgePack != null && string.IsNullOrEmpty(selectedKnowledgePack.LocalDirectoryPath))
                {
                    selectedKnowledgePack = null;
                }
                OnPropertyChanged(nameof(SelectedKnowledgePack));
                OnPropertyChanged(nameof(IsKnowledgePackSelected));
            }
        }

        private bool isKnowledgePackConnected;
        public bool IsKnowledgePackConnected
        {
            get
            {
                return isKnowledgePackConnected;
            }
            set
            {
                isKnowledgePackConnected = value;
                OnPropertyChanged(nameof(IsKnowledgePackConnected));
                OnPropertyChanged(nameof(TextKnowledgePackConnected));
                OnPropertyChanged(nameof(ColorKnowledgePackStatus));
                OnPropertyChanged(nameof(TextKnowledgePackStatus));
            }
        }

        /// <summary>
        /// Turns red while recording only when a knowledge pack is connected. Otherwise it is green
        /// when connected and gray when not.
        /// </summary>
        public SolidColorBrush ColorKnowledgePackStatus
        {
            get
            {
                if (IsKnowledgePackConnected && IsRecording)
                {
                    return SolidColorBrushHelper.Load(Colors.Red);
                }
                if (IsKnowledgePackConnected)
                {
                    return SolidColorBrushHelper.Load(Colors.MediumSeaGreen);
                }
                return SolidColorBrushHelper.Load(Colors.Gray);
            }
        }
        /// <summary>
        /// Checked in order: connected and recording, then connected, then connecting, and
        /// otherwise disconnected.
        /// </summary>
        public string TextKnowledgePackStatus
        {
            get
            {
                if (IsKnowledgePackConnected && IsRecording)
                {
                    return "Recording";
                }
                if (IsKnowledgePackConnected)
                {
                    return "Connected";
                }
                if (IsKnowledgePackConnectionLoading)
                {
                    return "Please wait. Connecting...";
                }
                return "Disconnected";
            }
        }

        private bool isKnowledgePackConnectionLoading;
        public bool IsKnowledgePackConnectionLoading
        {
            get
            {
                return isKnowledgePackConnectionLoading;
            }
            set
            {
                isKnowledgePackConnectionLoading = value;
                OnPropertyChanged(nameof(IsKnowledgePackConnectionLoading));
                OnPropertyChanged(nameof(TextKnowledgePackStatus));
            }
        }
        public string TextKnowledgePackConnected
        {
            get
            {
                if (isKnowledgePackConnected)
                {
                    return "Disconnect";
                }
                return "Connect";
            }
        }

        public bool IsKnowledgePackSelected => SelectedKnowledgePack != null;

        // Recording properties.
        private TimeMarkerLabelValue startedTimeMarkerLabelValue;
        public TimeMarkerLabelValue StartedTimeMarkerLabelValue
        {
            get
            {
                return startedTimeMarkerLabelValue;
            }
            set
            {
                startedTimeMarkerLabelValue = value;
                OnPropertyChanged(nameof(StartedTimeMarkerLabelValue));
            }
        }

        private LiveEvent startedLiveEvent;
        public LiveEvent StartedLiveEvent
        {
            get
            {
                return startedLiveEvent;
            }
            set
            {
                startedLiveEvent = value;
                OnPropertyChanged(nameof(StartedLiveEvent));
            }
        }

        public int RecordingStartSample { get; set; }

        /// <summary>
        /// The autosave tick reads its LocalFilePath, and file naming reads its NameNoExtension.
        /// </summary>
        public DataStudio.BusinessAccess.Capture CurrentCapture { get; set; }


        private bool autoUploadCapture = true;
        /// <summary>
        /// Turning auto-upload off is refused when the connection model cannot edit offline. The
        /// value goes back to true, an error toast names the subscription, and no change
        /// notification is raised on that path.
        /// </summary>
        public bool AutoUploadCapture
        {
            get
            {
                return autoUploadCapture;
            }
            set
            {
                autoUploadCapture = value;
                if (!autoUploadCapture && !MainWindowSupport.Model.ConnectModel.CanEditOffline)
                {
                    LogManager.ErrorToast("Auto-Upload cannot be disabled with " + MainWindowSupport.Model.ConnectModel.SubscriptionName);
                    autoUploadCapture = true;
                }
                else
                {
                    OnPropertyChanged(nameof(AutoUploadCapture));
                }
            }
        }

        private bool isSaving;
        public bool IsSaving
        {
            get
            {
                return isSaving;
            }
            set
            {
                isSaving = value;
                OnPropertyChanged(nameof(IsSaving));
            }
        }

        // Wav file upload should not include headers.
        public bool HasHeaders { get; set; }

        private bool isLoadingRecordStatus;
        public bool IsLoadingRecordStatus
        {
            get
            {
                return isLoadingRecordStatus;
            }
            set
            {
                isLoadingRecordStatus = value;
                OnPropertyChanged(nameof(IsLoadingRecordStatus));
                OnPropertyChanged(nameof(IsStatusLoading));
            }
        }

        public bool IsColumnsValidCheck { get; set; }

        /// <summary>
        /// The mode flags come from MainWindowSupport.Model, so bindings on them update only when
        /// this method is called.
        /// </summary>
        public void RefreshMode()
        {
            OnPropertyChanged(nameof(IsLiveCaptureMode));
            OnPropertyChanged(nameof(IsTestModelMode));
            OnPropertyChanged(nameof(IsCaptureMode));
            OnPropertyChanged(nameof(IsNotCaptureModeAndRecording));
        }

        public bool IsLiveCaptureMode => MainWindowSupport.Model.IsLiveCaptureMode;

        public bool IsTestModelMode => MainWindowSupport.Model.IsTestModelMode;

        public bool IsCaptureMode => MainWindowSupport.Model.IsCaptureMode;

        public bool IsNotCaptureModeAndRecording => !IsCaptureMode && IsRecording;

        /// <summary>
        /// Waits for any pending knowledge pack change before disconnecting the pack. It then waits
        /// for any pending device change before disconnecting the device.
        /// </summary>
        public async Task DisconnectFromCaptureObjects()
        {
            await WaitForKnowledgePackConnectionStatus();
            CaptureDataSupport.DisconnectFromKnowledgePack();
            await WaitForDeviceConnectionStatus();
            await DisconnectFromDevice();
        }

        /// <summary>
        /// Toggles the device connection after all loading flags clear. While recording, the user
        /// is asked to stop first, and the device stays connected unless the prompt reports that
        /// recording stopped.
        /// </summary>
        public async Task ChangeDeviceConnection()
        {
            await WaitForBackgroundCaptureObjects();
            if (IsDeviceConnected)
            {
                if (IsRecording)
                {
                    // Ask user if they want to stop recording.
                    // Only continue if user is stopping.
                    var isStopped = await CaptureDataSupport.StopRecordingPrompt();
                    if (!isStopped)
                    {
                        return;
                    }
                }
                await DisconnectFromDevice();
            }
            else
            {
                await ConnectToDevice();
            }
        }
        /// <summary>
        /// Without a capture configuration it opens the configuration picker, and without a device
        /// it opens the device finder. The window is shown on the UI thread and the method returns
        /// without waiting for it. Otherwise the loading flag and wait cursor are set, the
        /// configuration is pushed with the second argument true, and the device connects. Errors
        /// are logged and shown as a toast rather than rethrown.
        /// </summary>
        public async Task ConnectToDevice()
        {
            if (CurrentCaptureConfiguration == null)
            {
                ObjectHelper.ThreadInvoke(new Action(async () =>
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SelectCaptureConfigurationWindow(WindowOriginSensorConfiguration.DataCollection), ChildWindowManager.OverlayFillBehavior.WindowContent);
                }));
                return;
            }
            if (SelectedDeviceModel == null)
            {
                ObjectHelper.ThreadInvoke(new Action(async () =>
                {
                    await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new FindDevicesWindow(), ChildWindowManager.OverlayFillBehavior.WindowContent);
                }));
                return;
            }
            IsDeviceConnectionLoading = true;
            MainWindowSupport.SetCursor(Cursors.Wait);
            try
            {
                SelectedDeviceModel.Device.SetConfig(CurrentSensorConfiguration, true);
                await SelectedDeviceModel.Connect();
                // In test model mode the knowledge pack connects right after the device. This
                // happens only when the device reports connected, a pack is selected and no pack
                // connection is already loading.
                if (IsTestModelMode && IsDeviceConnected && SelectedKnowledgePack != null && !IsKnowledgePackConnectionLoading)
                {
                    // Knowledge pack can not connect until capture mode is loaded for some reason.
                    await Task.Delay(500);
                    CaptureDataSupport.ConnectToKnowledgePack();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.Message);
                LogManager.ErrorToast("Could not connect to device");
            }
            finally
            {
                // Clearing the flag here, on success or error, is what releases callers waiting in
                // WaitForDeviceConnectionStatus.
                IsDeviceConnectionLoading = false;
                MainWindowSupport.SetCursor(null);
            }
        }

        /// <summary>
        /// A null device returns from inside the try, so the finally block still clears the loading
        /// flag and cursor.
        /// </summary>
        public async Task DisconnectFromDevice()
        {
            IsDeviceConnectionLoading = true;
            MainWindowSupport.SetCursor(Cursors.Wait);
            try
            {
                if (SelectedDeviceModel == null)
                {
                    return;
                }
                await SelectedDeviceModel.Disconnect();
            }
            catch (Exception ex)
            {
                LogManager.Error(ex.Message);
                LogManager.ErrorToast("Could not disconnect from device");
            }
            finally
            {
                IsDeviceConnectionLoading = false;
                MainWindowSupport.SetCursor(null);
            }
        }

        /// <summary>
        /// Each of these status methods waits for its loading flag to clear before reading the
        /// value.
        /// </summary>
        public async Task<bool> GetIsKnowledgePackConnectedStatus()
        {
            await WaitForKnowledgePackConnectionStatus();
            return IsKnowledgePackConnected;
        }
        public async Task<bool> GetIsRecordingStatus()
        {
            await WaitForRecordingStatus();
            return IsRecording;
        }
        public async Task<bool> GetIsDeviceConnectedStatus()
        {
            await WaitForDeviceConnectionStatus();
            return IsDeviceConnected;
        }
        /// <summary>
        /// Visible only for a serial connection whose plugin protocol is the generic simple device
        /// protocol.
        /// </summary>
        public bool IsSerialConnectionSettingsVisible
        {
            get
            {
                if (IsSerialConnection)
                {
                    return SelectedPluginHelper?.DevicePlugin?.ProtocolUuid == PluginHelpers.GenericSimpleDevice.GenericSimpleDevicePluginHelper.PROTOCOL_UUID;
                }
                return false;
            }
        }

        private bool isSerialLoggingEnabled;
        /// <summary>
        /// Shares its field with IsSerialLoggingEnabled. This setter also writes the value into the
        /// current project's settings and calls UpdateOfflineProperties, so
        /// ProjectExplorerSupport.Model.CurrentProject must be set.
        /// </summary>
        public bool IsSerialLoggingEnabledSetting
        {
            get
            {
                return isSerialLoggingEnabled;
            }
            set
            {
                isSerialLoggingEnabled = value;
                OnPropertyChanged(nameof(IsSerialLoggingEnabledSetting));
                var currentProject = ProjectExplorerSupport.Model.CurrentProject;
                currentProject.Settings.IsSerialLoggingEnabled = isSerialLoggingEnabled;
                currentProject.UpdateOfflineProperties();
            }
        }

        private bool isSerialUtfEncodingEnabled;
        /// <summary>
        /// Like IsSerialLoggingEnabledSetting, it shares its field with IsSerialUtfEncodingEnabled
        /// and also writes the value to the current project.
        /// </summary>
        public bool IsSerialUtfEncodingEnabledSetting
        {
            get
            {
                return isSerialUtfEncodingEnabled;
            }
            set
            {
                isSerialUtfEncodingEnabled = value;
                OnPropertyChanged(nameof(IsSerialUtfEncodingEnabledSetting));
                var currentProject = ProjectExplorerSupport.Model.CurrentProject;
                currentProject.Settings.IsSerialUtfEncodingEnabled = isSerialUtfEncodingEnabled;
                currentProject.UpdateOfflineProperties();
            }
        }

        /// <summary>
        /// Changes only the shared field and its own notification, without touching project
        /// settings. IsSerialLoggingEnabledSetting raises no notification here.
        /// </summary>
        public bool IsSerialLoggingEnabled
        {
            get
            {
                return isSerialLoggingEnabled;
            }
            set
            {
                isSerialLoggingEnabled = value;
                OnPropertyChanged(nameof(IsSerialLoggingEnabled));
            }
        }

        /// <summary>
        /// Changes only the shared field and its own notification. Project settings are not
        /// updated.
        /// </summary>
        public bool IsSerialUtfEncodingEnabled
        {
            get
            {
                return isSerialUtfEncodingEnabled;
            }
            set
            {
                isSerialUtfEncodingEnabled = value;
                OnPropertyChanged(nameof(IsSerialUtfEncodingEnabled));
            }
        }

        public int ModelClassificationIndex { get; set; }
    }
}
