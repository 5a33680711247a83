/*
 * PINGRESP has no fields. Decoding only checks the header and that nothing follows it, and
 * encoding writes the two-byte length and type header.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPingresp : MqttsnParsedMsg 
    {
        // no data
        public MqttsnPingresp(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pingresp)
        {
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            DecodeEnd();
        }

        public void Encode()
        {
            EncodeStart( 2 );
            EncodeEnd();
        }
    }
}
