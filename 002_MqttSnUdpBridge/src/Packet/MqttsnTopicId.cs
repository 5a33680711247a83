namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// A registered topic, found by the id the gateway gave it.
    /// </summary>
    public class MqttsnTopicId
    {
        public string Name;

        public MqttsnTopicId(string name)
        {
            Name = name;
        }
    }
}
