using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    internal class MqttsnWillmsg : MqttsnParsedMsg
    {
        public MqttsnStringByteConverter WillMsg;

        // [len][type][willmsg]
        public MqttsnWillmsg(MqttsnRawPacket raw) : this(raw, MqttsnMsgType.Willmsg)
        {
        }

        // WILLMSGUPD has the same layout and passes its own type here.
        protected MqttsnWillmsg(MqttsnRawPacket raw, MqttsnMsgType t) : base(null, t)
        {
            WillMsg = new MqttsnStringByteConverter();
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            // The will message is the whole body.
            WillMsg = RdString(-1);
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText += " m:" + WillMsg.AsStringSafe;
            }
        }
    }
}
