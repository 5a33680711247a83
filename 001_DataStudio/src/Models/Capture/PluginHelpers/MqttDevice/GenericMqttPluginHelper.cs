using System;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.MqttDevice
{
    public class GenericMqttPluginHelper : CapturePluginHelper
    {
        public static readonly Guid PROTOCOL_UUID = new Guid("6f8bee3d-8f21-49ea-9401-dbe251e2848e");

        /// <summary>
        /// Empty here; derived helpers hide it with their own UUID.
        /// </summary>
        public static readonly Guid UUID = Guid.Empty;
        public override DevicePluginDto DevicePlugin { get; }

        public override DeviceWatcher DeviceWatcher { get; set; }

        /// <summary>
        /// The passed DTO is changed in place: it is marked custom and stamped with this helper's
        /// protocol id before being kept.
        /// </summary>
        public GenericMqttPluginHelper(DevicePluginDto pluginSensorConfig)
        {
            pluginSensorConfig.IsCustom = true;
            pluginSensorConfig.ProtocolUuid = PROTOCOL_UUID;
            DevicePlugin = pluginSensorConfig;
        }

        public GenericMqttPluginHelper()
        {
        }
    }
}
