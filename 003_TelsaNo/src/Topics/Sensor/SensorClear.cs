/*
 * Describes the sensor-clear command: a fixed topic, no payload, at-least-once delivery and a
 * caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Sensor
{
    public class SensorClear : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/clr";
        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }
}
