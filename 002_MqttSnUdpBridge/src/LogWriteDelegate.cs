/*
 * Callback signature that receives one finished log message string.
 */
using MqttSnUdpBridge;
using TelsaNo;

namespace MqttSnUdpBridge
{
    public delegate void LogWriteDelegate(string msg);
}
