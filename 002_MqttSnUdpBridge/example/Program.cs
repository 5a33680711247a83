using System;
using System.Net;
using MqttSnUdpBridge;
using TelsaNo;

// Bridges MQTT-SN packets between the serial port args[0] and the UDP gateway args[1] (host:port)
// until Enter is pressed, logging each packet decoded.
var gateway = IPEndPoint.Parse(args[1]);
LogHelper.Writer = Console.WriteLine;
var bridge = new GatewayUdpBridge(new NorleRioInterfaceConfig
{
    SerialPortString = args[0],
    GatewayIpAddress = gateway.Address,
    GatewayPort = gateway.Port,
    DecodeMqttSN_Packets = true,
});
if (!bridge.ConnectSocket() || !bridge.StartBridge())
{
    return 1;
}
Console.ReadLine();
await bridge.Stop();
bridge.DisconnectDevice();
return 0;
