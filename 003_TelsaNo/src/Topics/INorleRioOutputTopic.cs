/*
 * Contract for outgoing commands: publish topic, response topic, QoS and a HasPayload flag. The
 * derived interface adds the payload bytes.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics
{
    public interface INorleRioOutputTopic
    {
        string PublishTopic { get; }
        string ResponseTopic { get; }
        bool HasPayload { get; }
        MqttQualityOfServiceLevel QoS { get; }
    }

    public interface INorleRioOutputWithPayloadTopic : INorleRioOutputTopic
    {
        byte[] PayloadBytes();
    }
}
