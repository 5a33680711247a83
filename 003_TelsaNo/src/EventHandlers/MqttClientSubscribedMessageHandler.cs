/*
 * When a client subscribes, adds the topic filter to that client's SubscribedTopics in the shared
 * ConnectedClient list, then logs the subscription through InfoMsg.
 */
using MQTTnet.Server;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttClientSubscribedMessageHandler : BrokerMessageHandler
    {
        public Task HandleClientSubscribedTopicAsync(ClientSubscribedTopicEventArgs eventArgs)
        {
            var searchClientTopic = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(eventArgs.ClientId));

            if (searchClientTopic != null)
            {
                // Duplicates are judged by topic string alone. Resubscribing to "a/b" with a
                // different QoS keeps the filter stored first and returns before logging.
                if (searchClientTopic.SubscribedTopics.Select(t => t.Topic).Contains(eventArgs.TopicFilter.Topic))
                    return Task.CompletedTask;

                searchClientTopic.SubscribedTopics.Add(eventArgs.TopicFilter);
            }

            // This line also runs when the client is not in the list, so the subscription is
            // logged but not stored.
            Config.InfoMsg?.Invoke("Topic subscribed client " + eventArgs.ClientId + " Topic Name " + eventArgs.TopicFilter.Topic);

            return Task.CompletedTask;
        }

        public MqttClientSubscribedMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config)
            : base(ref clientList, ref config)
        {
        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
