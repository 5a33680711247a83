/*
 * Reports that the broker stopped by sending a fixed message to the configuration's InfoMsg
 * callback; nothing is sent when that callback is null.
 */
using MQTTnet;
using MQTTnet.Server;
using System;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttServerStoppedHandler
    {
        private NorleRioInterfaceConfig Config;

        public MqttServerStoppedHandler(ref NorleRioInterfaceConfig config)
        {
            Config = config;
        }

        public Task HandleServerStoppedAsync(EventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke("MQTT Broker Stopped");
            return Task.CompletedTask;
        }
    }
}
