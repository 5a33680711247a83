/*
 * Keeps a UDP link to the gateway at the configured address and port. Start runs a reader task
 * that passes each received datagram to an MqttsnBytes2Packet given
 * GatewayUdpBridge.StaticDeviceSend as its output, while Send writes one raw packet as one
 * datagram. A failed send disconnects, and the reader creates and connects a new UdpClient on its
 * next pass. Receive timeouts come from the parser, and a rejected datagram starts a flush mode
 * that lasts until a receive times out.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using MqttSnUdpBridge.Device;
using MqttSnUdpBridge.Packet;
using TelsaNo;

namespace MqttSnUdpBridge.Device
{
    public class MqttsnUdpDevice : LogHelper, IDisposable
    {
        public bool ShouldRun = false;
        public bool Connected = false;
        public UdpClient UdpClient { get; private set; }
        GatewayUdpBridge parent;
        NorleRioInterfaceConfig config;

        MqttsnRawPacket curPacket = null;
        MqttsnBytes2Packet parser = null;

        Task readerTask = null;

        CancellationTokenSource udpTaskCancelSource = null;
        CancellationToken udpCancelToken;


        public MqttsnUdpDevice(GatewayUdpBridge parent, NorleRioInterfaceConfig config)
        {
            Connected = false;
            this.config = config;

            ShouldRun = false;
            this.parent = parent;
            InsurePacket();
            parser = new MqttsnBytes2Packet("udp", "device", GatewayUdpBridge.StaticDeviceSend, parent);
            udpTaskCancelSource = new CancellationTokenSource();
            udpCancelToken = udpTaskCancelSource.Token;
        }

        public string GatewayAddressAsString => this.config.GatewayIpAddress.ToString() + ":" + this.config.GatewayPort.ToString();

        /// <summary>
        /// Cancelling the token only keeps a task that has not yet started from running; a running
        /// loop ends when it next checks ShouldRun.
        /// </summary>
        public void Stop()
        {
            udpTaskCancelSource.Cancel(false);
            ShouldRun = false;
        }

        /// <summary>
        /// Creates the current packet only when none exists and returns it, so repeated calls reuse
        /// one instance.
        /// </summary>
        MqttsnRawPacket InsurePacket()
        {
            return curPacket = curPacket ?? new MqttsnRawPacket("socket", "device");
        }

        public void Dispose()
        {
            parser?.Dispose();
            parent = null;

            curPacket?.Dispose();
        }

        /// <summary>
        /// Acts only when Connected; the closed UdpClient stays in place, and the reader replaces
        /// it because Connected is now false.
        /// </summary>
        public void Disconnect()
        {
            if (Connected)
            {
                LogInfo("Disconnect: {0}", GatewayAddressAsString);

                Connected = false;
                UdpClient.Close();
            }
        }

        /// <summary>
        /// Each call makes a new UdpClient; connecting it fixes the gateway as the default
        /// destination for Send and as the only sender Receive accepts. Returns false, with the
        /// error logged, if connecting throws.
        /// </summary>
        public bool Connect()
        {
            UdpClient = new UdpClient();
            Connected = false;

            try
            {
                LogInfo("Connect: {0}", GatewayAddressAsString);

                UdpClient.Connect(config.GatewayIpAddress, config.GatewayPort);
                Connected = true;
            }
            catch (Exception exc)
            {
                LogError(exc.Message);
            }
            return Connected;
        }


        /// <summary>
        /// Returns the number of bytes sent, or -1 after a SocketException, which also logs the
        /// packet and disconnects.
        /// </summary>
        public int Send(MqttsnRawPacket pkt)
        {
            var nRv = -1;

            try
            {
                nRv = UdpClient.Send(pkt.DataBytes, pkt.DataBytes.Length);
            }
            catch (SocketException)
            {
                nRv = -1;

                pkt.HexDump(LogLevel.Error, "Error: cannot send, " + GatewayAddressAsString);
                Disconnect();
            }
            return nRv;
        }

        public void Start()
        {
            ShouldRun = true;
            readerTask = Task.Factory.StartNew(() => StaticUdpTask(this), udpCancelToken);
        }

        private static void StaticUdpTask(MqttsnUdpDevice pThis)
            => pThis.UdpTask();

        void UdpTask()
        {
            var bAnError = false;
            var nReadTimeout = parser.InitialTimeout;
            // Receive overwrites this with each datagram's sender.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            LogInfo("Start: Gateway {0}", GatewayAddressAsString);
            while (ShouldRun)
            {
                InsurePacket();

                if (UdpClient == null || !Connected)
                {
                    Connect();
                }
                UdpClient.Client.ReceiveTimeout = nReadTimeout;
                byte[] data = null;
                try
                {
                    // blocking wait for the udp packet
                    data = UdpClient.Receive(ref RemoteIpEndPoint);
                }
                catch (SocketException)
                {
                    // this is a timeout situation, 
                    data = null;
                }
                
                // No data ends flush mode and runs the parser's timeout check. Example: with
                // CurrentTimeout 1000 and nothing buffered beforehand, the next receive waits 1005
                // ms; the extra 5 ms is added only while idle.
                if ( data == null || data.Length == 0 )
                {
                    // if we are here, then we stopped waiting because
                    // of the timeout

                    bAnError = false;   // packet is complete
                    var bWasNoData = (parser.BytesPresent == 0);

                    parser.TimeoutCheck();
                    nReadTimeout = parser.CurrentTimeout;

                    if (bWasNoData)
                    {
                        LogTickTock(LogLevel.Info, 0, "udp-idle: {0}", GatewayAddressAsString);
                        nReadTimeout += 5;
                    }
                    continue;
                }
                else if (bAnError)
                {
                    LogHexDump(LogLevel.Error, "socket: Flushing invalid data", data);
                    nReadTimeout = parser.ShortTimeout;
                    continue;
                }


                // add bytes now
                var nRv = parser.ProcessBytes(data, 0, data.Length);

                // error? turn around immediately
                if (nRv <= 0)
                {
                    bAnError = true;
                    nReadTimeout = parser.ShortTimeout;
                }
                else
                {
                    // A positive parser result is used as the next receive timeout (0 would wait
                    // forever); zero or negative switches to error mode.
                    nReadTimeout = nRv;
                }
            }

            LogInfo("Stop: Gateway {0}", GatewayAddressAsString);
        }

    }
}
