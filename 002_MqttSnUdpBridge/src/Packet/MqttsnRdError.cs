/*
 * Signals a read that runs past the end of a packet's bytes.
 */
using System;

namespace MqttSnUdpBridge.Packet
{
    public class MqttsnRdError : Exception
    {
        public MqttsnRdError() : base()
        {

        }
    }
}
