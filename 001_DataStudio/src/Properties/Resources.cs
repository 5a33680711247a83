/*
 * Constant strings that the rest of the program reads by name. They cover the application and
 * company names, cloud addresses and paths, project subfolder names, file extensions and fixed
 * file names, file-dialog filters, reserved column, label and device names, path-type texts, log
 * tags, and messages for confirmations, data conversion and device connection. Because each member
 * is const, its value is compiled into every place that uses it, so a changed value reaches only
 * code that is rebuilt. Settings builds its file path and default project folder from AppTitle and
 * CompanyName.
 */
namespace DataStudio.Properties
{
    /// <summary>
    /// Fixed strings of the application: names, file names and extensions, file-dialog filters,
    /// log tags and messages.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Settings joins CompanyName and AppTitle into the folder that holds settings.json under
        /// application data, and uses CompanyName again for the default project folder under
        /// Documents. Changing either name makes the program look for its settings and projects in
        /// a new place and start from defaults.
        /// </summary>
        public const string AppTitle = "Data Studio";
        public const string CompanyName = "NorleRio";
        public const string copyrightIntro = "Copyright ©";

        /// <summary>
        /// Default server address of the vendor's cloud; the user can change it in the settings.
        /// </summary>
        public const string UrlNorleRioCloud = "https://cloud.vendor.example/";
        /// <summary>
        /// Host name only: callers put "https://" in front.
        /// </summary>
        public const string UrlAnalyticsStudio = "app.vendor.example";
        /// <summary>
        /// Relative to the server address.
        /// </summary>
        public const string OAuthTokenPath = "oauth/token/";

        public const string DirectoryCaptureData = "Data";
        public const string DirectoryModels = "Models";
        public const string DirectoryTransforms = "Transforms";
        public const string DirectoryVideo = "Videos";

        /// <summary>
        /// Every extension here keeps its leading dot, as Path.GetExtension returns it, so the two
        /// can be compared directly. ExtensionNameSsf is the odd one out: it is the bare upper-case
        /// name without a dot.
        /// </summary>
        public const string ExtensionCsv = ".csv";
        public const string ExtensionDai = ".dai";
        public const string ExtensionMov = ".mov";
        public const string ExtensionMp4 = ".mp4";
        public const string ExtensionNameSsf = "SSF";
        public const string ExtensionProjectFile = ".dsproj";
        /// <summary>
        /// FilterProjectFile lists this pattern next to the current project extension, so project
        /// files with either extension can be picked in the open dialog.
        /// </summary>
        public const string ExtensionProjectFileDeprecated = ".proj";
        public const string ExtensionQlsm = ".qlsm";
        public const string ExtensionSsf = ".ssf";
        public const string ExtensionTxt = ".txt";
        public const string ExtensionWav = ".wav";

        /// <summary>
        /// These are whole file names, matched by name rather than by extension. FilterModelJson
        /// selects model.json by its exact name in the same way.
        /// </summary>
        public const string FileNameKnowledgePackDll = "knowledgepack.dll";
        public const string FileNameKnowledgePackModelJson = "model.json";
        public const string FileNameParametersJson = "parameters.json";
        public const string FileNamePythonModel = "model.py";
        public const string FileNameTransformPython = "transform.py";
        public const string LabelConfigFileName = "label_config.json";

        /// <summary>
        /// Each filter follows the Windows file-dialog format: a display text and a pattern,
        /// separated by a vertical bar. An entry with several patterns, such as FilterProjectFile
        /// and FilterVideo, separates them with semicolons.
        /// </summary>
        public const string FilterCsvFile = "CSV files (*.csv)|*.csv";
        public const string FilterDaiFile = "DAI files (*.dai)|*.dai";
        public const string FilterDllFile = "DLL files (*.dll)|*.dll";
        public const string FilterModelJson = "Model description (model.json)|model.json";
        public const string FilterProjectFile = "Project files (*.dsproj;*.proj)|*.dsproj;*.proj";
        public const string FilterPythonFile = "Python files (*.py)|*.py";
        public const string FilterQlsmFile = "QLSM files (*.qlsm)|*.qlsm";
        public const string FilterSsfFile = "Device plugin files (*.ssf)|*.ssf";
        public const string FilterTxtFile = "Text files (*.txt)|*.txt";
        public const string FilterVideo = "Video files (*.mp4;*.mov)|*.mp4;*.mov";
        public const string FilterWavFile = "WAV files (*.wav)|*.wav";

