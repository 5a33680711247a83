using System.Collections.Generic;
using MqttSnUdpBridge.Packet.Parsed;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>
    /// Process-wide table of topic ids, learnt from REGISTER and REGACK, so that later packets
    /// can show a topic by name.
    /// </summary>
    public class StaticTopicTable
    {
        public static readonly StaticTopicTable TopicTable = new StaticTopicTable();

        readonly Dictionary<int, MqttsnTopicId> topics = new Dictionary<int, MqttsnTopicId>();
        // topic names waiting for their REGACK, by message id
        readonly Dictionary<int, string> pending = new Dictionary<int, string>();

        public MqttsnTopicId FindById(int id)
        {
            lock (topics)
            {
                return topics.TryGetValue(id, out var p) ? p : null;
            }
        }

        /// <summary>
        /// A REGISTER from the gateway carries the id already; one from the client waits for the
        /// id in the REGACK with the same message id.
        /// </summary>
        public void Step_REGISTER(MqttsnRegister reg)
        {
            lock (topics)
            {
                if (reg.TopicIdInPacket == 0)
                {
                    pending[reg.MsgId] = reg.TopicName.AsStringSafe;
                    return;
                }
                reg.TopicIdDecoded = topics[reg.TopicIdInPacket] = new MqttsnTopicId(reg.TopicName.AsStringSafe);
            }
        }

        /// <summary>
        /// Only an accepted REGACK (return code 0) binds the id to the pending name.
        /// </summary>
        public void StepRegisterAck(MqttsnRegack ack)
        {
            lock (topics)
            {
                if (pending.Remove(ack.MsgId, out var name) && ack.ReturnCode == 0)
                {
                    topics[ack.TopicIdInPacket] = new MqttsnTopicId(name);
                }
            }
        }
    }
}
