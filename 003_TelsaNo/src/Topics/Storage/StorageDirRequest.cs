/*
 * Builds a storage directory request at QoS 1. Its payload is the ASCII path pattern, sent exactly
 * as set.
 */
using MQTTnet;
using MQTTnet.Protocol;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StorageDirRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/dir/req";
        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        /// <summary>
        /// Set this before publishing to list a different pattern. It is encoded with no length
        /// prefix or terminator.
        /// </summary>
        public string PathToList { get; set; } = "/default/*.*";
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public byte[] PayloadBytes()
        {
            return Encoding.ASCII.GetBytes(PathToList);
        }

        public StorageDirRequest()
        {
        }
    }
}
