/*
 * Describes the command that stops result publishing: a fixed topic, no payload, at-least-once
 * delivery and a caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Results
{
    public class ResultClassStop : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/result/class/stop";
        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
