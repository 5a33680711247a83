/*
 * Holds a CONNACK's return code. Decoding reads one byte after the header and requires nothing to
 * follow it, and encoding builds the packet from the field.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnConnAck : MqttsnParsedMsg
    {
        public int ReturnCode;

        // [len][type][rc]
        public MqttsnConnAck(MqttsnRawPacket raw)
            : base(null, MqttsnMsgType.Connack)
        {
            ReturnCode = 0;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            ReturnCode = Rd8();
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText_AddReturnCode(ReturnCode);
            }
        }

        public void Encode()
        {
            // 3 = length byte, type byte and return code; any other count of written bytes makes
            // EncodeEnd throw.
            EncodeStart(3);
            Wr8(ReturnCode);
            EncodeEnd();
        }
    }
}
