using System;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet;
using TelsaNo.EventHandlers;
using TelsaNo.Topics;
using TelsaNo.Topics.Storage;
using TelsaNo.Topics.System;
using TelsaNo.Utilities;

namespace TelsaNo
{
    /// <summary>
    /// Wraps one MQTTnet client that connects to the broker, subscribes to every reply topic and
    /// publishes requests.
    /// </summary>
    public class MqttClientConnection
    {
        public ParsedMessageHandler MessageHandler { get; set; }
        public DisconnectedHandler DisconnectHandler { get; set; }
        public IMqttClient Client { get; private set; }

        /// <summary>
        /// ConnectClientToBroker uses its BrokerIpAddress and BrokerPort (loopback and 1883 by default).
        /// </summary>
        public NorleRioInterfaceConfig Config { get; set; } = new NorleRioInterfaceConfig();

        public MqttClientConnection(ParsedMessageHandler handler)
        {
            var factory = new MqttClientFactory();

            this.Client = factory.CreateMqttClient();
            this.MessageHandler = handler;
        }


        /// <summary>
        /// Returns false only when the connect result is not Success. Exceptions from ConnectAsync
        /// or SubscribeAsync reach the caller.
        /// </summary>
        public async Task<bool> ConnectClientToBroker(string clientId)
        {
            var options = new MqttClientOptionsBuilder()
                .WithClientId(clientId)
                .WithTcpServer(Config.BrokerIpAddress.ToString(), Config.BrokerPort)
                .WithCleanSession()
                .Build();

            // Handlers are attached before ConnectAsync so that replies arriving right after the
            // subscribe are not missed.
            Client.ConnectedAsync += ClientConnectedHandler;

            // Make sure the parsed message is added to the packet
            Client.ApplicationMessageReceivedAsync += new MqttApplicationMessageRxMessageHandler(MessageHandler).HandleApplicationMessageReceivedAsync;
            
            Client.DisconnectedAsync += ClientDisconnectedHandler;

            var response = await Client.ConnectAsync(options);
            if (response.ResultCode != MqttClientConnectResultCode.Success)
            {
                return false;
            }

            // One filter is built for each entry in SupportedResponseTopics, and all of them are
            // subscribed in a single call.
            var topics = ResponseTopics.SupportedResponseTopics.Select(expectedTopic => new MqttTopicFilterBuilder().WithTopic(expectedTopic).Build()).ToArray();

            await Client.SubscribeAsync(new MqttClientSubscribeOptions { TopicFilters = topics.ToList() });

            return true;
        }

        /// <summary>
        /// Returns false both when the reason code is not Success and when publishing throws, so
        /// callers cannot tell the two apart.
        /// </summary>
        public async Task<bool> PublishMessage(INorleRioOutputTopic msgOut)
        {
            var pubMsg = new MqttApplicationMessageBuilder();

            pubMsg.WithTopic(msgOut.PublishTopic);
            pubMsg.WithQualityOfServiceLevel(msgOut.QoS);
            if (msgOut.HasPayload)
            {
                // This cast assumes that any topic with HasPayload true also implements
                // INorleRioOutputWithPayloadTopic. If it does not, the null result throws here,
                // outside the try.
                pubMsg.WithPayload((msgOut as INorleRioOutputWithPayloadTopic).PayloadBytes());
            }


            try
            {
                var res = await Client.PublishAsync(pubMsg.Build());
                return (res.ReasonCode == MqttClientPublishReasonCode.Success);
            }
            catch (Exception)
            {
                return false;
            }



        }

        /// <summary>
        /// Waits only after a successful publish. The delay gives the device time to reply before
        /// the caller continues.
        /// </summary>
        public async Task<bool> PublishMessageWithWait(INorleRioOutputTopic msgOut, int delayMilliseconds)
        {
            var published = await PublishMessage(msgOut);
            if (!published)
            {
                return false;
            }

            await Task.Delay(delayMilliseconds);

            return true;
        }

        private Task ClientDisconnectedHandler(MqttClientDisconnectedEventArgs obj)
        {
            return DisconnectHandler?.Invoke() ?? Task.CompletedTask;
        }

        private Task ClientConnectedHandler(MqttClientConnectedEventArgs obj)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This changes a static setting, so it affects every connection and parser in the process.
        /// </summary>
        public void SetSensorsEndian(bool isLittleEndian)
        {
            ArrayUtilities.SensorsLittleEndian = isLittleEndian;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Disconnect errors are not reported.
        /// </summary>
        public async void Disconnect()
        {
            try
            {
                if ((Client != null) && (Client.IsConnected))
                {
                    try
                    {
                        await Client.DisconnectAsync();
                    }
                    catch (OperationCanceledException)
                    {
                       //the cancel task can disconnect before this is called.  Since we want to disconnect anyway we can ignore this exception
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                //the cancel task can disconnect before this is called.  Since we want to disconnect anyway we can ignore this exception
            }
            catch (Exception)
            {
                //other disconnect errors are not reported to the caller
            }
        }
    }
}
