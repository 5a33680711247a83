using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    internal class MqttsnWilltopic : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public MqttsnStringByteConverter WillTopic;

        // [len][type][flags][willtopic], or [len][type] alone to delete the will
        public MqttsnWilltopic(MqttsnRawPacket raw) : this(raw, MqttsnMsgType.Willtopic)
        {
        }

        // WILLTOPICUPD has the same layout and passes its own type here.
        protected MqttsnWilltopic(MqttsnRawPacket raw, MqttsnMsgType t) : base(null, t)
        {
            // Both fields exist before Decode runs, so a body-less WILLTOPIC still leaves them
            // non-null for the decoded text below.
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
            // An empty body means the will is deleted: nothing is read, and Flags and WillTopic
            // keep their empty defaults.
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
