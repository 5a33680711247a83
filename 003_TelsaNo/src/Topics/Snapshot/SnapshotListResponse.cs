/*
 * Wraps a received snapshot-list message together with properties for buffer size, sensor id,
 * sample rate and a format string. The constructor stores only the message, so the other
 * properties keep their defaults.
 */
using MQTTnet;
using System;

namespace TelsaNo.Topics.Snapshot
{
    public class SnapshotListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/snap/list/rsp";
        public UInt32 BufferSize { get; set; }
        public UInt32 SensorId { get; set; }
        public UInt32 SampleRate { get; set; }

        public string PythonStructFormat { get; set; }
        public MqttApplicationMessage Message { get; set; }
        public void ParseMessagePayload()
        {
            throw new NotImplementedException("Dude, implement SnapshotListResponse.");
        }

        public SnapshotListResponse(MqttApplicationMessage msg) {
            this.Message = msg;
        }

    }

   

}
