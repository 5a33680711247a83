/*
 * Reserved message type 19. After the header check, every remaining byte is skipped, so any body
 * decodes; nothing encodes this type.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnReserved19 : MqttsnParsedMsg
    {
        public MqttsnReserved19(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Reserved19)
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
