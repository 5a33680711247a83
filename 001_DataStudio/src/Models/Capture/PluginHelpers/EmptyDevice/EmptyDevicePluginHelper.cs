/*
 * Describes a placeholder custom device plugin that has one default capture source with no sensors
 * and no default sample rate. The constructor does nothing, and DeviceWatcher is never assigned
 * here, so it stays null unless set from outside.
 */
using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using Windows.Devices.Enumeration;

namespace DataStudio.Models.Capture.PluginHelpers.EmptyDevice
{
    public sealed class EmptyDevicePluginHelper : CapturePluginHelper
    {
        public static readonly Guid UUID = new Guid("f671f42d-826e-4539-93b2-3e7962b6b97c");
        public static readonly Guid PROTOCOL_UUID = new Guid("9eaf2043-7511-4999-8ca2-0c006cdbbf6a");

        public override DeviceWatcher DeviceWatcher { get; set; }
        /// <summary>
        /// Expression-bodied, so each read builds a new descriptor; changes made to a returned
        /// instance are not kept.
        /// </summary>
        public override DevicePluginDto DevicePlugin => new DevicePluginDto
        {
            Uuid = UUID,
            ProtocolUuid = PROTOCOL_UUID,
            OldPluginName = "Custom",
            DeviceName = "N/A",
            DeviceManufacturer = "N/A",
            PluginDeveloper = "N/A",
            IsDefault = false,
            IsCustom = true,

            CaptureSources = new List<PluginCaptureSourceDto>()
            {
                new PluginCaptureSourceDto()
                {
                    Name = "N/A",
                    Part = "Default",
                    IsDefault = true,
                    DefaultSampleRate = null,

                    DevicePluginSensors = new List<DevicePluginSensorDto>() {
                    }
                }
            }
        };

        public EmptyDevicePluginHelper()
        {
        }
    }
}
