/*
 * Reports that a client unsubscribed from a topic by writing the client ID and filter to the
 * console instead of through InfoMsg. The client's stored SubscribedTopics in the shared list are
 * not changed by this handler.
 */
using MQTTnet.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttClientUnsubscribedMessageHandler : BrokerMessageHandler
    {
        public Task HandleClientUnsubscribedTopicAsync(ClientUnsubscribedTopicEventArgs eventArgs)
        {
            var searchClientTopic = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(eventArgs.ClientId));
            Console.WriteLine("Topic UNsubscribed client " + eventArgs.ClientId+ " filter " + eventArgs.TopicFilter);
            return Task.CompletedTask;
        }

        public MqttClientUnsubscribedMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config) 
            :base (ref clientList, ref config)
        {

        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
