using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    internal class MqttsnSubscribe : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public int MsgId;

        // topic name, or the topic id when the flags say it is predefined
        public MqttsnStringByteConverter TopicName;
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;

        // [len][type][flags][msgid][topicname or topicid]
        public MqttsnSubscribe(MqttsnRawPacket raw) : this(raw, MqttsnMsgType.Subscribe)
        {
        }

        // UNSUBSCRIBE has the same layout and passes its own type here.
        protected MqttsnSubscribe(MqttsnRawPacket raw, MqttsnMsgType t) : base(null, t)
        {
            Flags = new MqttsnFlags();
            MsgId = 0;
            TopicName = new MqttsnStringByteConverter();
            TopicIdInPacket = 0;
            TopicIdDecoded = null;
            if (raw != null)
            {
                // Decode is virtual and runs from this constructor, before any subclass
                // constructor body.
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            Flags.ByteValue = Rd8();
            MsgId = Rd16();
            // The low two bits of the flags give the topic id type, e.g. flags 0x22 gives 0x02.
            var predefined = (MqttsnFlagTopicIdType)(Flags.ByteValue & 0x03) == MqttsnFlagTopicIdType.Predefined;
            if (predefined)
            {
                // Only one of TopicIdInPacket and TopicName is read; the other keeps its
                // constructor default.
                TopicIdInPacket = Rd16();
            }
            else
            {
                TopicName = RdString(-1);
            }
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText += Flags.ToString();
                this.DecodedText_AddMsgId(MsgId);
                if (predefined)
                {
                    // The lookup runs only for predefined ids; for a topic name TopicIdDecoded
                    // stays null.
                    TopicIdDecoded = StaticTopicTable.TopicTable.FindById(TopicIdInPacket);
                    this.DecodedText_AddTopicId(TopicIdInPacket, TopicIdDecoded);
                }
                else
                {
                    DecodedText += " t:" + TopicName.AsStringSafe;
                }
            }
        }
    }
}
