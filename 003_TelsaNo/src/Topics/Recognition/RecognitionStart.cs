/*
 * Describes the command that starts recognition: a fixed topic, no payload, at-least-once delivery
 * and a caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Recognition
{
    public class RecognitionStart : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/recog/start";
        public string ResponseTopic { get; set; }
        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
