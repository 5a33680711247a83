using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BitConverter;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.SensorTile
{
    partial class SensorTileDevice
    {
        /// <summary>
        /// Sends the configuration SetConfig prepared: the version is checked, status errors and
        /// sensors are cleared, the clock is set, the motion or audio sensor is added with its
        /// parameter bytes and the list is closed. Replies come on the command characteristic, so
        /// its notifications are turned on first. Returns false as soon as a step fails.
        /// </summary>
        private async Task<bool> DeviceCommandLoadConfiguration(CaptureDeviceInfo sensorConfiguration)
        {
            if (sensorConfiguration == null || currentDeviceConfig == null || sensorTileCollectionCommandChar == null)
            {
                return false;
            }

            try
            {
                var notifyStatus = await sensorTileCollectionCommandChar.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (notifyStatus != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke($"Device command notifications could not be enabled: {notifyStatus}");
                    return false;
                }
                // Removed first so a second load does not attach the handler twice.
                sensorTileCollectionCommandChar.ValueChanged -= CommandCharacteristic_ValueChanged;
                sensorTileCollectionCommandChar.ValueChanged += CommandCharacteristic_ValueChanged;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            if (!await GetDeviceSWVersion())
            {
                return false;
            }
            if (!deviceSWVersion.SupportsCollection)
            {
                LogManager.Error.Invoke($"Firmware '{deviceSWVersion.VersionString}' does not support data collection. Flash your device with a binary that has capture mode enabled");
                return false;
            }

            var sensorCommon = new DeviceCommandSensorCommon();
            if (currentDeviceConfig.GetAudio)
            {
                sensorCommon.SensorId = DeviceCommandValues.MakeAudioSensorId((short)SampleRate, 1);
                sensorCommon.RateHz = (uint)SampleRate;
            }
            else
            {
                // The base id plus one bit per enabled motion sensor.
                sensorCommon.SensorId = DeviceCommandValues.SensorEngValueImuBase
                    + (currentDeviceConfig.GetAccelerometer ? DeviceCommandValues.SensorEngValueImuAgmAccelBit : 0u)
                    + (currentDeviceConfig.GetGyroscope ? DeviceCommandValues.SensorEngValueImuAgmGyroBit : 0u);
                sensorCommon.RateHz = (uint)currentDeviceConfig.MotionFrequency;
            }

            // Parameter values in sensor order, each little-endian in its NumBytes (0 counts as 1).
            var configBytes = new List<byte>();
            foreach (var sensorParameter in sensorConfiguration.CaptureSources.First().SensorInfos.Where(s => s.Parameters != null).SelectMany(s => s.Parameters))
            {
                configBytes.AddRange(EndianBitConverter.LittleEndian.GetBytes(sensorParameter.Value).Take(Math.Max(sensorParameter.NumBytes, 1)));
            }

            bool success = await deviceCommander.ClearStatusErrors()
                           && await deviceCommander.SetUnixTimeStamp()
                           && await deviceCommander.ClearSensors()
                           && await deviceCommander.AddSensor(sensorCommon, configBytes.ToArray())
                           && await deviceCommander.SensorConfigDone();
            if (!success)
            {
                LogManager.Error.Invoke("Sensor configuration could not be sent to the device");
                return false;
            }

            // The device gets time to apply the sensor list before its status is read back.
            DeviceCommander.ThreadSleepMs(200);
            if (!await GetSensorStatus() || sensorStatusMessage.AnyError)
            {
                return false;
            }

            deviceStoringToFlash = currentDeviceConfig.StoreToSD;
            return true;
        }

        /// <summary>
        /// Turns on raw-data notifications and routes them to SensorTileRawDataChanged.
        /// </summary>
        private async Task<bool> TileEnableNotifications()
        {
            if (sensorTileRawChar == null)
            {
                LogManager.Error.Invoke("Raw data characteristic was not found on the device");
                return false;
            }

            try
            {
                var status = await sensorTileRawChar.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (status != GattCommunicationStatus.Success)
                {
                    LogManager.Error.Invoke($"Sensor notifications could not be enabled: {status}");
                    return false;
                }
                sensorTileRawChar.ValueChanged -= SensorTileRawDataChanged;
                sensorTileRawChar.ValueChanged += SensorTileRawDataChanged;
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        public override Task<bool> StopReceivingSensorData()
        {
            return StopNotifications(sensorTileRawChar, SensorTileRawDataChanged);
        }

        /// <summary>
        /// Drops the handlers, services and the device so a later Connect starts from the id.
        /// </summary>
        public override Task<bool> Disconnect()
        {
            if (sensorTileRawChar != null)
            {
                sensorTileRawChar.ValueChanged -= SensorTileRawDataChanged;
            }
            if (sensorTileCollectionCommandChar != null)
            {
                sensorTileCollectionCommandChar.ValueChanged -= CommandCharacteristic_ValueChanged;
            }
            if (BleDevice != null)
            {
                BleDevice.ConnectionStatusChanged -= CaptureDeviceBluetoothLeConnectionStatusChanged;
            }

            sensorTileCollectionCommandChar = null;
            sensorTileRawChar = null;
            sensorTileFilePrefixChar = null;
            sensorTileCollectionService?.Dispose();
            sensorTileCollectionService = null;
            sensorTileDeviceInfoService?.Dispose();
            sensorTileDeviceInfoService = null;
            BleDevice?.Dispose();
            BleDevice = null;
            deviceStoringToFlash = false;
            CaptureDataSupport.Model.DeviceFlashText = string.Empty;
            return Task.FromResult(true);
        }
    }
}
