/*
 * MQTT-SN MsgType codes. The reserved codes 0x03, 0x11 and 0x19 have named members, so every code
 * from 0x00 to 0x1D maps to a member.
 */
namespace MqttSnUdpBridge.Packet
{
    public enum MqttsnMsgType
    {
        Advertise = 0X00,
        Searchgw = 0X01,
        Gwinfo = 0X02,
        Reserved3 = 0X03,   // reserved
        Connect = 0X04,
        Connack = 0X05,
        Willtopicreq = 0X06,
        Willtopic = 0X07,
        Willmsgreq = 0X08,
        Willmsg = 0X09,
        Register = 0X0a, // 10
        Regack = 0X0b,
        Publish = 0X0c,
        Puback = 0X0d,   
        Pubcomp = 0X0e,
        Pubrec = 0X0f,
        Pubrel = 0X10,
        Reserved11 = 0X11,  // reserved
        Subscribe = 0X12,  // 18
        Suback = 0X13,
        Unsubscribe = 0X14,
        Unsuback = 0X15,  // 21
        Pingreq = 0X16,    // 22
        Pingresp = 0X17,   // 23
        Disconnect = 0X18,
        Reserved19 = 0X19,  // reserved
        Willtopicupd = 0X1a,
        Willtopicresp = 0X1b,
        Willmsgupd = 0X1c,
        Willmsgresp = 0X1d,
        /// <summary>
        /// 0xFE is the MQTT-SN encapsulated-message type used by forwarders.
        /// </summary>
        EncapsualtedMsg = 0xFE, // 254
        /// <summary>
        /// 999 is above the one-byte range, so it cannot collide with any type code read from the
        /// wire.
        /// </summary>
        Unknown = 999, // internal
    }
}
