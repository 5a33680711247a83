using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnSuback : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;
        // same as in the SUBSCRIBE
        public int MsgId;
        public int ReturnCode;

        // [len][type][flags][topicid][msgid][rc]
        public MqttsnSuback(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Suback)
        {
            Flags = new MqttsnFlags();
            TopicIdInPacket = 0;
            TopicIdDecoded = null;
            MsgId = 0;
            ReturnCode = 0;
            // A null packet leaves all fields zeroed, for building a message to send.
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            // Reads follow the wire order [flags][topicid][msgid][rc]; reordering them shifts
            // every field.
            DecodeStart(pkt);
            Flags.ByteValue = Rd8();
            TopicIdInPacket = Rd16();
            MsgId = Rd16();
            ReturnCode = Rd8();
            DecodeEnd();
            // On a failed decode TopicIdDecoded stays null and no text is added.
            if (DecodeOk)
            {
                // A wildcard subscription is acked with topic id 0, which is not looked up.
                if (TopicIdInPacket > 0)
                {
                    TopicIdDecoded = StaticTopicTable.TopicTable.FindById(TopicIdInPacket);
                }
                DecodedText += Flags.ToString();
                this.DecodedText_AddMsgId(MsgId);
                this.DecodedText_AddReturnCode(ReturnCode);
                // TopicIdDecoded is still null here for topic id 0.
                this.DecodedText_AddTopicId(TopicIdInPacket, TopicIdDecoded);
            }
        }
    }
}
