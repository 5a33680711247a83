/*
 * Declares the shared enumerations, which other namespaces reach through the global alias
 * Enumerations. Members without a given value count up from 0 in declaration order, so inserting
 * or reordering members changes the number of every later member wherever these values are cast to
 * or from int or stored as numbers.
 */
namespace DataStudio.Common.Utilities.Enumerations
{
    /// <summary>
    /// Pending change of a local row not yet synced with the cloud; null means in sync.
    /// </summary>
    public enum LocalStatus { ToBeAdded, ToBeUpdated, ToBeDeleted }

    /// <summary>
    /// ToBeAdded is 0 here and in LocalStatus, but ToBeDeleted is 1 here and 2 in LocalStatus, so
    /// converting between the two enums must go by name, not by number.
    /// </summary>
    public enum LocalStatusCapture { ToBeAdded, ToBeDeleted, HasDroppedPackets }

    public enum SaveStatus { UpdateCheck, DeleteCheck }

    public enum ServerState { LocalOnly, LocalAndCloud, CloudOnly, Missing, ToBeDeleted, ToBeSaved }

    /// <summary>
    /// Task states the cloud reports by name.
    /// </summary>
    public enum CaptureUploadState { Started, Sent, Received, Retry, Success, Failure, Revoked }

    public enum FileTemplateItemType { Date, CustomText, Label, Metadata }

    public enum FileTemplateSeparator { Underscore, Dash, Space }

    public enum WindowOrigin
    {
        LabelModeSegmenterAlgorithm, ProjectExplorer, Graph, CaptureModeKnowledgePack, ProjectExplorerKnowledgePack, CopySegments,
        ApplyLabelsFromSession, SecondarySession, RunModelWindow, SaveCaptureResults, FromFindDevicesWindow
    }

    public enum WindowOriginSensorConfiguration { DataCollection, FindDevices, Import, ProjectExplorer }

    /// <summary>
    /// Null is an ordinary member with the value 4; it is not a null reference.
    /// </summary>
    public enum TrackType { TimeSeries, Spectrogram, Segments, Secondary, Null }

    public enum SessionLockType { CopySegments, Location, Parameter, PythonModel, Dai, LiveLabels }

    public enum LogTag { None, Launch, ApplicationError }

    public enum LogLevel { DEBUG, INFO, ERROR, CRITICAL }

    public enum LoggingType { Info, Success, Warning, Error }

    public enum InputContractType { Boolean, List, Text }

    public enum ModuleType { None, Python, CSharp, Dll }

    public enum FileType { Csv, Wav, Qlsm, Dai }

    public enum ApplicationMode { Label, LiveCapture, TestModel }

    public enum ApplicationWindow { Main, Project }

    /// <summary>
    /// SendToBack is a second name for 0, the value of Bottom0To1000, and BringToFront is 1; the
    /// two names for 0 compare equal, and ToString of 0 may give either name.
    /// </summary>
    public enum ZIndexDirection { Bottom0To1000, BringToFront, SendToBack = Bottom0To1000 }

    public enum VideoTimeStatus { Update, DoNotUpdate, CalculateTimeSpan }

    public enum VideoPathType { RelativeToProject, RelativeToDai, Absolute }

    public enum VideoStatus { None, Missing, Linked }

    public enum TransformSource { BuiltIn, Imported }

    /// <summary>
    /// In the order of the settings window's tabs (the tab index is cast to this).
    /// </summary>
    public enum SettingsWindowTab { General, LabelExplorer, Capture, Model, Network }

    public enum LogSegmentUpdateWindow { ProjectExplorer, CaptureMode }

    public enum LogSegmentUpdateSource { BulkAdjust, FileIndex, FileStartEnd, KnowledgePack, LiveCapture }

    public enum LogSegmentUpdateAction { Add, Update }

    public enum LogKnowledgePackAction { Import, Connect, Download }

    public enum LogSubscriptionLimitType
    {
        InactiveSubscription, FileUploadRequired, MaxSegmentsReached, MaxSegmentsImport, SignInRequired, CloudSyncRequired, ProjectUploadRequired
    }

    public enum LineGraphStyle { Line, ScatterLine, Scatter, Bar, ImpulseStem }

    public enum HeatmapColorProfile { Volcano, Amber, Ocean, Sky, Rainbow }

    public enum UniqueNameType { None, Underscore, Parentheses }

    /// <summary>
    /// None is 0, the value a field of this type holds until it is set.
    /// </summary>
    public enum SystemState { None, Good, Check, Expired }

    public enum ControlSource { Graph, ProjectExplorer, SelectWindow }

    public enum DialogButtonType { Ok, YesNo }

    public enum ConfusionMatrixMode { PercentageAnalysis, SegmentAnalysis }

    public enum AnchorLocation { Start, Center, End }

    public enum SerialAction { Read, Write }

    /// <summary>
    /// Index of each flyout in the main window's flyout list.
    /// </summary>
    public enum FlyoutIndexes { ProjectExplorer, SensorSelect }

    /// <summary>
    /// Both tab enums give FileSettings the value 1, the second tab.
    /// </summary>
    public enum TabIndexTestModel { TestModel, FileSettings }

    public enum TabIndexLiveCapture { LiveLabeling, FileSettings }

    public enum ColumnType { String, Integer, DateTime }

    /// <summary>
    /// Values are the device plugin's device_connection values: 0 Bluetooth LE, 1 serial port, 2 Wi-Fi.
    /// </summary>
    public enum DeviceConnectionMethod { None = -1, BluetoothLowEnergy = 0, Bluetooth = BluetoothLowEnergy, SerialPort = 1, WiFi = 2 }

    /// <summary>
    /// WifiTcpSocket is 2, the same number as DeviceConnectionMethod.WiFi, so a cast between the
    /// two enums keeps Wi-Fi.
    /// </summary>
    public enum SensorConnection { WifiTcpSocket = 2 }
}
