/*
 * Base for the broker event handlers: the constructor stores the shared connected-client list and
 * the configuration through abstract properties that each subclass overrides.
 */
using System.Collections.Generic;

namespace TelsaNo.EventHandlers
{
    public abstract class BrokerMessageHandler
    {
        public abstract List<ConnectedClient> ReferenceList { get; set; }
        public abstract NorleRioInterfaceConfig Config { get; set; }

        protected BrokerMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config)
        {
            ReferenceList = clientList;
            Config = config;
        }

    }


}
