/*
 * Describes the command that starts a collection, tagged by a Guid passed to the constructor and
 * sent as the payload.
 */
using MQTTnet.Protocol;
using System;

namespace TelsaNo.Topics.Collect
{
    public class CollectStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/collect/start"; } }

        public string ResponseTopic { get; set; }
        public bool HasPayload { get { return true; } }

        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
        public Guid CollectionId { get; set; }

        public byte[] PayloadBytes()
        {
            // The payload is the 16 bytes of Guid.ToByteArray, whose first three fields are
            // little-endian: 00112233-4455-6677-8899-aabbccddeeff becomes 33 22 11 00 55 44 77 66
            // 88 99 AA BB CC DD EE FF.
            return CollectionId.ToByteArray();
        }

        public CollectStart(Guid recordingGuid)
        {
            CollectionId = recordingGuid;
        }
    }
}
