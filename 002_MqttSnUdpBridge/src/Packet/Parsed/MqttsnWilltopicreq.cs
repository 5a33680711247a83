namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWilltopicreq : MqttsnParsedMsg
    {
        // no data
        public MqttsnWilltopicreq(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Willtopicreq)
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
