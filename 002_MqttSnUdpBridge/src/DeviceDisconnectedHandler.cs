/*
 * Event signature for device loss; the serial loop passes the port name as Device.
 */
namespace MqttSnUdpBridge
{
    public delegate void DeviceDisconnectedHandler(object sender, DeviceDisconnectedArgs e);
}
