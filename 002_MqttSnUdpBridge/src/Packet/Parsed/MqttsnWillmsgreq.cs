namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWillmsgreq : MqttsnParsedMsg
    {
        // no data
        public MqttsnWillmsgreq(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Willmsgreq)
        {
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            // Any body bytes make DecodeEnd fail, since nothing is read.
            DecodeStart(pkt);
            DecodeEnd();
        }
    }
}
