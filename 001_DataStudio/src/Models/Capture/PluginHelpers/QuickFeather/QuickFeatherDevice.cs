/*
 * Adapts the generic MQTT device for QuickFeather boards by reusing the base constructor and
 * configuration; after the base setup runs, it caps the live sample rate when the first capture
 * source is named AD7476 and a serial configuration is selected.
 */
using System.Linq;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.DevicePlugin;
using DataStudio.Models.Capture.PluginHelpers.MqttDevice;

namespace DataStudio.Models.Capture.PluginHelpers.QuickFeather
{
    internal class QuickFeatherDevice : GenericMqttDevice
    {
        #region Public Constructors

        public QuickFeatherDevice(PluginSerialConfigurationDto pluginSerialConfig, string deviceName) :
            base(pluginSerialConfig, deviceName)
        {
        }

        #endregion Public Constructors

        #region Public Accessors

        /// <inheritdoc />
        public sealed override string DeviceName { get; set; }

        /// <inheritdoc />
        public override string DeviceId { get; set; }

        #endregion Public Accessors

        #region Public Methods

        public override void SetConfig(CaptureDeviceInfo captureDeviceConfig, bool showMessages = false)
        {
            // MQTT-SN capture
            // The default sample rate was too hight for AD7476 so set the max
            // sample rate for AD7476 only
            base.SetConfig(captureDeviceConfig, showMessages);
            // First() throws if CaptureSources is empty. This check runs after base.SetConfig, so
            // the cap replaces any rate the base configuration set.
            if (captureDeviceConfig.CaptureSources.First().Name == "AD7476" &&
                SelectedPluginSerialConfiguration != null)
            {
                SelectedPluginSerialConfiguration.MaxLiveSampleRate = 1001;
            }
        }
    }
    #endregion Public Methods
}
