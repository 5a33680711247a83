/*
 * Base plugin helper for MQTT-SN devices whose description comes either from a supplied DTO or
 * from a subclass override of DevicePlugin.
 */
using System;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.MqttDevice
{
    public class GenericMqttPluginHelper : CapturePluginHelper
    {
        public static readonly Guid PROTOCOL_UUID = new Guid("6f8bee3d-8f21-49ea-9401-dbe251e2848e");

        /// <summary>
        /// Plugin id of the generic MQTT-SN plugin itself, as earlier versions saved it.
        /// </summary>
        public static readonly Guid PLUGIN_UUID = new Guid("a4d7c2e9-5f13-4b8a-8c6e-2f9b1d07e465");

        public static readonly Guid UUID = Guid.Empty;
        public override DevicePluginDto DevicePlugin { get; }

        public override DeviceWatcher DeviceWatcher { get; set; }

        /// <summary>
        /// Mutates the caller's DTO, marking it custom and overwriting its ProtocolUuid, then keeps
        /// that same reference.
        /// </summary>
        public GenericMqttPluginHelper(DevicePluginDto pluginSensorConfig)
        {
            pluginSensorConfig.IsCustom = true;
            pluginSensorConfig.ProtocolUuid = PROTOCOL_UUID;
            DevicePlugin = pluginSensorConfig;
        }

        /// <summary>
        /// Leaves DevicePlugin null unless a subclass overrides it.
        /// </summary>
        public GenericMqttPluginHelper()
        {
        }
    }
}
