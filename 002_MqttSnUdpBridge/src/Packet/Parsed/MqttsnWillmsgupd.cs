namespace MqttSnUdpBridge.Packet.Parsed
{
    // [len][type][willmsg], decoded as WILLMSG
    sealed internal class MqttsnWillmsgupd : MqttsnWillmsg
    {
        /// <summary>
        /// Only the message type passed to the base sets this apart from WILLMSG.
        /// </summary>
        public MqttsnWillmsgupd(MqttsnRawPacket raw) : base(raw, MqttsnMsgType.Willmsgupd)
        {
        }
    }
}
