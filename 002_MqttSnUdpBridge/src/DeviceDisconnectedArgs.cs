using System;

namespace MqttSnUdpBridge
{
    /// <summary>
    /// Names the port whose link was lost.
    /// </summary>
    public class DeviceDisconnectedArgs : EventArgs
    {
        public string Device { get; set; }
    }
}
