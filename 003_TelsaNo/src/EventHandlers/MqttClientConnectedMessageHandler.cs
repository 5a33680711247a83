/*
 * Records each newly connected broker client. It logs the client ID through the optional InfoMsg
 * callback, then appends a ConnectedClient to the shared list that the disconnect and subscription
 * handlers later search.
 */
using MQTTnet.Server;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttClientConnectedMessageHandler : BrokerMessageHandler
    {
        public MqttClientConnectedMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config)
            : base (ref clientList, ref config)
        {

        }
        public Task HandleClientConnectedAsync(ClientConnectedEventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke("Client connected with ID " + eventArgs.ClientId);
            // Nothing checks for duplicates, so a client ID that connects again while still listed
            // adds a second entry.
            ReferenceList.Add(new ConnectedClient(eventArgs.ClientId));
            return Task.CompletedTask;
        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }
    }
}
