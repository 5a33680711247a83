namespace MqttSnUdpBridge.Packet.Parsed
{
    // " Both the client and the GW can send a DISCONNECT message to
    //   announce that they are closing the connection. "
    internal class MqttsnDisconnect : MqttsnParsedMsg
    {
        // presence means length = 4.  Or connection will close. 
        public int Duration;
        // distinguish absence or zero.
        public bool DurationPresent;      

        // [len][type][duration]
        public MqttsnDisconnect(MqttsnRawPacket raw)
            : base(null, MqttsnMsgType.Disconnect)
        {
            Duration = 0;
            DurationPresent = false;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            // Only an empty body or exactly two bytes are accepted; any other remaining length
            // fails the decode.
            switch (RdGetRemainingLength())
            {
                case 0:
                    DurationPresent = false;
                    break;
                case 2:
                    DurationPresent = true;
                    Duration = Rd16();
                    break;
                default:
                    DecodeFail = true;
                    break;
            }
            DecodeEnd();
        }

        public void Encode()
        {
            int len;
            // Two bytes for length and type, plus two more when a duration is sent.
            len = 2;
            if (DurationPresent)
            {
                len = len + 2;
            }
            EncodeStart(len);
            if (DurationPresent)
            {
                Wr16(this.Duration);
            }

            EncodeEnd();
        }
    }
}
