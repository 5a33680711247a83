/*
 * Holds a PUBREL's message id. The body must be exactly the two id bytes, and a successful decode
 * appends the id in hex to the log text.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPubrel : MqttsnParsedMsg
    {
        public int MsgId;

        // [len][type][msgid]
        public MqttsnPubrel(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pubrel)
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
            // Read high byte first, e.g. 00 2A gives 42.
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
