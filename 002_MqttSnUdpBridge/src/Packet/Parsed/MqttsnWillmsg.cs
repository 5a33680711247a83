using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWillmsg : MqttsnParsedMsg
    {
        public MqttsnStringByteConverter WillMsg;

        // [len][type][willmsg]
        public MqttsnWillmsg(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Willmsg)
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
