using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MQTTnet.Server;
using TelsaNo.EventHandlers;
using TelsaNo.Topics;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TelsaNo
{
    /// <summary>
    /// Implements a broker for the NorleRio topics
    /// 
    /// </summary>
    public class NorleRioBrokerManager
    {
        /// <summary>
        /// Created fresh on each successful launch call, and stays null until the first launch.
        /// </summary>
        private MqttServer mqttServer;

        private List<ConnectedClient> connectedClients;

        /// <summary>
        /// process messages that are received and parse correctly by the application
        /// </summary>
        private ParsedMessageHandler appParsedMessageHandler;

        public NorleRioInterfaceConfig ManagerConfig { get; set; }


        /// <summary>
        /// Clients that are currently connected to the broker
        /// </summary>
        public List<ConnectedClient> ClientList
        {
            get { return connectedClients; }
            set { connectedClients = value; }
        }


        /// <summary>
        /// Is the standard NorleRio Broker launched
        /// </summary>
        public bool BrokerIsLaunched { get; private set; }

        public NorleRioBrokerManager(NorleRioInterfaceConfig config)
        {
            this.BrokerIsLaunched = false;
            this.ClientList = new List<ConnectedClient>();

            ManagerConfig = config;
        }

        /// <summary>
        /// This constructor routes received broker messages to the application handler. Its gateway
        /// port is 1884, unlike the config default.
        /// </summary>
        public NorleRioBrokerManager(ParsedMessageHandler applicationHandler)
        {
            this.appParsedMessageHandler = applicationHandler;
            this.BrokerIsLaunched = false;
            this.ClientList = new List<ConnectedClient>();

            ManagerConfig = new NorleRioInterfaceConfig()
            {
                BrokerPort = 1883,
                GatewayPort = 1884,
                BrokerIpAddress = System.Net.IPAddress.Loopback,
                GatewayIpAddress = System.Net.IPAddress.Loopback,
            };
        }

        /// <summary>
        /// Returns false if the broker is already launched or if the port is in use. Only in the
        /// port case is ErrorMsg reported.
        /// </summary>
        public async Task<bool> LaunchMqttBroker()
        {


            if (BrokerIsLaunched)
            {
                return false;
            }
            
            var mqttFactory = new MqttServerFactory();


            // The same config instance is passed by ref to every handler, so later changes to
            // ManagerConfig's properties are seen by them.
            var norleRioBrokerConfig = ManagerConfig;

            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                // Listens on BrokerIpAddress only (loopback by default), with no IPv6 listener.
                .WithDefaultEndpointBoundIPAddress(norleRioBrokerConfig.BrokerIpAddress)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(norleRioBrokerConfig.BrokerPort)
                .WithoutEncryptedEndpoint()
                .WithPersistentSessions()
                .Build();
            mqttServer = mqttFactory.CreateMqttServer(options);

            mqttServer.InterceptingSubscriptionAsync += new MqttSubscriptionInterceptor(ref this.connectedClients, ref norleRioBrokerConfig).InterceptSubscriptionAsync;

            mqttServer.ClientConnectedAsync += new MqttClientConnectedMessageHandler(ref this.connectedClients, ref norleRioBrokerConfig).HandleClientConnectedAsync;

            mqttServer.StartedAsync += new MqttServerStartedHandler(ref norleRioBrokerConfig).HandleServerStartedAsync;

            mqttServer.StoppedAsync += new MqttServerStoppedHandler(ref norleRioBrokerConfig).HandleServerStoppedAsync;


            // Message the app about messages recieved by the broker; without an app handler there is
            // no one to tell, so none is installed.
            if (this.appParsedMessageHandler != null)
            {
                var rxHandler = new MqttApplicationMessageRxMessageHandler(this.appParsedMessageHandler);
                mqttServer.InterceptingPublishAsync += e => rxHandler.HandleApplicationMessageReceivedAsync(new MqttApplicationMessageReceivedEventArgs(e.ClientId, e.ApplicationMessage, new MqttPublishPacket(), null));
            }

            mqttServer.ClientDisconnectedAsync += new MqttClientDisconnectMessageHandler(ref this.connectedClients, ref norleRioBrokerConfig).HandleClientDisconnectedAsync;

            try
            {
                await mqttServer.StartAsync();
                this.BrokerIsLaunched = true;
            }
            catch (SocketException)
            {
                // A SocketException here is reported as a port conflict. BrokerIsLaunched stays
                // false, so the launch can be retried.
                norleRioBrokerConfig.ErrorMsg?.Invoke($"Port {this.ManagerConfig.BrokerPort} is being used by another process");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Safe to call before a launch, because a null server is skipped. The launched flag is
        /// always cleared.
        /// </summary>
        public async Task StopMqttBroker()
        {
            if (mqttServer != null)
            {
                await mqttServer.StopAsync();
            }

            this.BrokerIsLaunched = false;
        }

        public async Task LaunchMqttsnGateway()
        {
            await Task.CompletedTask;
        }

        public async Task StopMqttsnGateway()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Publish a message without expectation of a response using the topic as set in the message
        /// </summary>
        /// <param name="msg">Message to publish - must be an output type messaged and have its topic set</param>
        /// <returns></returns>
        public async Task PublishMessage(INorleRioOutputTopic msg)
        {
            var pubMsg = new MqttApplicationMessageBuilder();

            pubMsg.WithTopic(msg.PublishTopic);
            pubMsg.WithResponseTopic(msg.ResponseTopic);
            pubMsg.WithQualityOfServiceLevel(msg.QoS);

            if (msg.HasPayload)
            {
                pubMsg.WithPayload((msg as INorleRioOutputWithPayloadTopic).PayloadBytes());
            }

            // Throws if the broker has never been launched, because mqttServer is still null.
            await mqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(pubMsg.Build()));
        }

        /// <summary>
        /// Indicates if any connected clients exists
        /// </summary>
        public bool BrokerHasConectedClients
        {
            get
            {
                return (this.ClientList.Count > 0);
            }
        }
    }
}
