using System.Linq;


namespace MqttSnUdpBridge.Packet.Parsed
{
    // " The message can be used to transfer encapsulated messages, such as 
    //   for an MQTT-SN forwarder and a Wireless Node." -- from: [MQTT-SN],
    //   Part 3, Table 2
    internal class MqttsnEncapsualtedMsg : MqttsnParsedMsg
    {
        /// <summary>
        /// The constructor never decodes its argument, so the message carries no bytes or fields
        /// from the packet.
        /// </summary>
        public MqttsnEncapsualtedMsg(MqttsnRawPacket raw) : base(null, MqttsnMsgType.EncapsualtedMsg)
        {
        }
    }
}
