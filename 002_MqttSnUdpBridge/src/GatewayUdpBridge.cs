using System.Threading.Tasks;

using MqttSnUdpBridge.Device;
using MqttSnUdpBridge.Packet;
using TelsaNo;

namespace MqttSnUdpBridge
{
    /// <summary>
    /// Forwards MQTT-SN packets between the serial device and the UDP gateway. The send callbacks
    /// are static, so the last bridge made is the one they use: one bridge per process.
    /// </summary>
    public class GatewayUdpBridge
    {
        static GatewayUdpBridge current;

        readonly MqttsnUdpDevice udpDevice;
        readonly MqttsnSerialDevice serialDevice;

        public event DeviceDisconnectedHandler DeviceDisconnected;

        internal NorleRioInterfaceConfig Config { get; }

        public GatewayUdpBridge(NorleRioInterfaceConfig config)
        {
            current = this;
            Config = config;
            udpDevice = new MqttsnUdpDevice(this, config);
            serialDevice = new MqttsnSerialDevice(this, config);
        }

        /// <summary>
        /// Opens the UDP socket to the gateway.
        /// </summary>
        public bool ConnectSocket() => udpDevice.Connect();

        /// <summary>
        /// Opens the serial port and starts both reader loops.
        /// </summary>
        public bool StartBridge()
        {
            if (!serialDevice.Connect())
            {
                return false;
            }
            udpDevice.Start();
            return serialDevice.Start();
        }

        /// <summary>
        /// Ends both reader loops; completes when the serial loop has returned.
        /// </summary>
        public async Task Stop()
        {
            udpDevice.Stop();
            await Task.Run(serialDevice.Stop);
        }

        /// <summary>
        /// Closes the serial port and the UDP socket.
        /// </summary>
        public void DisconnectDevice()
        {
            serialDevice.Disconnect();
            udpDevice.Disconnect();
        }

        public void OnDeviceDisconnected(DeviceDisconnectedArgs e) => DeviceDisconnected?.Invoke(this, e);

        /// <summary>
        /// Sends a packet framed from serial to the gateway.
        /// </summary>
        public static void StaticSocketSend(MqttsnRawPacket pkt) => current?.udpDevice.Send(pkt);

        /// <summary>
        /// Sends a packet framed from UDP to the serial device.
        /// </summary>
        public static void StaticDeviceSend(MqttsnRawPacket pkt) => current?.serialDevice.Send(pkt);
    }
}
