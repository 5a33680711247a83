/*
 * Signals a write that runs past the end of a packet's buffer.
 */
using System;

namespace MqttSnUdpBridge.Packet
{
    public class MqttsnWrError : Exception
    {
        public MqttsnWrError() : base()
        {

        }
    }
}
