/*
 * Two-bit MQTT-SN TopicIdType flag values: normal, predefined, short topic name, reserved.
 */
using MqttSnUdpBridge;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet
{
    enum MqttsnFlagTopicIdType
    {
        Normal = 0x00,
        Predefined = 0x01,
        Short = 0x02,
        Reserved = 0x03,
    }
}
