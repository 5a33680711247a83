using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;
using DataStudio.Support;
using TelsaNo.Topics.Collect;
using TelsaNo.Topics.System;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile.Box
{
    using CaptureConfiguration = DataStudio.BusinessAccess.CaptureConfiguration;
    /// <summary>
    /// Board that records to its memory card over MQTT. After a capture it pulls the file back,
    /// imports it into the project and then reconnects.
    /// </summary>
    internal class SensorTileBoxDevice : GenericMqttDevice
    {
        #region Public Constructors

        public SensorTileBoxDevice(PluginSerialConfigurationDto pluginSerialConfig, string deviceName) :
            base(pluginSerialConfig, deviceName)
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Sets the file prefix for a transfer
        /// </summary>
        /// <returns>True if file set</returns>
        protected override async Task<bool> SetFilePrefix()
        {
            string fileName_noExt = CaptureDataSupport.Model.FileNameNoExtension;
            // Names longer than 95 characters are cut to 95, so the prefix sent is at most 100
            // characters once ".qlsm" is added. A 120-character name keeps its first 95
            // characters.
            if (fileName_noExt.Length > 95)
            {
                fileName_noExt = fileName_noExt.Substring(0, 95);
            }

            var fileSetMessage = new CollectPrefixSet()
            {
                FileNamePrefix = fileName_noExt + ".qlsm"
            };
            // The same prefix is kept so that TransferFileFromDevice asks the board for the file
            // it was told to write.
            currentFilePrefix = fileName_noExt + ".qlsm";

            // The result is whatever PublishMessageWithWait reports within the 200 passed to it,
            // so a missing reply gives false rather than an exception.
            bool confirmation = await mqttClient.PublishMessageWithWait(fileSetMessage, 200);

            return confirmation;
        }
        #endregion Protected Methods
        #region Transfer

        /// <summary>
        /// Does nothing unless collection goes to flash or SD and SD import is turned on. A failed
        /// transfer is only logged and shown as a toast, and the import, disconnect and reconnect
        /// still run.
        /// </summary>
        public async Task TransferFileFromDevice(string videoFilePath)
        {
            if (CollectViaFlashOrSd() && CaptureDataSupport.Model.ImportMqttSnSdFiles)
            {
                // Give the device enough time to finish writing the file.
                await Task.Delay(250);

                DateTime transferStartTime = DateTime.Now;
                // Only the file name part of the prefix is used for the local temporary file.
                DisposableTempFile tempQlsm = new DisposableTempFile(Path.GetFileName(currentFilePrefix), Enumerations.FileType.Qlsm);
                bool transferSuccess;

                // The file is read from the board's "/default/" folder in 1024-unit chunks.
                transferSuccess = await RetrieveFileFromDevice(currentFilePrefix, tempQlsm, "/default/", MqttGetFileTask.DEFAULT_BLOCK_SIZE);

                // Transfer time
                DateTime transferEndTime = DateTime.Now;
                TimeSpan transferTime = transferEndTime - transferStartTime;
                LogManager.Info.Invoke("Transfer time - " + transferTime.Minutes + " minutes " + transferTime.Seconds + " seconds");

                if (!transferSuccess)
                {
                    LogManager.Info.Invoke("File will need to be copied manually");
                    LogManager.InfoToast.Invoke("File was not transferred from the SD card. See event log for more details");
                }

                // After we transfer the file, we reboot the device so the user can disconnect the device
                await mqttClient.PublishMessageWithWait(new SystemSendReboot(""), 250);

                // Some delay needed for so the file handle has enough time to close otherwise it might throw
                // an exception on import saying it cannot access the file because it is being used by another application
                await Task.Delay(1500);

                // Video is attached to every loaded file, so one video path is shared by all of
                // them.
                List<ImportFile> importFiles = ImportSupport.LoadRawSensorFiles(new List<string> { tempQlsm.FilePath });

                //Add video information if present
                if (!string.IsNullOrEmpty(videoFilePath))
                {
                    //Add video information for each file
                    foreach(ImportFile file in importFiles)
                    {
                        file.Videos = new List<ImportVideo>()
                        {
                            new ImportVideo()
                            {
                                VideoPath = videoFilePath
                            }
                        };
                    }
                }

                // Disconnect hardware from ST BOX VCP
                await CaptureDataSupport.Model.DisconnectFromDevice();

                // Create a back up of the import model for video
                bool importVideoHolder = ImportSupport.ImportModel.ImportVideoInformation;
                // These four import settings are shared with the normal import screen, so they are
                // saved here and put back after the import.
                Enumerations.VideoPathType importFileTypeHolder = ImportSupport.ImportModel.VideoPathType;
                CaptureConfiguration importCaptureConfigurationHolder = ImportSupport.ImportModel.ImportCaptureConfiguration;
                bool autoUploadHolder = ImportSupport.ImportModel.AutoUpload;

                // Set the import model video info for the import since you cannot normally edit the imported files in bulk, but you can here
                ImportSupport.ImportModel.ImportVideoInformation = true;
                ImportSupport.ImportModel.VideoPathType = Enumerations.VideoPathType.RelativeToProject;
                ImportSupport.ImportModel.ImportCaptureConfiguration = CaptureDataSupport.Model.CurrentCaptureConfiguration;
                // Auto upload is turned off for this import only.
                ImportSupport.ImportModel.AutoUpload = false;

                // The list must be loaded before ImportFiles, which works on the loaded list.
                ImportSupport.LoadImportFileList(importFiles, Enumerations.FileType.Qlsm);
                await ImportSupport.ImportFiles();

                // Restore model after import finishes
                ImportSupport.ImportModel.ImportVideoInformation = importVideoHolder;
                ImportSupport.ImportModel.VideoPathType = importFileTypeHolder;
                ImportSupport.ImportModel.ImportCaptureConfiguration = importCaptureConfigurationHolder;
                ImportSupport.ImportModel.AutoUpload = autoUploadHolder;


                // Cleanup temporary files after import is done since they already have been copied to the project directory
                tempQlsm.Dispose();

                // Reconnect to ST BOX and configure it since we disconnected earlier
                await CaptureDataSupport.Model.SelectedDeviceModel.Connect();
            }
        }
        #endregion Transfer
    }
}
