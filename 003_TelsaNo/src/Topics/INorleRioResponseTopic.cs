/*
 * Contract for inbound messages: hold the received message, then parse its payload.
 */
using MQTTnet;

namespace TelsaNo.Topics
{
    public interface INorleRioResponseTopic
    {
        MqttApplicationMessage Message { get; set; }
        void ParseMessagePayload();
    }
}
