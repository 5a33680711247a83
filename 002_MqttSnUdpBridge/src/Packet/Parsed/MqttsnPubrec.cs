namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPubrec : MqttsnParsedMsg
    {
        public int MsgId;

        // [len][type][msgid]
        public MqttsnPubrec(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pubrec)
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
