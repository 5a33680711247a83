/*
 * Describes the stop-live-streaming command: a fixed topic, no payload, no response topic and
 * at-least-once delivery.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorStop:INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/live/stop";
        public string ResponseTopic => null;
        public bool HasPayload => false;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    
    }

   
}
