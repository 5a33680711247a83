/*
 * Reserved message type 3. Only the header is validated and the rest of the body is skipped, so
 * any length passes; there is no encoder.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnReserved3 : MqttsnParsedMsg
    {
        public MqttsnReserved3(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Reserved3)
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
