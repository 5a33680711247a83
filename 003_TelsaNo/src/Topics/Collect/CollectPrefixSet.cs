/*
 * Describes the command that sets a file name prefix. The payload is the prefix as plain ASCII
 * bytes with no length or terminator, so "run1" is sent as 72 75 6E 31.
 */
using MQTTnet.Protocol;
using System.Text;

namespace TelsaNo.Topics.Collect
{
    public class CollectPrefixSet : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/collect/prefix/set"; } }
        public string ResponseTopic { get { return string.Empty; } }

        public bool HasPayload { get { return true; } }

        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }
        public string FileNamePrefix { get; set; }

        public byte[] PayloadBytes()
        {
            // Characters outside ASCII are encoded as '?', and a null prefix throws.
            return Encoding.ASCII.GetBytes(FileNamePrefix);
        }
    }
}
