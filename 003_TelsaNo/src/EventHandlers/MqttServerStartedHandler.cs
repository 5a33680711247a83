/*
 * Reports that the broker started by sending a fixed message to the configuration's InfoMsg
 * callback; nothing is sent when that callback is null.
 */
using MQTTnet;
using MQTTnet.Server;
using System;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttServerStartedHandler
    {
        private NorleRioInterfaceConfig Config;

        internal MqttServerStartedHandler(ref NorleRioInterfaceConfig config)
        {
            Config = config;
        }

        public Task HandleServerStartedAsync(EventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke("MQTT Broker Started");
            return Task.CompletedTask;
        }
    }
}
