namespace MqttSnUdpBridge.Packet.Parsed
{
    // [len][type][flags][willtopic], or [len][type] alone to delete the will, decoded as WILLTOPIC
    sealed internal class MqttsnWilltopicupd : MqttsnWilltopic
    {
        public MqttsnWilltopicupd(MqttsnRawPacket raw) : base(raw, MqttsnMsgType.Willtopicupd)
        {
        }
    }
}
