using System;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// Thrown by DecodeEnd when a packet is malformed or has bytes left unread.
    /// </summary>
    public class MqttsnDecodeError : Exception
    {
        public MqttsnDecodeError() : base()
        {

        }
    }
}