        /// <summary>
        /// Name of the sample sequence column that every capture CSV starts with.
        /// </summary>
        public const string ServerTimeColumn = "sequence";
        public const string ColumnChannel = "Channel";
        public const string ColumnMicrophone = "Microphone";
        public const string ImportHeaderEmptyText = "empty";
        public const string PacketLossGapName = "Packet Loss";

        public const string DefaultProjectName = "New Project";
        public const string LabelDefaultSegmentName = "Label";
        public const string SegmentIDLabelName = "SegmentID";
        public const string ReservedDeviceName = "Device";
        public const string ReservedDeviceConnection = "Connection";
        public const string TextAllSessions = "All Sessions";
        public const string TextSignIn = "Sign In";
        public const string TitleModel = "Model";
        public const string SaveLabelTitle = "Save as CSV";

        /// <summary>
        /// The three texts name the base a stored path is measured from: none, the DAI file, or the
        /// project.
        /// </summary>
        public const string PathTypeAbsolute = "Absolute";
        public const string PathTypeRelativeToDai = "Relative to DAI file";
        public const string PathTypeRelativeToProject = "Relative to project";

        /// <summary>
        /// Tags in square brackets start log lines. The sync code joins LogTagSync with a message,
        /// giving lines such as "[Sync] Deleting label - Walk".
        /// </summary>
        public const string LogTagAutoCreate = "[Auto Create]";
        public const string LogTagDevicePlugin = "[Device Plugin]";
        public const string LogTagImport = "[Import]";
        public const string LogTagSync = "[Sync]";

        /// <summary>
        /// MessageConfirmCancel and TitleConfirmCancel are the text and title of one confirmation.
        /// </summary>
        public const string MessageConfirmCancel = "Are you sure you want to cancel? Your changes will not be saved.";
        public const string TitleConfirmCancel = "Confirm Cancel";
        public const string MessageSaveChanges = "You have unsaved changes. Do you want to save them?";
        public const string FilesContainUnsignedData = "Some of the files contain unsigned data.";
        /// <summary>
        /// ConvertAllFilesString and DoNotConvertAllFilesString are the two answer texts to this
        /// question, which follows FilesContainUnsignedData.
        /// </summary>
        public const string Signed16BitDataOnlyMessage = "Only signed 16-bit data is supported. Convert the unsigned data to signed 16-bit data?";
        public const string ConvertAllFilesString = "Convert all files";
        public const string DoNotConvertAllFilesString = "Do not convert";

        /// <summary>
        /// MQTT-SN broker started from the application folder (".exe" is added by the caller),
        /// with its configuration file as the argument.
        /// </summary>
        public const string RsmbExecutableName = "broker_mqtts";
        public const string RsmbConfigName = "rsmb.conf";
        public const string StartingRsmbText = "Starting MQTT-SN broker...";
        public const string MqttSNHandShakeText = "Connecting to device...";
        public const string ConfiguringDeviceText = "Configuring device...";
        /// <summary>
        /// ComPortInUseText and TimeoutReason begin in lower case and have no closing period. Each
        /// reads as the end of a sentence that another text starts, such as a port name before
        /// ComPortInUseText.
        /// </summary>
        public const string ComPortInUseText = "is in use by another application";
        public const string DeviceNeedsRestartToReconnect = "Restart the device to reconnect.";
        public const string DeviceFlashOnlyRecording = "Recording to device storage";
        public const string DeviceFlashOnlyNotRecording = "Data is saved to device storage only; not recording";
        /// <summary>
        /// The text ends in a colon, so a file name or path is put after it.
        /// </summary>
        public const string FileSavedToDeviceText = "File saved to device:";
        public const string CouldNotGetFileSaveStatus = "Could not get the file save status from the device";
        public const string CouldNotGetVersionText = "Could not get the firmware version";
        public const string CouldNotGetCompileTimeText = "Could not get the firmware compile time";
        public const string CouldNotGetDeviceIdText = "Could not get the device ID";
        public const string CouldNotReadDeviceStatusText = "Could not read the device status";
        public const string TimeoutReason = "the device did not respond in time";
    }
}
