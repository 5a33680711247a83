/*
 * Abstract base for a capture device. Subclasses implement connecting, disconnecting, streaming,
 * recording, configuration and the data callback. The base holds the shared connection settings
 * for Bluetooth LE, serial and Wi-Fi. It also supplies a helper that turns off GATT notifications
 * and debug-only logging of discovered services and characteristics. A Bluetooth LE
 * connection-status handler stops an active recording and then disconnects through the shared
 * model. A helper formats a 48-bit device address as colon-separated hex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.Support;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Text.RegularExpressions;
using Windows.Storage.Streams;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using System.Linq;

namespace DataStudio.Models.Capture.PluginHelpers

{
    public abstract class CaptureDevice
    {
        /// <summary>
        /// Starts receiving sensor data from the device.
        /// </summary>
        public abstract Task<bool> StartReceivingSensorData();

        public abstract Task<bool> StopReceivingSensorData();

        public abstract Task<bool> Connect();

        public abstract Task<bool> Disconnect();

        public abstract void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false);

        public abstract void SetCallback(IncomingDataCallback cb);

        public abstract Task<bool> RecordData(bool record);

        #region Continuous Capture Parameters

        public virtual string DeviceName { get; set; }
        public virtual string ConnectionProperty { get; set; }
        public virtual string DeviceId { get; set; }
        public Guid CurrentRecordingGuid { get; set; }
        public PluginBluetoothConfigurationDto SelectedBleConfiguration { get; set; }
        public PluginSerialConfigurationDto SelectedPluginSerialConfiguration { get; set; }
        public PluginWiFiConfigurationDto SelectedPluginWiFiConfiguration { get; set; }
        public CaptureDeviceInfo SensorConfiguration { get; set; }
        public virtual int SampleRate { get; set; }

        #endregion


        /// <summary>
        /// Stops the notifications of a data characteristic. Without one, or once the device is
        /// gone, nothing more streams, which counts as stopped.
        /// </summary>
        protected static async Task<bool> StopNotifications(GattCharacteristic characteristic, Windows.Foundation.TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> valueChanged)
        {
            if (characteristic == null)
            {
                return true;
            }
            try
            {
                // The handler is detached before the descriptor write, so no further values reach
                // it even if the write fails or throws.
                characteristic.ValueChanged -= valueChanged;
                var status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                    GattClientCharacteristicConfigurationDescriptorValue.None);
                // Any status other than Success, such as an unreachable device, yields false.
                return status == GattCommunicationStatus.Success;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method, including evaluation of their
        /// arguments, are removed from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public void ListBLeServiceIds(IReadOnlyList<GattDeviceService> resultServices)
        {
            foreach (var service in resultServices)
            {
                LogManager.Info($"Service found - UUID: {service.Uuid}");
            }
        }

        [Conditional("DEBUG")]
        public void ListServiceCharIds(GattCharacteristicsResult chars)
        {
            foreach (var characteristic in chars.Characteristics)
            {
                LogManager.Info($"Characteristic found on service {characteristic.Service.Uuid} - UUID: {characteristic.Uuid}");
            }
        }

        /// <summary>
        /// Acts only on a Disconnected status, and only when a device model is selected. Any
        /// recording is stopped first, then the device is disconnected. Both steps run through the
        /// application dispatcher.
        /// </summary>
        internal async void CaptureDeviceBluetoothLeConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            if (sender.ConnectionStatus.Equals(BluetoothConnectionStatus.Disconnected))
            {
                // Exceptions with one of the three listed HResult values are swallowed; any other
                // exception escapes this async void handler.
                try
                {
                    if (CaptureDataSupport.Model.SelectedDeviceModel != null)
                    {
                        if (CaptureDataSupport.Model.IsRecording)
                        {
                            LogManager.InfoToast("Device disconnected. Stopping current session");
                            if(Application.Current.Dispatcher != null)
                                await Application.Current.Dispatcher.Invoke(async () =>
                                {
                                    await CaptureDataSupport.StopRecording();
                                });
                        }
                        await Application.Current.Dispatcher.Invoke(async () => { await CaptureDataSupport.Model.DisconnectFromDevice(); });
                    }
                }
                catch (Exception ex) when (ex.HResult == -2140864509 || ex.HResult == -2147024891 || ex.HResult == -2147483634)
                {
                }
            }
        }

        /// <summary>
        /// "X12" pads the value to 12 uppercase hex digits, and the regex splits them into six
        /// pairs; 255 becomes "0000000000FF" and then "00:00:00:00:00:FF".
        /// </summary>
        public static string GetMacAddressString(ulong deviceAddress)
        {
            var h = deviceAddress.ToString("X12");
            string regex = @"(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
            string replace = "$1:$2:$3:$4:$5:$6";
            return Regex.Replace(h, regex, replace);
        }
    }
}
