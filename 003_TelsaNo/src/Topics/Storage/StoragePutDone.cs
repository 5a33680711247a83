/*
 * Signals the end of an upload transaction. The payload is only TransactionId converted with
 * BigEndianConverter, and the caller sets ResponseTopic.
 */
using MQTTnet;
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StoragePutDone: INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/put/done";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public UInt32 TransactionId { get; set; }
        public byte[] PayloadBytes() => BigEndianConverter.GetBytes(TransactionId);        

    }
}
