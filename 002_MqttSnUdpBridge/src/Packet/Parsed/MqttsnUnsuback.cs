namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnUnsuback : MqttsnParsedMsg
    {
        public int MsgId;

        // [len][type][msgid]
        public MqttsnUnsuback(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Unsuback)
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
            // The message id joins the decoded text only when DecodeOk holds after DecodeEnd, so a
            // malformed packet adds nothing.
            if (DecodeOk)
            {
                this.DecodedText_AddMsgId(MsgId);
            }
        }
    }
}
