/*
 * Builds a storage delete request at QoS 1 on a fixed topic. Its payload is the ASCII bytes of
 * FileToDelete, with no terminator added.
 */
using MQTTnet;
using MQTTnet.Protocol;
using TelsaNo.Utilities;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StorageDelete : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/del";

        public string ResponseTopic { get; set; }  

        public bool HasPayload => true;

        public string FileToDelete { get; set; }

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public byte[] PayloadBytes()
        {
            // Encoding.ASCII turns any non-ASCII character into '?'. A null FileToDelete makes
            // GetBytes throw.
            return Encoding.ASCII.GetBytes(FileToDelete);
        }

        public StorageDelete()
        {

        }

    }
}
