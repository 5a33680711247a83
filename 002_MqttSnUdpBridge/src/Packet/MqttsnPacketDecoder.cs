/*
 * Turns a received raw packet into a typed message object. The type byte is read from the raw
 * packet, which finds it after either the one-byte or the three-byte length prefix. A switch then
 * builds the matching class from the same packet, and values not listed fall to MqttsnUnknown. The
 * result comes back as Object, so callers must test or cast it to the concrete class.
 */
using System;
using MqttSnUdpBridge.Packet.Parsed;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// This class just decodes the packet given
    /// </summary>
    class MqttsnPacketDecoder
    {
        /// <summary>
        /// Bad input shows up as an exception, not a null result. ReadPacketType throws
        /// InvalidOperationException on fewer than two bytes, and classes such as MqttsnPublish
        /// decode in their constructor and throw when the body does not match.
        /// </summary>
        static public Object DecodePacket(MqttsnRawPacket pkt)
        {
            Object ret;
            // The decoding classes copy the bytes into their own buffer and start their own
            // cursor, so the position this call leaves is not reused. When the first byte is 1,
            // e.g. 01 00 05 followed by the type, the type is the fourth byte; otherwise it is the
            // second.
            switch (pkt.ReadPacketType())
            {
                case MqttsnMsgType.Advertise: ret = new MqttsnAdvertise(pkt); break;
                case MqttsnMsgType.Searchgw: ret = new MqttsnSearchGateway(pkt); break;
                case MqttsnMsgType.Gwinfo: ret = new MqttsnGatewayInfo(pkt); break;
                case MqttsnMsgType.Reserved3: ret = new MqttsnReserved3(pkt); break;
                case MqttsnMsgType.Connect: ret = new MqttsnConnect(pkt); break;
                case MqttsnMsgType.Connack: ret = new MqttsnConnAck(pkt); break;
                case MqttsnMsgType.Willtopicreq: ret = new MqttsnWilltopicreq(pkt); break;
                case MqttsnMsgType.Willtopic: ret = new MqttsnWilltopic(pkt); break;
                case MqttsnMsgType.Willmsgreq: ret = new MqttsnWillmsgreq(pkt); break;
                case MqttsnMsgType.Willmsg: ret = new MqttsnWillmsg(pkt); break;
                case MqttsnMsgType.Register: ret = new MqttsnRegister(pkt); break;
                case MqttsnMsgType.Regack: ret = new MqttsnRegack(pkt); break;
                case MqttsnMsgType.Publish: ret = new MqttsnPublish(pkt); break;
                case MqttsnMsgType.Puback: ret = new MqttsnPuback(pkt); break;
                case MqttsnMsgType.Pubcomp: ret = new MqttsnPubcomp(pkt); break;
                case MqttsnMsgType.Pubrec: ret = new MqttsnPubrec(pkt); break;
                case MqttsnMsgType.Pubrel: ret = new MqttsnPubrel(pkt); break;
                case MqttsnMsgType.Reserved11: ret = new MqttsnReserved11(pkt); break;
                case MqttsnMsgType.Subscribe: ret = new MqttsnSubscribe(pkt); break;
                case MqttsnMsgType.Suback: ret = new MqttsnSuback(pkt); break;
                case MqttsnMsgType.Unsubscribe: ret = new MqttsnUnsubscribe(pkt); break;
                case MqttsnMsgType.Unsuback: ret = new MqttsnUnsuback(pkt); break;
                case MqttsnMsgType.Pingreq: ret = new MqttsnPingreq(pkt); break;
                case MqttsnMsgType.Pingresp: ret = new MqttsnPingresp(pkt); break;
                case MqttsnMsgType.Disconnect: ret = new MqttsnDisconnect(pkt); break;
                case MqttsnMsgType.Reserved19: ret = new MqttsnReserved19(pkt); break;
                case MqttsnMsgType.Willtopicupd: ret = new MqttsnWilltopicupd(pkt); break;
                case MqttsnMsgType.Willtopicresp: ret = new MqttsnWilltopicresp(pkt); break;
                case MqttsnMsgType.Willmsgupd: ret = new MqttsnWillmsgupd(pkt); break;
                case MqttsnMsgType.Willmsgresp: ret = new MqttsnWillmsgresp(pkt); break;
                case MqttsnMsgType.EncapsualtedMsg: ret = new MqttsnEncapsualtedMsg(pkt); break;
                default: ret = new MqttsnUnknown(pkt); break;
            }

            return ret;
        }
    }
}
