namespace MqttSnUdpBridge.Packet.Parsed
{
    // [len][type][flags][msgid][topicname or topicid], decoded as SUBSCRIBE
    sealed internal class MqttsnUnsubscribe : MqttsnSubscribe
    {
        public MqttsnUnsubscribe(MqttsnRawPacket raw) : base(raw, MqttsnMsgType.Unsubscribe)
        {
        }
    }
}
