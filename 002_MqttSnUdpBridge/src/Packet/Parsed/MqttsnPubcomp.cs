/*
 * Holds the message id of a PUBCOMP. Decoding requires exactly two bytes after the header and logs
 * the id as four hex digits.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    internal class MqttsnPubcomp : MqttsnParsedMsg
    {
        public int MsgId;

        // [len][type][msgid]
        public MqttsnPubcomp(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pubcomp)
        {
            MsgId = 0;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            // Rd16 reads the high byte first: 01 02 gives 0x0102 = 258.
            MsgId = Rd16();
            DecodeEnd();
            if (DecodeOk)
            {
                this.DecodedText_AddMsgId(MsgId);
            }
        }

        public void Encode()
        {
            // Total length 4: length, type, and two msgid bytes.
            EncodeStart(4);
            Wr16(MsgId);
            EncodeEnd();
        }

    }
}
