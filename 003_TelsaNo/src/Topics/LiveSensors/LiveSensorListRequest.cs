/*
 * Describes the outgoing live-sensor list request: a fixed publish topic, no payload,
 * at-least-once delivery and a ResponseTopic set by the caller.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/live/sensor/list/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

    }
}
