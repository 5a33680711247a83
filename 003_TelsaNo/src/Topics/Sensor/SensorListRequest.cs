/*
 * Describes the sensor list request: a fixed topic, no payload, at-least-once delivery and a
 * caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Sensor
{
    public class SensorListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/list/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
