/*
 * Opens a download. The payload is TransactionId, then BlockSize, both converted with
 * BigEndianConverter, then FilePathToGet in ASCII. The path has no length prefix or terminator, so
 * it runs to the end of the payload.
 */
using MQTTnet;
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StorageGetStart:INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/get/start";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public UInt32 TransactionId { get; set; }
        public UInt32 BlockSize { get; set; }
        public string FilePathToGet { get; set; }



        public byte[] PayloadBytes()
        {
            var payloadBytes = new List<byte>();
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.TransactionId));
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.BlockSize));
            // A null path throws ArgumentNullException. Characters outside ASCII are encoded as
            // '?'.
            payloadBytes.AddRange(Encoding.ASCII.GetBytes(this.FilePathToGet));
            return payloadBytes.ToArray();
        }
    }
}
