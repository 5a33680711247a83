using System;
using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Utilities
{
    /// <summary>
    /// The MQTT-SN flags byte: DUP (bit 7), QoS (bits 6-5), Retain (4), Will (3),
    /// CleanSession (2) and the topic id type (bits 1-0).
    /// </summary>
    public class MqttsnFlags
    {
        public int ByteValue { get; set; }

        public override string ToString()
        {
            return String.Format(" flags(0x{0:x2}{1}{2}{3}{4} qos{5} {6})", ByteValue,
                (ByteValue & 0x80) != 0 ? " dup" : "",
                (ByteValue & 0x10) != 0 ? " retain" : "",
                (ByteValue & 0x08) != 0 ? " will" : "",
                (ByteValue & 0x04) != 0 ? " clean" : "",
                (ByteValue >> 5) & 0x03,
                (MqttsnFlagTopicIdType)(ByteValue & 0x03));
        }

        public void Encode(MqttsnRawPacket pkt)
        {
            pkt.Wr8(ByteValue);
        }
    }
}
