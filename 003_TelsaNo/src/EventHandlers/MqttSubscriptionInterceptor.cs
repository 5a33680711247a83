/*
 * Watches subscription requests as they pass through the broker and copies accepted filters into
 * the matching client's SubscribedTopics in the shared ConnectedClient list. It only reads the
 * ProcessSubscription and CloseConnection flags and never sets them, so the broker's decision
 * about each request stays as it arrived. Its accept path repeats the subscribed-topic handler's
 * dedupe-by-topic logic, so when both handlers are registered they write to the same list.
 */
using MQTTnet;
using MQTTnet.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    public class MqttSubscriptionInterceptor : BrokerMessageHandler
    {
        public MqttSubscriptionInterceptor(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config)
            :base (ref clientList, ref config)
        {

        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }

        public Task InterceptSubscriptionAsync(InterceptingSubscriptionEventArgs context)
        {
            // ProcessSubscription is checked first, so a request flagged both to process and to
            // close takes this branch. A topic string already stored returns before logging, and
            // an unknown client is logged but not stored. Output goes to the console.
            if (context.ProcessSubscription)
            {
                var searchClientTopic = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(context.ClientId));

                if (searchClientTopic != null)
                {
                    if (searchClientTopic.SubscribedTopics.Select(t => t.Topic).Contains(context.TopicFilter.Topic))
                        return Task.CompletedTask;

                    searchClientTopic.SubscribedTopics.Add(context.TopicFilter);
                }
                Console.WriteLine("Topic subscribed client " + context.ClientId + " Topic Name " + context.TopicFilter.Topic);
                return Task.CompletedTask;
            }

            if (context.CloseConnection)
            {
                var searchClientTopic = ReferenceList.FirstOrDefault(c => c.ClientId.Equals(context.ClientId));

                if (searchClientTopic != null)
                {
                    if (searchClientTopic.SubscribedTopics.Select(t => t.Topic).Contains(context.TopicFilter.Topic))
                        return Task.CompletedTask;;

                    searchClientTopic.SubscribedTopics.Remove(context.TopicFilter);
                }
                Console.WriteLine("Topic subscribed client " + context.ClientId + " Topic Name " + context.TopicFilter.Topic);
                return Task.CompletedTask;
            }

            // When neither flag is set, nothing is recorded or logged.
            return Task.CompletedTask;
        }
    }
}
