/*
 * Describes the command that enables collection for one sensor. The whole payload is SensorId as
 * produced by ArrayUtilities.BigEndianConverter, and the caller may set the response topic.
 */
using MQTTnet.Protocol;
using TelsaNo.Utilities;

namespace TelsaNo.Topics.Collect
{
    public class CollectSensorEnable : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/collect/sensor/enable"; } }

        public string ResponseTopic { get; set; }

        public bool HasPayload { get { return true; } }

        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public uint SensorId { get; set; }

        public byte[] PayloadBytes()
        {
            return ArrayUtilities.BigEndianConverter.GetBytes(SensorId);
        }
    }
}
