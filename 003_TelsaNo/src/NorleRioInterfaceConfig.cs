/*
 * Holds the connection settings for the broker, the gateway and the serial link, plus optional
 * error, info and warning callbacks. The constructor sets both addresses to loopback, the gateway
 * port to 1885, the broker port to 1883 and the baud rate to 115200, and turns all three flags
 * off. The callbacks and the GUIDs are not assigned, so the callbacks stay null until a caller
 * sets them.
 */
using System;
using System.Net;

namespace TelsaNo
{
    public class NorleRioInterfaceConfig
    {
        public NorleRioInterfaceConfig()
        {
            this.GatewayIpAddress = IPAddress.Loopback;
            this.BrokerIpAddress = IPAddress.Loopback;
            this.GatewayPort = 1885;
            this.BrokerPort = 1883;
            this.BaudRate = 115200;
            this.DecodeMqttSN_Packets = false;
            this.NoBroker = false;
            this.BrokerOnly = false;            
        }
        public delegate void ErrorCallbackDelegate(string msg);
        public ErrorCallbackDelegate ErrorMsg { get; set; }
        public delegate void InfoCallbackDelegate(string msg);
        public InfoCallbackDelegate InfoMsg { get; set; }
        public delegate void WarningCallbackDelegate(string msg);
        public WarningCallbackDelegate WarnMsg { get; set; }
        public int GatewayPort { get; set; }
        public int BrokerPort { get; set; }

        /// <summary>
        /// A value of -1 means no port has been chosen yet. SerialPortString is not set by the
        /// constructor, so it stays null until a different number is assigned.
        /// </summary>
        private int serialPortNum = -1;
         public int SerialPortNum 
        { 
            get
            {
                return serialPortNum;
            }
            set
            {
                // Assigning the current number does nothing, so the string is not rebuilt.
                if (serialPortNum == value)
                {
                    return;
                }
                serialPortNum = value;
                // For example, 3 gives "COM3". Zero or a negative number clears the string to
                // empty.
                SerialPortString = value > 0 ? $"COM{value}" : string.Empty;
            }
         }
        public string SerialPortString { get; set; }
        public int BaudRate { get; set; }
        public bool NoBroker { get; set; }
        public bool DecodeMqttSN_Packets { get; set; }
        public IPAddress GatewayIpAddress { get; set; }
        public IPAddress BrokerIpAddress { get; set; }
        public bool BrokerOnly { get; set; }
        public Guid ServiceGuid { get; set; }
        public Guid RxCharGuid { get; set; }
        public Guid TxCharGuid { get; set; }
    }
}
