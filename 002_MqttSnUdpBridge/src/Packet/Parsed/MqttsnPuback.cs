/*
 * Holds a PUBACK's topic id, message id and return code, read in wire order and requiring exactly
 * five body bytes. After a successful decode it looks the topic id up in the shared topic table to
 * add the topic's name to the log text.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnPuback : MqttsnParsedMsg
    {
        // topic id (size 2)
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;

        // Message-id (size 2): same as in the corresponding PUBLISH message
        public int MsgId;

        // Return code (size 1) 
        // Values: 0x00: Accepted 
        //         0x01: Rejected: congestion 
        //         0x02: Rejected: invalid topic ID 
        //         0x03: Rejected: not supported
        public int ReturnCode;

        // [len][type][tId][msgid][rc]
        public MqttsnPuback(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Puback)
        {
            TopicIdInPacket = 0;
            TopicIdDecoded = null;
            MsgId = 0;
            ReturnCode = 0;
            if (raw != null)
            {
                Decode(raw);
            }
        }

        public override void Decode(MqttsnRawPacket pkt)
        {
            DecodeStart(pkt);
            TopicIdInPacket = Rd16();
            // Reset so that a stale name is not kept when the lookup below is skipped.
            TopicIdDecoded = null;
            MsgId = Rd16();
            ReturnCode = Rd8();
            DecodeEnd();

            if (DecodeOk)
            {
                // Topic id 0 skips the lookup, so TopicIdDecoded stays null and only the hex id is
                // printed.
                if (TopicIdInPacket > 0)
                {
                    TopicIdDecoded = StaticTopicTable.TopicTable.FindById(TopicIdInPacket);
                }
                this.DecodedText_AddMsgId(MsgId);
                this.DecodedText_AddReturnCode(ReturnCode);
                this.DecodedText_AddTopicId(TopicIdInPacket, TopicIdDecoded);
            }
        }

        public void Encode()
        {
            // 7 = length, type, two topic bytes, two message id bytes and the return code.
            EncodeStart(7);
            Wr16(TopicIdInPacket);
            Wr16(MsgId);
            Wr8(ReturnCode);
            EncodeEnd();
        }
    }
}
