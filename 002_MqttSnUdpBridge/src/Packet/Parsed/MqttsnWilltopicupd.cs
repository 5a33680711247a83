using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWilltopicupd : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public MqttsnStringByteConverter WillTopic;

        // [len][type][flags][willtopic], or [len][type] alone to delete the will
        public MqttsnWilltopicupd(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Willtopicupd)
        {
            Flags = new MqttsnFlags();
            WillTopic = new MqttsnStringByteConverter();
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            if (RdGetRemainingLength() > 0)
            {
                Flags.ByteValue = Rd8();
                WillTopic = RdString(-1);
            }
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText += Flags.ToString() + " t:" + WillTopic.AsStringSafe;
            }
        }
    }
}
