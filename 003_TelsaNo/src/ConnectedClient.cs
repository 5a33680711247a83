/*
 * Pairs a client id with a list of topic filters that starts empty; the list object can only be
 * replaced inside the class.
 */
using MQTTnet.Packets;
using System.Collections.Generic;

namespace TelsaNo
{
    public class ConnectedClient
    {
        public string ClientId { get; set; }
        public List<MqttTopicFilter> SubscribedTopics { get; private set; }

        public ConnectedClient(string clientId)
        {
            ClientId = clientId;
            SubscribedTopics = new List<MqttTopicFilter>();
        }
    }
}
