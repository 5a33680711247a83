using System;
using System.Text;
using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Utilities
{
    /// <summary>
    /// A packet field that is either printable text or raw bytes.
    /// </summary>
    public class MqttsnStringByteConverter
    {
        readonly byte[] bytes;
        // null when the field holds raw bytes
        readonly string text;

        public MqttsnStringByteConverter() : this("")
        {
        }

        public MqttsnStringByteConverter(string s)
        {
            text = s;
            bytes = Encoding.ASCII.GetBytes(s);
        }

        public MqttsnStringByteConverter(byte[] b)
        {
            bytes = b;
        }

        public int Length => bytes.Length;

        /// <summary>
        /// The text itself, or the bytes in hex (e.g. "[01 ff]") when they are not printable.
        /// </summary>
        public string AsStringSafe => text ?? "[" + System.BitConverter.ToString(bytes).Replace('-', ' ').ToLowerInvariant() + "]";

        public void Encode(MqttsnRawPacket pkt)
        {
            pkt.WrBytes(bytes, 0, bytes.Length);
        }
    }
}
