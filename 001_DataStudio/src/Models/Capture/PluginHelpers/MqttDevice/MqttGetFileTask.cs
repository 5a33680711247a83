/*
 * Downloads one file from an MQTT device block by block into a temporary file, and separately
 * builds sensor column names. TransferData sends a start request and waits one second. For each
 * block it then publishes a request and polls WaitForNewData until the receiving side calls
 * AddData, a device error shows up, or five seconds pass. CheckLastPacket asks once more for the
 * newest block if it came back invalid. The dataAdded flag, cleared before each request and set by
 * AddData, is the only signal between the reply path and the polling loop, and the response list
 * exists only once TransferData has begun.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TelsaNo;
using TelsaNo.Topics;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;

namespace DataStudio.Models.Capture.PluginHelpers.MqttDevice
{
    public class MqttGetFileTask
    {
        /// <summary>
        /// Set anew from Random on each TransferData call and sent in every request, so replies and
        /// stop messages belong to this run.
        /// </summary>
        public uint TransactionID { get; set; }
        public uint TotalFileSize { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Divides the file size to give the block count, so it must be nonzero: the decimal
        /// division in TransferData throws on zero.
        /// </summary>
        public uint BlockSize { get; set; } = DEFAULT_BLOCK_SIZE; 
 
        public bool TransferActive { get; set; }

        private readonly MqttClientConnection clientConnection;
        private uint numberOfBlocks;
        private List<StorageGetDataResponse> storageResponseList;
        private readonly GenericMqttDevice refMqttDevice;
        private DateTime lastChunkTime;
        public const uint DEFAULT_BLOCK_SIZE = 1024;

        /// <summary>
        /// Set by AddData and cleared before each block request; the polling loops read it to learn
        /// that a reply arrived.
        /// </summary>
        private bool dataAdded;

        public MqttGetFileTask(MqttClientConnection clientRef, GenericMqttDevice deviceRef, uint blockSize) : this(clientRef, deviceRef)
        {
            this.BlockSize = blockSize;
        }

        public string MountedPath { get; set; } = "/default/";

        public MqttGetFileTask(MqttClientConnection clientRef, GenericMqttDevice deviceRef)
        {
            this.clientConnection = clientRef;
            this.refMqttDevice = deviceRef;
        }

        /// <summary>
        /// TransferData must have run first, since it creates the list; replies are kept in arrival
        /// order, which later becomes the byte order written to disk.
        /// </summary>
        public void AddData(StorageGetDataResponse msg)
        {
            this.storageResponseList.Add(msg);
            dataAdded = true;
        }

        /// <summary>
        /// Only the newest entry is checked: an invalid block is removed and requested again, so
        /// its replacement lands in the same place in the list.
        /// </summary>
        private async Task CheckLastPacket(CustomDialogController customDialog)
        {
            var lastPacket = storageResponseList.Last();
            if (!lastPacket.ValidData)
            {
                storageResponseList.Remove(lastPacket);
                var getData = new StorageGetDataRequest
                {
                    BlockNumber = lastPacket.FileDataBlock.BlockNumber,
                    TransactionId = this.TransactionID,
                };

                // Cleared before publishing so that an earlier reply cannot end the wait below.
                this.dataAdded = false;
                await this.clientConnection.PublishMessage(getData);

                bool newDataArrived;

                // WaitForNewData returns true only once dataAdded is set, so this loop runs until
                // AddData is called for the re-requested block.
                do
                {
                    newDataArrived = await WaitForNewData(customDialog);
                } while (!newDataArrived && !this.dataAdded);
            }
        }

        /// <summary>
        /// Returns true only when data has arrived and the device reports no error. On an error it
        /// sends the stop message, closes the dialog and returns false, so a polling caller must
        /// check dataAdded and the device's AnyError to tell this from no data yet.
        /// </summary>
        private async Task<bool> WaitForNewData(CustomDialogController customDialog)
        {
            if (dataAdded)
            {
                if (!this.refMqttDevice.deviceStatus.AnyError)
                {
                    lastChunkTime = DateTime.Now;
                    return true;
                }
                else
                {
                    var stopMessage = new StorageGetDone
                    {
                        TransactionId = TransactionID,
                    };
                    await this.clientConnection.PublishMessage(stopMessage);
                    await customDialog.CloseAsync();
                    // The assignment yields false, so TransferActive is cleared and the caller is
                    // told to stop in one step.
                    return this.TransferActive = false;
                }
            }
            return false;
        }

        public async Task<bool> TransferData(StorageDirResponse fileToTransfer, DisposableTempFile tempQlsm)
        {
            this.storageResponseList = new List<StorageGetDataResponse>();
            this.FileName = fileToTransfer.FileName;
            this.TotalFileSize = fileToTransfer.FileByteSize;

            // Rounds up so a partial last block is still fetched, for example 2500 bytes with
            // 1024-byte blocks gives 3 blocks; a size of 0 gives 0 blocks.
            this.numberOfBlocks = (uint)Math.Ceiling((decimal)this.TotalFileSize / BlockSize);
            // Random.Next is never negative, so the cast to uint keeps the value unchanged.
            this.TransactionID = (uint)new Random().Next();

            LogManager.Info($"File: {FileName}, File Size: {TotalFileSize}, TransactionID: {TransactionID}, Num Blocks: {numberOfBlocks}");

            // Nothing is inserted between the two parts, so MountedPath must end with a slash:
            // "/default/" plus "a.bin" becomes "/default/a.bin".
            var startMessage = new StorageGetStart
            {
                FilePathToGet = MountedPath + FileName,
                TransactionId = TransactionID,
                BlockSize = BlockSize,
            };

            var sendResult = await clientConnection.PublishMessageWithWait(startMessage, 100);
            this.TransferActive = sendResult;

            // The device status is read only after this pause, so an error reply to the start
            // request must arrive within that second.
            await Task.Delay(1000);

            if (refMqttDevice.deviceStatus.AnyError)
            {
                // we got an error, no transfer
                LogManager.ErrorToast("Device returned an error - cannot start file transfer");
                var stopMessage = new StorageGetDone
                {
                    TransactionId = TransactionID,
                };
                await clientConnection.PublishMessage(stopMessage);

                return this.TransferActive = false;
            }


            var controller = await ObjectHelper.LoadProgressDialogController($"Transferring {FileName}", "");
            controller.SetCancelable(true);

            CancellationTokenSource tokenSource = new CancellationTokenSource();

            try
            {
                // Cancelling sends the transfer stop, then a system-wide stop 100 ms later, and
                // marks the transfer inactive.
                controller.AddCanceledEvent(async (s, args) =>
                {
                    tokenSource.Cancel();
                    var stopMessage = new StorageGetDone
                    {
                        TransactionId = TransactionID,
                    };
                    await this.clientConnection.PublishMessage(stopMessage);
                    Thread.Sleep(100);
                    await this.clientConnection.PublishMessage(new SystemAllStop { });
                    this.TransferActive = false;
                    LogManager.Info($"File transfer canceled");
                });

                for (uint i = 0; i < this.numberOfBlocks; ++i)
                {
                    controller.SetMessage($"Retrieving block {i} of {this.numberOfBlocks}...");
                    this.dataAdded = false;
                    var getData = new StorageGetDataRequest
                    {
                        BlockNumber = i,
                        TransactionId = TransactionID,
                    };

                    await this.clientConnection.PublishMessage(getData);

                    // The five-second limit below counts from the moment each request is
                    // published.
                    lastChunkTime = DateTime.Now;

                    while (!await WaitForNewData(controller))
                    {
                        // Distinguishes the error return of WaitForNewData, which has already sent
                        // the stop and closed the dialog, from data simply not having arrived yet.
                        if (this.dataAdded && this.refMqttDevice.deviceStatus.AnyError)
                        {
                            return false;
                        }
                        // No reply within five seconds ends the whole transfer; the dialog is
                        // closed here, but no stop message is sent.
                        if ((DateTime.Now-lastChunkTime).TotalSeconds > 5)
                        {
                            tokenSource.Cancel();
                            await controller.CloseAsync();
                            return false;
                        }
                    }

                    await CheckLastPacket(controller);
                    if (this.dataAdded && this.refMqttDevice.deviceStatus.AnyError)
                    {
                        return false;
                    }

                    // The divisor is two more than the block count, so the bar never reaches 1
                    // inside the loop: with 4 blocks, block 0 shows 1/6 and block 3 shows 4/6.
                    var progress = ((double)i+1) / ((double)this.numberOfBlocks+2);
                    controller.SetProgress(progress);
                }

                var fsOut = File.Open(tempQlsm.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                // Packets still marked invalid are skipped, and each valid one writes only
                // ActualSize bytes of its buffer.
                foreach (var dataPacket in this.storageResponseList.Where(dataPacket => dataPacket.ValidData))
                {
                    fsOut.Write(dataPacket.FileDataBlock.ByteBuffer, 0, (int) dataPacket.FileDataBlock.ActualSize);
                }

                var stopMessage = new StorageGetDone
                {
                    TransactionId = TransactionID,
                };
                await this.clientConnection.PublishMessage(stopMessage);

                fsOut.Close();

                this.TransferActive = false;
                await controller.CloseAsync();

            }
            finally
            {
                if (tokenSource != null)
                {
                    tokenSource.Dispose();
                }
            }

            // A zero-byte file also ends here: the loop is skipped, an empty output is opened, and
            // the stop is still sent.
            return true;
        }

    }

    /// <summary>
    /// Column names come out in first-seen order with duplicates dropped, and TotalSensorCount is
    /// simply their number.
    /// </summary>
    public class SensorMap
    {
        public List<string> ColumnNames { get; } = new List<string>();
        public int TotalSensorCount => this.ColumnNames.Count;
        public uint CombinedSensorId { get; }

        public SensorMap(CaptureDeviceInfo captureConfig, SensorCombination comboMap)
        {
            this.CombinedSensorId = comboMap.CombinedId;

            foreach (var sensorId in comboMap.SensorsInCombination)
            {
                // Only the first capture source is searched; sensor ids that are not found, or
                // that have no suffix list, add no columns.
                var sensorInfo = captureConfig.CaptureSources[0].SensorInfos.FirstOrDefault(c => c.SensorId == sensorId);
                if (sensorInfo?.ColumnSuffixNames != null)
                {
                    // Each name is the sensor type followed by a suffix, so type "T" with suffixes
                    // X, Y, Z gives TX, TY and TZ, and an empty suffix gives just "T".
                    foreach (var key in sensorInfo.ColumnSuffixNames.Select(columnSuffix => sensorInfo.Type + columnSuffix).Where(key => !this.ColumnNames.Contains(key)))
                    {
                        this.ColumnNames.Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// The single sensor's own id becomes CombinedSensorId, and its columns are built the same
        /// way as in the combination constructor.
        /// </summary>
        public SensorMap(SensorInfo sensorInfo)
        {
            this.CombinedSensorId = sensorInfo.SensorId;
            foreach (var key in sensorInfo.ColumnSuffixNames.Select(columnSuffix => sensorInfo.Type + columnSuffix).Where(key => !this.ColumnNames.Contains(key)))
            {
                this.ColumnNames.Add(key);
            }

        }
    }
}
