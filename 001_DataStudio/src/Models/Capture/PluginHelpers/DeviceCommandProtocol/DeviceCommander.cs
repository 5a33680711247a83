/*
 * Builds single-packet device commands and hands each one to a caller-supplied async write
 * delegate, returning the delegate's success flag. Each command method makes a fresh DataWriter
 * set to the device byte order, writes a one-byte management command id and any payload, then
 * detaches the buffer and awaits the delegate. Between commands the class keeps only the delegate
 * and the byte order, so any required sequence of commands is left to the caller.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    public class DeviceCommander
    {
        /// <summary>
        /// Byte order applied to every multi-byte number the command methods write; raw byte arrays
        /// are written as given.
        /// </summary>
        public ByteOrder CommandByteOrder { get; private set; }

        /// <summary>
        /// Sends one finished command buffer to the device; each command method returns its bool
        /// result unchanged.
        /// </summary>
        public delegate Task<bool> DeviceCommandWriteIBuffer(IBuffer buffToWrite);

        private DeviceCommandWriteIBuffer DeviceWriter;

        private DataWriter InitializeDataWriter()
        {
            DataWriter dataWriter = new DataWriter();
            dataWriter.ByteOrder = CommandByteOrder;
            return dataWriter;
        }

        public DeviceCommander(DeviceCommandWriteIBuffer writeDelegateFunction, ByteOrder deviceByteOrder)
        {
            DeviceWriter = writeDelegateFunction;
            CommandByteOrder = deviceByteOrder;
        }

        public async Task<bool> SetUnixTimeStamp()
        {
            // Whole seconds since the Unix epoch, truncated by the cast and sent as a signed
            // 32-bit value after the command id.
            int secSinceEpoch = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.SetUnixSec);
            dataWriter.WriteInt32(secSinceEpoch);

            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> ClearSensors()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.ClearSensors);

            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SensorConfigDone()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.EndSensorsDefs);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SetGetStatus()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.StatusQuery);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SetGetVersion()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.Version);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SensorRecordStart(Guid captureGuid)
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.Record);
            // Guid.ToByteArray yields 16 bytes whose first three fields are little-endian;
            // WriteBytes copies them without applying CommandByteOrder.
            dataWriter.WriteBytes(captureGuid.ToByteArray());
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SensorRecordStop()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.RecordEnd);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> ClearStatusErrors()
        {
            DataWriter dataWriter = InitializeDataWriter();
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.ClearStatus);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> AddSensor(DeviceCommandSensorCommon sensorCommon, byte[] configBytes)
        {
            // Packet layout: the command id, then the sensor id and the rate as 32-bit words in
            // CommandByteOrder, then the configuration bytes unchanged. Example: the header before
            // the configuration is 1 + 4 + 4 = 9 bytes.
            DataWriter dataWriter = new DataWriter();
            dataWriter.ByteOrder = CommandByteOrder;
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.AddSensor);
            dataWriter.WriteUInt32(sensorCommon.SensorId);
            dataWriter.WriteUInt32(sensorCommon.RateHz);
            dataWriter.WriteBytes(configBytes);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> AddSensor(DeviceCommandSensorCommon sensorCommon, ushort[] uShortArray)
        {
            DataWriter dataWriter = new DataWriter();
            dataWriter.ByteOrder = CommandByteOrder;
            dataWriter.WriteByte((byte)DeviceCommandProtocolDef.TMgmtCmdId.AddSensor);
            dataWriter.WriteUInt32(sensorCommon.SensorId);
            dataWriter.WriteUInt32(sensorCommon.RateHz);
            // Each value takes two bytes in CommandByteOrder, so an array of 3 adds 6 bytes after
            // the 9-byte header.
            for (int i = 0; i < uShortArray.Length; i++)
            {
                dataWriter.WriteUInt16(uShortArray[i]);
            }
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        public async Task<bool> SendFilePrefix(string fileName)
        {
            DataWriter dataWriter = InitializeDataWriter();
            // Only the string's encoded bytes are sent, with no command id byte and no length
            // prefix.
            dataWriter.WriteString(fileName);
            return await DeviceWriter(dataWriter.DetachBuffer());
        }

        //Thread sleep is used to make it easier to fit into state machine flow
        public static void ThreadSleepMs(int ms)
        {
            // Blocks the calling thread for the given number of milliseconds instead of yielding
            // it.
            System.Threading.Thread.Sleep(ms);
        }
    }
}
