/*
 * Describes the stop-collection command, which has no payload. It implements only
 * INorleRioOutputTopic and reports HasPayload as false, so it offers no PayloadBytes.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Collect
{
    public class CollectStop : INorleRioOutputTopic
    {
        public string PublishTopic { get { return "norlerio/collect/stop"; } }

        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return false; } }

        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
    }
}
