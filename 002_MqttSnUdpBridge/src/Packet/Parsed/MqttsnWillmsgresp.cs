namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWillmsgresp : MqttsnParsedMsg
    {
        public int ReturnCode;

        // [len][type][rc]
        public MqttsnWillmsgresp(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Willmsgresp)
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
            // The return code joins the decoded text only when DecodeOk holds after DecodeEnd.
            if (DecodeOk)
            {
                DecodedText_AddReturnCode(ReturnCode);
            }
        }
    }
}
