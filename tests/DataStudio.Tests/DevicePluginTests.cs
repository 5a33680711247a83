using System;
using System.Collections.Generic;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice;
using DataStudio.Models.CaptureConfiguration;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests
{
    public class DevicePluginTests
    {
        /// <summary>
        /// A plugin as a .ssf file describes it, through the checks ParsePluginProperties runs that
        /// need no open project, into the catalogue entry SavePlugin adds for the simple-stream
        /// protocol, then chosen in the configuration wizard. The file itself cannot be read here:
        /// ParseSsfFile starts by logging, and reading DevicePluginDto from JSON reflects over its
        /// brush property; both need WPF.
        /// </summary>
        [Fact]
        public void PluginBecomesACatalogueEntry()
        {
            var plugin = new DevicePluginDto
            {
                Uuid = Guid.NewGuid(), DeviceName = "Test Board", IsLittleEndian = true,
                DeviceConnections = new List<PluginDeviceConnectionDto>
                {
                    new PluginDeviceConnectionDto { DisplayName = " USB ", Value = 1, PluginSerialConfiguration = new PluginSerialConfigurationDto() },
                    new PluginDeviceConnectionDto { DisplayName = "Wi-Fi", Value = 2 }
                },
                CaptureSources = new List<PluginCaptureSourceDto>
                {
                    new PluginCaptureSourceDto { Name = " Motion ", SampleRates = new List<int> { 100 }, DevicePluginSensors = new List<DevicePluginSensorDto> { new DevicePluginSensorDto { Type = "Accelerometer", ColumnCount = 1 } } }
                }
            };

            Assert.True(DevicePluginSupport.ParseCollectionMethods(plugin));
            Assert.True(DevicePluginSupport.ParseDeviceConnections(plugin));
            Assert.True(DevicePluginSupport.ParseCaptureSources(plugin));
            var entry = new GenericSimpleDevicePluginHelper(plugin).DevicePlugin;

            Assert.Equal((GenericSimpleDevicePluginHelper.PROTOCOL_UUID, true), (entry.ProtocolUuid, entry.IsCustom));
            Assert.Equal("live", Assert.Single(entry.CollectionMethods).Name);
            Assert.Equal("USB", entry.DeviceConnections[0].DisplayName);
            Assert.NotNull(entry.DeviceConnections[1].PluginWiFiConfiguration);
            Assert.Empty(entry.CaptureSources[0].DevicePluginSensors[0].Parameters);

            var model = new DevicePluginModel { SelectedDevicePlugin = entry };
            Assert.Equal(("Motion", 100), (model.SelectedSensorSource.Name, model.SelectedSampleRate));
        }
    }
}
