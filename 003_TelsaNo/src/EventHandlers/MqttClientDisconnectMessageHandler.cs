/*
 * When a client disconnects, removes its entry from the shared ConnectedClient list filled by the
 * connected handler, so later subscription lookups no longer find that client.
 */
using MQTTnet.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelsaNo.EventHandlers
{
    class MqttClientDisconnectMessageHandler : BrokerMessageHandler
    {
        /// <summary>
        /// Conditional("DEBUG") makes the compiler drop calls to this method unless the DEBUG
        /// symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void PrintDisconnect(ClientDisconnectedEventArgs eventArgs)
        {
            Config.InfoMsg?.Invoke(string.Format("Client disconnected with ID {0}, type {1}", eventArgs.ClientId, eventArgs.DisconnectType));
        }

        public Task HandleClientDisconnectedAsync(ClientDisconnectedEventArgs eventArgs)
        {
            // Looks entries up by ClientId and removes only the first match. An unknown ID leaves
            // the list unchanged, and an ID that was added twice keeps one entry.
            var search = ReferenceList.FirstOrDefault(r => r.ClientId.Equals(eventArgs.ClientId));

            if (search != null)
            {
                ReferenceList.Remove(search);
            }
            return Task.CompletedTask;
        }

        public MqttClientDisconnectMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config) 
            : base(ref clientList, ref config)
        {

        }

        public override List<ConnectedClient> ReferenceList { get; set; }
        public override NorleRioInterfaceConfig Config { get; set; }

    }
}
