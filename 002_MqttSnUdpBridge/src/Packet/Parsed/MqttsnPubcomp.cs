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
            MsgId = Rd16();
            DecodeEnd();
            if (DecodeOk)
            {
                this.DecodedText_AddMsgId(MsgId);
            }
        }

        public void Encode()
        {
            // The declared length here is 3 while the body writes two bytes after length and type,
            // so the declared length and the bytes written do not agree.
            EncodeStart(3);
            Wr16(MsgId);
            EncodeEnd();
        }

    }
}
