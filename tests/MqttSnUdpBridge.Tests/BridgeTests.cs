using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MqttSnUdpBridge;
using TelsaNo;
using Xunit;

namespace MqttSnUdpBridge.Tests
{
    /// <summary>
    /// The bridge between a socat pty pair (the board's serial port) and a UDP peer on 127.0.0.1
    /// (the gateway). The send callbacks are static, so these tests run one after another.
    /// </summary>
    public class BridgeTests
    {
        /// <summary>
        /// A CONNECT of length 10 (type 0x04, flags 0x04, protocol id 1, duration 0x003c = 60),
        /// client id "dev1". PacketTests checks the same bytes against the encoder.
        /// </summary>
        static readonly byte[] Connect = { 0x0a, 0x04, 0x04, 0x01, 0x00, 0x3c, 0x64, 0x65, 0x76, 0x31 };

        [Fact]
        public async Task ConnectReachesGatewayAndConnAckReachesDevice()
        {
            var log = new ConcurrentQueue<string>();
            // Log lines go into a queue so they can be checked after the bridge is stopped. The
            // writer is reset afterwards so later tests do not log into this queue.
            LogHelper.Writer = log.Enqueue;
            await WithBridge((device, gateway, bridge, socat) =>
            {
                device.Write(Connect, 0, Connect.Length);
                // Receive overwrites this placeholder with the bridge's UDP source, so the reply
                // below goes back to the bridge.
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(Connect, gateway.Receive(ref from));
                // A CONNACK: length 3, type 0x05, return code 0.
                gateway.Send(new byte[] { 0x03, 0x05, 0x00 }, 3, from);
                var got = new byte[3];
                // A serial read may return fewer bytes than asked, so the loop reads until all 3
                // have arrived. ReadTimeout makes a missing reply throw after 5 s.
                for (int n = 0; n < 3; n += device.Read(got, n, 3 - n)) { }
                Assert.Equal(new byte[] { 0x03, 0x05, 0x00 }, got);
            });
            LogHelper.Writer = null;
            // DecodeMqttSN_Packets is on, so the decoded CONNECT is logged.
            Assert.Contains(log, l => l.Contains("Connect") && l.Contains("c:dev1"));
        }

        [Fact]
        public async Task StrayPartialFrameExpiresBeforeNextPacket()
        {
            await WithBridge((device, gateway, bridge, socat) =>
            {
                // a PINGREQ first, so the reader loop is surely running when the stray bytes come
                var ping = new byte[] { 0x02, 0x16 };
                var from = new IPEndPoint(IPAddress.Any, 0);
                device.Write(ping, 0, 2);
                Assert.Equal(ping, gateway.Receive(ref from));
                // The first byte declares a 5-byte packet but only 2 bytes follow, leaving the
                // bridge's framer with a partial frame.
                device.Write(new byte[] { 0x05, 0x0c }, 0, 2);
                // The pause must outlast the framer's partial-frame timeout. Otherwise the next
                // PINGREQ would be read as the rest of the stray frame and never reach the gateway
                // intact.
                Thread.Sleep(2000);
                device.Write(ping, 0, 2);
                Assert.Equal(ping, gateway.Receive(ref from));
            });
        }

        [Fact]
        public async Task LostSerialPortRaisesDeviceDisconnected()
        {
            await WithBridge((device, gateway, bridge, socat) =>
            {
                // TrySetResult keeps a second DeviceDisconnected event from throwing on the
                // already completed task.
                var lost = new TaskCompletionSource<string>();
                bridge.DeviceDisconnected += (s, e) => lost.TrySetResult(e.Device);
                // Killing socat removes the pty pair under the bridge's open serial port.
                socat.Kill();
                Assert.True(lost.Task.Wait(5000));
                // The event reports the bridge's port path, which ends with the ttyBridge link
                // name.
                Assert.EndsWith("ttyBridge", lost.Task.Result);
            });
        }

        static async Task WithBridge(Action<SerialPort, UdpClient, GatewayUdpBridge, Process> body)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // raw and echo=0 pass bytes through unchanged and keep the pty from echoing the
            // device's writes back to it.
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/ttyBridge pty,raw,echo=0,link={dir}/ttyDevice");
            // Port 0 lets the OS pick a free port. The config below reads it back from
            // LocalEndPoint.
            using var gateway = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // A 5 s receive timeout makes a datagram that never comes fail the test with a
            // SocketException instead of hanging it.
            gateway.Client.ReceiveTimeout = 5000;
            GatewayUdpBridge bridge = null;
            try
            {
                // socat creates the links after it starts, so this polls for both of them, up to
                // 50 × 100 ms = 5 s.
                for (int i = 0; i < 50 && !(File.Exists(dir + "/ttyBridge") && File.Exists(dir + "/ttyDevice")); i++)
                {
                    Thread.Sleep(100);
                }
                using var device = new SerialPort(dir + "/ttyDevice") { ReadTimeout = 5000 };
                device.Open();
                var config = new NorleRioInterfaceConfig
                {
                    SerialPortString = dir + "/ttyBridge",
                    GatewayPort = ((IPEndPoint)gateway.Client.LocalEndPoint).Port,
                    DecodeMqttSN_Packets = true,
                };
                bridge = new GatewayUdpBridge(config);
                // The UDP socket is connected before the bridge is started, and both must succeed
                // before the body runs.
                Assert.True(bridge.ConnectSocket());
                Assert.True(bridge.StartBridge());
                body(device, gateway, bridge, socat);
            }
            finally
            {
                if (bridge != null)
                {
                    // Stop is capped at 10 s, so a bridge that never stops fails the test with a
                    // TimeoutException instead of hanging it.
                    await bridge.Stop().WaitAsync(TimeSpan.FromSeconds(10));
                    bridge.DisconnectDevice();
                }
                // LostSerialPortRaisesDeviceDisconnected has already killed socat by this point,
                // so it is only killed if it is still running.
                if (!socat.HasExited)
                {
                    socat.Kill();
                }
                socat.WaitForExit(5000);
                Directory.Delete(dir, true);
            }
        }
    }
}
