using System;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// Thrown by EncodeEnd when the bytes written do not fill the packet exactly.
    /// </summary>
    public class MqttsnEncodeError : Exception
    {
        public MqttsnEncodeError() : base()
        {

        }
    }
}
