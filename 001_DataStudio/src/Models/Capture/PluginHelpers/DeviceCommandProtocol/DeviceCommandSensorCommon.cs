/*
 * Pairs a sensor identifier with its sampling rate for sensor-add commands.
 */
using System;

namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    public class DeviceCommandSensorCommon
    {
        public UInt32 SensorId { get; set; }
        public UInt32 RateHz { get; set; }
    }
}
