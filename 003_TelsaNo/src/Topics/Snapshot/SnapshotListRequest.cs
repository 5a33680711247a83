/*
 * Describes the snapshot list request: a fixed topic, no payload, at-least-once delivery and a
 * caller-set response topic.
 */
using MQTTnet.Protocol;

namespace TelsaNo.Topics.Snapshot
{
    public class SnapshotListRequest : INorleRioOutputTopic
    {
        public string PublishTopic => "norlerio/snap/list/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => false;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
    }




}
