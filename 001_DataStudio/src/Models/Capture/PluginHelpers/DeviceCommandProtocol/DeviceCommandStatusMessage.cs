/*
 * Decodes a device status reply into counters and flags, and raises error toasts when the reply's
 * error bit is set. ParseNewStatusMessage reads fixed byte offsets from the raw reply and derives
 * IsRecording and AnyError from the status word. It calls LogStatusErrors only when AnyError is
 * true, then sets Updated. Calls to PrintoutStatus, which dumps the parsed values to the log, are
 * compiled only in DEBUG builds.
 */
using System.Diagnostics;
using BitConverter;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    public class DeviceCommandStatusMessage
    {
        public const uint IOP_STATUS_BIT_storage = 1; // sd storage is active && working
        public const uint IOP_STATUS_BIT_imu = 2; // IMU storage is active && working
        public const uint IOP_STATUS_BIT_sensor = 4; // at least one sensor is recording
        public const uint IOP_STATUS_BIT_reco = 8; // recognition is running
        public const uint IOP_STATUS_BIT_reco_f = 16; // recognition is running with an FX file
        public const uint IOP_STATUS_BIT_reco_s = 32; // recognition is running is strict (all results same)
        public const uint IOP_STATUS_BIT_ble_oe = 128; // there has been a ble output error
        public const uint IOP_STATUS_BIT_sd_oe = 256; // there has been an 512B output error
        public const uint IOP_STATUS_BIT_any_err = 512; // any error has occured

        /// <summary>
        /// Byte count the device reports as stored, read little-endian from bytes 1 to 4 of the
        /// reply.
        /// </summary>
        public uint BytesStoredSD { get; set; }
        public uint StatusBits { get; set; }

        public byte CommProtocolRxPackets { get; set; }
        public byte CommProtocolTxPackets { get; set; }

        public byte CommOverrunCount { get; set; }
        public byte FileSystemOverrunCount { get; set; }
        public byte ErrorNum { get; set; }
        public byte ErrorCounter { get; set; }
        public bool AnyError { get; set; }

        /// <summary>
        /// Set true by each completed parse; nothing in this class sets it back to false.
        /// </summary>
        public bool Updated { get; set; }
        public bool IsRecording { get; set; }

        /// <summary>
        /// Expects at least 15 bytes: byte 0 is not read, bytes 1 to 8 hold two little-endian
        /// 32-bit words, and bytes 9 to 14 hold single-byte counters. Example: a status word of
        /// 0x201 gives IsRecording true (bit value 1) and AnyError true (bit value 512), so error
        /// toasts follow.
        /// </summary>
        public void ParseNewStatusMessage(byte[] rxBytes)
        {
            BytesStoredSD = EndianBitConverter.LittleEndian.ToUInt32(rxBytes, 1);
            StatusBits = EndianBitConverter.LittleEndian.ToUInt32(rxBytes, 5);
            // Recording is judged from the storage bit alone, not from the sensor bit.
            IsRecording = (StatusBits & IOP_STATUS_BIT_storage) == IOP_STATUS_BIT_storage;
            AnyError = (StatusBits & IOP_STATUS_BIT_any_err) != 0;

            CommProtocolRxPackets = rxBytes[9];
            CommProtocolTxPackets = rxBytes[10];

            CommOverrunCount = rxBytes[11];
            FileSystemOverrunCount = rxBytes[12];

            ErrorNum = rxBytes[13];
            ErrorCounter = rxBytes[14];

            // ErrorNum produces a toast only when the error bit is set; otherwise it is stored but
            // not reported.
            if (AnyError)
            {
                LogStatusErrors();
            }

            Updated = true;
        }

        [Conditional("DEBUG")]
        private void PrintoutStatus()
        {
            LogManager.Info("**********************STATUS RX********************************");
            LogManager.Info($"bytesStoredSD {BytesStoredSD}");
            LogManager.Info($"Error count {ErrorCounter}");
            LogManager.Info($"BleRxPackets {CommProtocolRxPackets}");
            LogManager.Info($"BleTxPackets {CommProtocolTxPackets}");
            LogManager.Info($"BleOverrunCount {CommOverrunCount}");
            LogManager.Info($"SdcardOverrunCount {FileSystemOverrunCount}");
            LogManager.Info($"ErrorNum {ErrorNum}");
            LogManager.Info($"isRecording {IsRecording}");
            LogManager.Info($"Any Err {AnyError}");
            LogManager.Info("***************************************************************");
        }

        private void LogStatusErrors()
        {
            // ErrorNum is cast straight to the enum, so any value without a case falls to default.
            switch ((DeviceCommandErrors)ErrorNum)
            {
                case (DeviceCommandErrors.DeviceCommandErrorFilesystem):
                    LogManager.ErrorToast("Device filesystem error. Check SD card (if applicable)");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorIllegalRate:
                    LogManager.ErrorToast("Device sample rate/sensor combination was rejected by the board");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorUnknownMajorCmd:
                    LogManager.ErrorToast("Device received an unknown major command");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorUnknownMinorCmd:
                    LogManager.ErrorToast("Device recieved an unknown minor command");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorUnknownSensor:
                    LogManager.ErrorToast("Device does not recognize the last sensor ID passed to it.");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorInvalidParameter:
                    LogManager.ErrorToast($"Invalid parameter sent to device");
                    break;
                case DeviceCommandErrors.DeviceCommandErrorInvalidConfig:
                    LogManager.ErrorToast($"Selected sensor configuration was rejected by the device");
                    break;
                // An OK code adds no specific message, but the reconnect toast below still
                // appears, because every case breaks out to it.
                case DeviceCommandErrors.DeviceCommandErrorOk:
                    break;
                default:
                    LogManager.ErrorToast($"Unknown error on device.");
                    break;                
            }

            LogManager.ErrorToast("Disconnect and reconnect device to reset errors");
        }
    }
}
