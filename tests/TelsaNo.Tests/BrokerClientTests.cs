/*
 * Starts a real MQTT broker from NorleRioBrokerManager on loopback and talks to it through two
 * clients: the app's MqttClientConnection and a bare MQTTnet client, subscribed to every
 * "norlerio/" topic, that plays the device. Launch picks a free port and starts the broker; App
 * and Device then connect to the same config. Each test awaits TaskCompletionSource objects
 * completed from message callbacks, bounded by Wait, and in finally disposes the app client and
 * stops the broker. The tests cover messages in both directions, parsing of device replies,
 * refused launches, and publishing with no broker.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using TelsaNo.Topics.Collect;
using TelsaNo.Topics.LiveSensors;
using TelsaNo.Topics.Results;
using TelsaNo.Topics.System;
using Xunit;

namespace TelsaNo.Tests
{
    /// <summary>
    /// The broker manager of 003 on a free loopback port, the app's MqttClientConnection, and a plain
    /// MQTTnet client standing in for the device.
    /// </summary>
    public class BrokerClientTests
    {
        /// <summary>
        /// Upper bound on each awaited callback, so a lost message fails the test instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private static async Task<NorleRioBrokerManager> Launch(NorleRioBrokerManager broker)
        {
            // Port 0 makes the OS pick a free port on the broker's address; the port is read into
            // the config and the listener released before the broker binds it.
            var listener = new TcpListener(broker.ManagerConfig.BrokerIpAddress, 0);
            listener.Start();
            broker.ManagerConfig.BrokerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // LaunchMqttBroker reports success as a bool, so a failed start fails the test here at
            // setup.
            Assert.True(await broker.LaunchMqttBroker());
            return broker;
        }

        private static async Task<MqttClientConnection> App(NorleRioInterfaceConfig config, ParsedMessageHandler handler)
        {
            var app = new MqttClientConnection(handler) { Config = config };
            // "app" is the client id the first test looks up in the broker's client list.
            Assert.True(await app.ConnectClientToBroker("app"));
            return app;
        }

        private static async Task<IMqttClient> Device(NorleRioInterfaceConfig config, Action<string, byte[]> received)
        {
            var device = new MqttClientFactory().CreateMqttClient();
            // The handler is attached before the subscribe, so every message the subscription
            // delivers reaches received; Payload is copied out with ToArray.
            device.ApplicationMessageReceivedAsync += e =>
            {
                received(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray());
                return Task.CompletedTask;
            };
            await device.ConnectAsync(new MqttClientOptionsBuilder()
                .WithTcpServer(config.BrokerIpAddress.ToString(), config.BrokerPort).WithClientId("device").Build());
            // The wildcard makes the device see every topic under "norlerio/", including the
            // requests the app publishes.
            await device.SubscribeAsync("norlerio/#", MqttQualityOfServiceLevel.AtLeastOnce);
            return device;
        }

        [Fact]
        public async Task ClientRequestReachesDeviceWithPayload()
        {
            var broker = await Launch(new NorleRioBrokerManager(new NorleRioInterfaceConfig()));
            // TrySetResult keeps only the first message; later ones are ignored.
            var got = new TaskCompletionSource<(string, byte[])>();
            using var device = await Device(broker.ManagerConfig, (t, p) => got.TrySetResult((t, p)));
            var reply = new TaskCompletionSource<object>();
            var app = await App(broker.ManagerConfig, (t, m) => { reply.TrySetResult(m); return Task.CompletedTask; });
            try
            {
                Assert.True(await app.PublishMessage(new ResultClassStart(ResultDataType.ResultsWithFeatures)));

                var (topic, payload) = await got.Task.WaitAsync(Wait);
                Assert.Equal("norlerio/result/class/start", topic);
                // The exact serialized request as the device receives it.
                Assert.Equal(new byte[] { 0, 2 }, payload);
                // After connecting, the broker's client list shows the app subscribed to the
                // status response topic.
                Assert.Contains(broker.ClientList, c => c.ClientId == "app" && c.SubscribedTopics.Any(f => f.Topic == SystemStatusResponse.Topic));

                // A broker built without an app handler still relays the device's reply.
                await device.PublishStringAsync(SystemVersionResponse.Topic, "1.0");
                // The device publishes the plain string "1.0", and the app's handler receives it
                // parsed into a SystemVersionResponse.
                Assert.Equal("1.0", Assert.IsType<SystemVersionResponse>(await reply.Task.WaitAsync(Wait)).SystemVersionString);

                // The broker's own publish keeps the message's at-least-once QoS.
                var qos = new TaskCompletionSource<MqttQualityOfServiceLevel>();
                // A second device handler; both run for each message, and only the CollectStop
                // topic completes qos.
                device.ApplicationMessageReceivedAsync += e =>
                {
                    if (e.ApplicationMessage.Topic == new CollectStop().PublishTopic) qos.TrySetResult(e.ApplicationMessage.QualityOfServiceLevel);
                    return Task.CompletedTask;
                };
                // Published by the broker itself, not through the app client.
                await broker.PublishMessage(new CollectStop());
                Assert.Equal(MqttQualityOfServiceLevel.AtLeastOnce, await qos.Task.WaitAsync(Wait));
            }
            finally
            {
                // Only the broker has a stop call; the app client is disposed directly.
                app.Client.Dispose();
                await broker.StopMqttBroker();
            }
        }

        [Fact]
        public async Task DeviceRepliesAreParsedForAppAndBroker()
        {
            // Each dictionary keeps the last parsed message per topic, one for each side; the
            // concurrent type suits writes from the MQTT callbacks.
            var atBroker = new ConcurrentDictionary<string, object>();
            var atApp = new ConcurrentDictionary<string, object>();
            var allThree = new TaskCompletionSource();
            // This broker is built with a handler, so it parses device replies as well as relaying
            // them.
            var broker = await Launch(new NorleRioBrokerManager((t, m) => { atBroker[t] = m; return Task.CompletedTask; }));
            using var device = await Device(broker.ManagerConfig, (t, p) => { });
            var app = await App(broker.ManagerConfig, (t, m) =>
            {
                atApp[t] = m;
                // The count reaches 3 only with three distinct topics, one for each reply
                // published below; a repeated topic only overwrites its entry.
                if (atApp.Count == 3) allThree.TrySetResult();
                return Task.CompletedTask;
            });
            try
            {
                // bytes saved 1000, status bits recording|live, rx 5, tx 6, live overrun 7, fs overrun 0, sticky 9, errors 0
                await device.PublishBinaryAsync(SystemStatusResponse.Topic, new byte[] { 0, 0, 3, 232, 0, 0, 0, 3, 0, 5, 0, 6, 0, 7, 0, 0, 9, 0 });
                // The assertions below give the values these payloads must parse to.
                await device.PublishBinaryAsync(LiveSensorListResponse.Topic, new byte[] { 0, 0, 0, 1, 0, 0, 0, 100, 0, 0, 0, 2, 0, 0, 0, 50 });
                await device.PublishBinaryAsync(LiveSensorDataIn.Topic, new byte[] { 0, 0, 0, 1, 7, 1, 0, 2, 0 });
                // Only the app side is awaited before the asserts.
                await allThree.Task.WaitAsync(Wait);

                var status = Assert.IsType<SystemStatusResponse>(atApp[SystemStatusResponse.Topic]);
                Assert.Equal(new long[] { 1000, 5, 6, 7, 0, 9, 0 }, new long[] { status.StorageBytesSaved, status.CommProtocolRxPackets,
                    status.CommProtocolTxPackets, status.LiveOverrunCount, status.FileSystemOverrunCount, status.StickyErrNo, status.ErrorCounter });
                // The four flags come from the status bits, in the order listed.
                Assert.Equal(new[] { true, true, false, false }, new[] { status.IsRecording, status.LiveStreamActive, status.LiveStreamRecognitionActive, status.AnyError });

                var list = Assert.IsType<LiveSensorListResponse>(atApp[LiveSensorListResponse.Topic]);
                // Sensors come back as (id, rate) pairs in payload order.
                Assert.Equal(new[] { (1u, 100u), (2u, 50u) }, list.SensorList.Select(s => (s.SensorId, s.RateHz)));

                // Samples are little-endian by default, without SetSensorsEndian being called.
                var data = Assert.IsType<LiveSensorDataIn>(atApp[LiveSensorDataIn.Topic]);
                Assert.Equal((1u, (byte)7), (data.SensorId, data.PacketSequenceNum));
                Assert.Equal(new short[] { 1, 2 }, data.SamplesAsInt16);

                // The broker's handler received a parsed status reply too.
                Assert.IsType<SystemStatusResponse>(atBroker[SystemStatusResponse.Topic]);
            }
            finally
            {
                app.Client.Dispose();
                await broker.StopMqttBroker();
            }
        }

        [Fact]
        public async Task LaunchIsRefusedWhenRunningOrPortTaken()
        {
            var first = await Launch(new NorleRioBrokerManager(new NorleRioInterfaceConfig()));
            string error = null;
            // ErrorMsg captures the text the second manager reports when its launch is refused.
            var second = new NorleRioBrokerManager(new NorleRioInterfaceConfig { BrokerPort = first.ManagerConfig.BrokerPort, ErrorMsg = m => error = m });
            try
            {
                // A broker that is already running refuses a second launch.
                Assert.False(await first.LaunchMqttBroker());
                // Refused because the first broker holds the port; error then carries the port
                // number.
                Assert.False(await second.LaunchMqttBroker());
                Assert.Equal($"Port {first.ManagerConfig.BrokerPort} is being used by another process", error);
                Assert.False(second.BrokerIsLaunched);
            }
            finally
            {
                await first.StopMqttBroker();
                // Stop is also called on the manager that never launched; the test fails if that
                // throws.
                await second.StopMqttBroker();
            }
        }

        [Fact]
        public async Task PublishWithoutBrokerReturnsFalse()
        {
            // No Config is set and no connection is made before publishing.
            var app = new MqttClientConnection((t, m) => Task.CompletedTask);
            using var client = app.Client;

            // With no broker connection, PublishMessage reports failure as false instead of
            // throwing.
            Assert.False(await app.PublishMessage(new SystemStatusRequest()));
        }
    }
}
