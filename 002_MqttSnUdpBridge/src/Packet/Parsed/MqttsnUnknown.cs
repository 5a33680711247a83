namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>
    /// Any type code the decoder does not name; the base Decode skips its body.
    /// </summary>
    sealed internal class MqttsnUnknown : MqttsnParsedMsg
    {
        public MqttsnUnknown(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Unknown)
        {
            if (raw != null)
            {
                Decode(raw);
            }
        }
    }
}
