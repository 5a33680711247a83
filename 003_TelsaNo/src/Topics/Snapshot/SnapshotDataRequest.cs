/*
 * Requests snapshot samples. The payload is SensorId followed by NumberOfSamples, each a UInt32
 * converted with BigEndianConverter.
 */
using MQTTnet.Protocol;
using System;
using System.Collections.Generic;
using System.Text;

using MQTTnet;
using System.Linq;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.Snapshot
{
    public class SnapshotDataRequest: INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/snap/data/req";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;
        public UInt32 SensorId { get; set; }
        public UInt32 NumberOfSamples { get; set; }
        public byte[] PayloadBytes()
        {
            // The id is written before the sample count, so swapping the two AddRange calls
            // changes the payload layout.
            var payload = new List<byte>();
            payload.AddRange(BigEndianConverter.GetBytes(SensorId));
            payload.AddRange(BigEndianConverter.GetBytes(NumberOfSamples));
            return payload.ToArray();
        }
    }
}
