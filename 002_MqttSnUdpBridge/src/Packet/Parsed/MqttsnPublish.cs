/*
 * Holds a PUBLISH: a flags byte, a topic id, a message id and a data payload that takes every
 * remaining byte. Decoding fills the fields in wire order, then looks the topic up in the shared
 * table for the log text; encoding writes them back in the same order.
 */
using System;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPublish : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;

        // topic id (size 2)
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;

        // Message-id (size 2), to be copied in PUBACK if QoS level = 1; not relevant if QoS level = 0, contains any value
        public int MsgId;

        // Data (size x) 
        public MqttsnStringByteConverter Data;

        // [len][type][flags][topicid][msgid][data]
        public MqttsnPublish(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Publish)
        {
            Flags = new MqttsnFlags();
            TopicIdInPacket = 0;
            TopicIdDecoded = null;
            MsgId = 0;
            Data = new MqttsnStringByteConverter();
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket raw)
        {
            DecodeStart(raw);
            Flags.ByteValue = Rd8();
            TopicIdInPacket = Rd16();
            TopicIdDecoded = null;
            MsgId = Rd16();
            // RdString keeps the payload as text only when each byte is in 0x20 to 0x7E; otherwise
            // it keeps the raw bytes.
            Data = RdString(-1);
            DecodeEnd();
            if (DecodeOk)
            {
                DecodedText += Flags.ToString();
                this.DecodedText_AddMsgId(MsgId);

                // Unlike PUBACK decoding, topic id 0 is also looked up here.
                TopicIdDecoded = StaticTopicTable.TopicTable.FindById(TopicIdInPacket);
                this.DecodedText_AddTopicId(TopicIdInPacket, TopicIdDecoded);
            }
        }

        public void Encode()
        {
            // 7 = length, type, flags, two topic bytes and two message id bytes; 10 data bytes
            // give 17.
            EncodeStart(7 + Data.Length);
            Flags.Encode(this);
            Wr16(TopicIdInPacket);
            Wr16(MsgId);
            Data.Encode(this);
            EncodeEnd();
        }
    }
}
