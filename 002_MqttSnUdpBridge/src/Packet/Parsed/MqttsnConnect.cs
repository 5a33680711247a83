using System;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnConnect : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        // must be one
        public int ProtocolId;
        // keepalive
        public int Duration;
        // VARIABLE: spec has "maximum of 23 chars".  That's wrong.
        public MqttsnStringByteConverter ClientId;
       
        // [len][type][flag][pid][duration][cid]
        public MqttsnConnect(MqttsnRawPacket raw)
            : base(null, MqttsnMsgType.Connect)
        {
            this.Flags = new MqttsnFlags();
            this.ProtocolId = 0;
            this.Duration = 0;
            this.ClientId = new MqttsnStringByteConverter();
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            Flags.ByteValue = Rd8();
            ProtocolId = Rd8();
            Duration = Rd16();
            // The client id takes every remaining byte, so it must be the last field.
            ClientId = RdString(-1);
            DecodeEnd();

            if (DecodeOk)
            {
                DecodedText = "";
                DecodedText += this.Flags.ToString();
                DecodedText += String.Format(" p:0x{0}", ProtocolId.ToString("x2"));
                DecodedText += " d:" + Duration.ToString();
                DecodedText += " c:" + ClientId.AsStringSafe;
            }
        }

        public void Encode()
        {
            // Length 6 + id counts the prefix, type, flags, protocol id, two duration bytes and
            // the id bytes; the encode check in EncodeEnd fails if the sum differs from what is
            // written.
            EncodeStart(6 + ClientId.Length);
            Flags.Encode(this);
            Wr8(ProtocolId);
            Wr16(Duration);
            ClientId.Encode(this);
            EncodeEnd();
        }
    }
}
