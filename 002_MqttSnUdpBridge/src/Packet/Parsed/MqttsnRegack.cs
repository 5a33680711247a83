/*
 * Holds a REGACK: topic id, message id and return code in wire order, exactly five body bytes. A
 * successful decode hands the ack to the shared topic table and then resolves the topic id to a
 * name for the log text. Encoding writes the same fields into a seven-byte packet.
 */
namespace MqttSnUdpBridge.Packet.Parsed
{
    public sealed class MqttsnRegack : MqttsnParsedMsg
    {
        // Topic id (size 2)
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;

        // must be unique for binding and request-response
        public int MsgId;

        // ReturnCode (size 1) 
        // 0x00: Accepted 
        // 0x01: Rejected: congestion 
        // 0x02: Rejected: invalid topic ID 
        // 0x03: Rejected: not supported
        public int ReturnCode;

        // [len][type][tid][msgid][rc]
        public MqttsnRegack(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Regack)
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

        public override void Decode(MqttsnRawPacket raw)
        {
            DecodeStart(raw);

            TopicIdInPacket = Rd16();
            TopicIdDecoded = null;
            MsgId = Rd16();
            ReturnCode = Rd8();

            DecodeEnd();
            if (DecodeOk)
            {
                // Only a fully decoded ack reaches the table, and it reaches it before the lookup
                // below.
                StaticTopicTable.TopicTable.StepRegisterAck(this);
                // Id 0 skips the lookup, leaving TopicIdDecoded null so only the hex id is logged.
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
            EncodeStart(7);
            Wr16(TopicIdInPacket);
            Wr16(MsgId);
            Wr8(ReturnCode);
            EncodeEnd();
        }
    }
}
