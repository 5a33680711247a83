/*
 * Manages one capture device's connection life cycle and routes its streamed samples into a
 * formatter. Connect opens the device, installs HandlePluginData as the data callback, builds a
 * fresh SensorDataFormatter and starts streaming, and it backs out if any step fails.
 * HandlePluginData registers sensor keys once per connection and then passes every batch to the
 * formatter. Disconnect stops streaming first, swaps in a do-nothing callback, then closes the
 * device and clears the formatter and the key flag so that the next Connect starts clean. Status
 * text and device refreshes go through the shared capture model.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Capture.PluginHelpers;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DataStudio.Models.Capture
{
    public class DeviceModel : ObservableContent
    {
        /// <summary>
        /// Set by the first data batch after a connection registers its sensor keys, and reset only
        /// when a disconnect succeeds.
        /// </summary>
        private bool keysAdded;

        public CaptureDevice Device { get; }

        /// <summary>
        /// Null until Connect succeeds and again after a successful Disconnect. HandlePluginData
        /// locks on it, and locking on a null reference throws.
        /// </summary>
        public SensorDataFormatter DataFormatter { get; private set; }

        public string DeviceName => Device.DeviceName;

        public string ConnectionProperty => Device.ConnectionProperty;

        public DeviceModel(CaptureDevice device)
        {
            Device = device;
        }
        public bool IsConnected { get; private set; }

        public bool IsReceivingSensorData { get; private set; }

        public async Task Disconnect()
        {
            if (IsConnected)
            {
                CaptureDataSupport.Model.DeviceStatusText = "Please wait. Disconnecting...";
                if (await CaptureDataSupport.Model.GetIsKnowledgePackConnectedStatus())
                {
                    CaptureDataSupport.DisconnectFromKnowledgePack();
                }

                CaptureDataSupport.Model.StopTimerCheckMaxGraphedSegments();

                // If stopping the stream fails, IsReceivingSensorData stays true and the close
                // below is skipped, so the device remains connected.
                if (IsReceivingSensorData && await Device.StopReceivingSensorData())
                {
                    IsReceivingSensorData = false;
                }

                if (!IsReceivingSensorData)
                {
                    // Need to set a callback function after stopping and before disconnecting. This function does nothing.
                    Device.SetCallback((name, data) => Task.Delay(1));

                    if (await Device.Disconnect())
                    {
                        IsConnected = false;
                        CaptureDataSupport.Model.DeviceStatusText = "Disconnected";
                        CaptureDataSupport.ClearRelevantData(Device);
                        DataFormatter = null;
                        this.keysAdded = false;
                    }
                }
                // The device model is refreshed whether or not the disconnect succeeded.
                CaptureDataSupport.Model.RefreshDeviceModel();
            }
        }

        public async Task Connect()
        {
            if (!IsConnected)
            {
                CaptureDataSupport.Model.DeviceStatusText = "Please wait. Connecting...";
                try
                {
                    // An exception here leaves IsConnected false, so control falls into the
                    // failure branch below.
                    IsConnected = await Device.Connect();
                }
                catch (Exception e)
                {
                    LogManager.Error(e.Message);
                }

                if (!IsConnected)
                {
                    LogManager.ErrorToast("Could not connect to device. See event log for details");
                    CaptureDataSupport.Model.DeviceStatusText = "Disconnected";
                    try
                    {
                        await Device.Disconnect();
                    }
                    catch(Exception e)
                    {
                        LogManager.ServerLog("Device Disconnect", e);
                    }

                    return;
                }

                // The callback and formatter are set before streaming starts, so the first batch
                // finds a non-null formatter to lock on.
                Device.SetCallback(HandlePluginData);

                DataFormatter = new SensorDataFormatter(Device);

                IsReceivingSensorData = await Device.StartReceivingSensorData();

                if (!IsReceivingSensorData)
                {
                    CaptureDataSupport.ClearRelevantData(Device);
                    LogManager.ErrorToast("Could not connect to device. See event log for details");
                    CaptureDataSupport.Model.DeviceStatusText = "Disconnected";
                    if (await Device.Disconnect())
                    {
						IsConnected = false;
					}

                    return;
                }

                CaptureDataSupport.Model.DeviceStatusText = "Connected";
                CaptureDataSupport.Model.RefreshDeviceModel();
            }
        }

        public async Task HandlePluginData(string deviceName, Dictionary<string, object> incomingData)
        {
            lock (DataFormatter)
            {
                if (!keysAdded)
                {
                    string[] keys = new string[incomingData.Count];
                    incomingData.Keys.CopyTo(keys, 0);

                    // Example: a rate of 100 with a window size of 3 is raised to 5 seconds,
                    // giving 500 samples to display. A missing capture source gives 0, which takes
                    // the dynamic branch.
                    int sampleRate = CaptureDataSupport.Model.CaptureSource?.SampleRate ?? 0;
                    int windowSizeSeconds = CaptureDataSupport.Model.WindowSize;
                    if (windowSizeSeconds < 5)
                        windowSizeSeconds = 5;
                    int sampleSizeToDisplay = sampleRate * windowSizeSeconds;

                    if (sampleSizeToDisplay > 0)
                    {
                        // Used for Displayed Windows. Number of windows displayed covers window specified.
                        ObjectHelper.ThreadInvoke(() => DataFormatter.AddSensors(keys.ToList(), sampleSizeToDisplay));
                    }
                    else
                    {
                        // Used for "-1" all Displayed Windows. Number of windows displayed is dynamic.
                        ObjectHelper.ThreadInvoke(() => DataFormatter.AddSensors(incomingData.Keys.ToList()));
                    }

                    keysAdded = true;
                }

                if (CaptureDataSupport.Model.IsRecording)
                {
                    // During recording, the sequence number seen at the first batch is kept as the
                    // start sample, and zero is read as not yet set.
                    if (CaptureDataSupport.Model.RecordingStartSample == 0)
                    {
                        CaptureDataSupport.Model.RecordingStartSample = DataFormatter.SequenceNum;
                    }
                }
            }

            // Adding data runs outside the lock, so only key registration and start-sample capture
            // are serialised.
            await DataFormatter.AddSensorDataToBuckets(incomingData);
        }
    }
}
