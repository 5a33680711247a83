namespace MqttSnUdpBridge.Packet.Parsed
{
    // " ... the ADVERTISE message is repeated periodically, with a 
    //   time interval TADV that can be configured...."
    internal sealed class MqttsnAdvertise : MqttsnParsedMsg
    {
        // ID of the gateway
        public int GwId;
        // The value of the (configurable) re-broadcast interval of the ADV message
        public int Duration;

        // [len][type][gwid][duration]
        public MqttsnAdvertise(MqttsnRawPacket raw)
            : base(null, MqttsnMsgType.Advertise)
        {
            GwId = 0;
            Duration = 0;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        /// <summary>
        /// Three body bytes: one gateway id byte, then a two-byte big-endian duration.
        /// </summary>
        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            GwId = Rd8();
            Duration = Rd16();
            DecodeEnd();
            if (DecodeOk)
            {
                // No separator is placed before "duration:", so the two values run together in the
                // log.
                DecodedText = DecodedText + "gwid: " + GwId.ToString() + "duration: " + Duration.ToString();
            }
        }

        public void Encode()
        {
            // Total length 5 = length byte, type byte, gwid, and two duration bytes.
            EncodeStart(5);
            Wr8(GwId);
            Wr16(Duration);
            EncodeEnd();
        }
    }
}
