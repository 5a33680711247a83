/*
 * Reserved message type 11. Decoding checks the header and then skips every remaining byte, so any
 * body length is accepted; there is no encoder.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnReserved11 : MqttsnParsedMsg
    {
        public MqttsnReserved11(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Reserved11)
        {
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            RdSkip(RdGetRemainingLength());
            DecodeEnd();
        }
    }
}
