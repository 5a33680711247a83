/*
 * Holds a PINGREQ whose optional client id is every byte after the header; a bare two-byte ping
 * decodes with an empty id.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPingreq : MqttsnParsedMsg
    {
        public MqttsnStringByteConverter ClientId;

        public MqttsnPingreq(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pingreq)
        {
            ClientId = new MqttsnStringByteConverter();
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            ClientId = RdString(-1);
            DecodeEnd();
        }

        public void Encode()
        {
            // 2 counts the length and type bytes that come before the id.
            EncodeStart(2 + ClientId.Length);
            ClientId.Encode(this);
            EncodeEnd();
        }
    }
}
