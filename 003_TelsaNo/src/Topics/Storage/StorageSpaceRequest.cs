/*
 * Asks for storage space details of a named area. The payload is StorageAreaName in ASCII with no
 * length prefix, and it defaults to "/default/".
 */
using MQTTnet.Protocol;
using System.IO.Compression;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StorageSpaceRequest: INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/space/req";
        public string ResponseTopic { get; set; }
        public string StorageAreaName { get; set; } = "/default/";

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public byte[] PayloadBytes()
        {
            return Encoding.ASCII.GetBytes(this.StorageAreaName);
        }
    }
}
