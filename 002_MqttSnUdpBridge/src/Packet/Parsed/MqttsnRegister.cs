/*
 * Holds a REGISTER: a topic id, a message id and a topic name that takes all remaining bytes. A
 * successful decode passes the message to the shared topic table's Step_REGISTER before building
 * the log text. Encoding writes the fields in the same order.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    public sealed class MqttsnRegister : MqttsnParsedMsg
    {
        // only used in the ack
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;

        // must be unique for binding and request-response
        public int MsgId;

        // topic name
        public MqttsnStringByteConverter TopicName;

        // [len][type][tid][msgid][topicname]
        public MqttsnRegister(MqttsnRawPacket pkt) : base(null, MqttsnMsgType.Register)
        {
            TopicIdInPacket = 0;
            TopicIdDecoded  = null;
            MsgId = 0;
            TopicName = new MqttsnStringByteConverter();
            if (pkt != null)
            {
                Decode(pkt);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);

            TopicIdInPacket = Rd16();
            // Reset here; only Step_REGISTER, which receives this object, runs before the field is
            // printed.
            TopicIdDecoded = null;
            MsgId = Rd16();
            TopicName = RdString(-1);

            DecodeEnd();
            if (!DecodeOk)
            {
                return;
            }

            StaticTopicTable.TopicTable.Step_REGISTER(this);

            this.DecodedText_AddMsgId(MsgId);
            this.DecodedText_AddTopicId(TopicIdInPacket, TopicIdDecoded);
        }

        public void Encode()
        {
            // 6 = length, type, two topic id bytes and two message id bytes; a 10-byte name gives
            // 16.
            EncodeStart(6 + TopicName.Length);
            Wr16(TopicIdInPacket);
            Wr16(MsgId);
            TopicName.Encode(this);
            EncodeEnd();
        }
    }
}
