/*
 * Describes the sensor-done command: a fixed topic, no payload, at-least-once delivery and a
 * caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Sensor
{
    public class SensorDone: INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/sensor/done";
        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

    }
}
