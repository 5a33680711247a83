/*
 * Passes a Bluetooth LE device and its name unchanged to the QuickAiDevice base, adding no
 * behavior of its own.
 */
using DataStudio.Support;
using DataStudio.Models.Capture.PluginHelpers.QuickAI;
using Windows.Devices.Bluetooth;

namespace DataStudio.Models.Capture.PluginHelpers.Chilkat
{
    class ChilkatDevice : QuickAiDevice
    {
        public ChilkatDevice(BluetoothLEDevice device, string deviceName) : base(device, deviceName)
        {
        }
    }
}
