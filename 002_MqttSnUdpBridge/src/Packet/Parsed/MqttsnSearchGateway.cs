namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnSearchGateway : MqttsnParsedMsg
    {
        // Broadcast radius of the SEARCHGW message; set to 0
        // if the transparent mechanism is used to determine the
        // broadcast radius
        public int Radius;  

        public MqttsnSearchGateway(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Searchgw)
        {
            Radius = 0;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            Radius = Rd8();
            // The body must be exactly one radius byte.
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText = DecodedText + "radius: " + Radius.ToString();
            }
        }

        public void Encode()
        {
            // Total length 3: length, type, and radius.
            EncodeStart(3);
            Wr8(Radius);
            EncodeEnd();
        }
    }
}
