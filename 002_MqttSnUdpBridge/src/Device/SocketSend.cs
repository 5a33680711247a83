/*
 * Signature for handing one raw MQTT-SN packet to an outbound transport.
 */
using System.Net.Sockets;

using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Device
{
    public delegate void SocketSend(MqttsnRawPacket pkt);
}
