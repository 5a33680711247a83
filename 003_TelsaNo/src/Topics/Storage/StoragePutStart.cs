/*
 * Opens an upload from the header fields of FileToSend: transaction id, total size, block size and
 * file CRC16, each converted with BigEndianConverter, then the file name in ASCII. The name runs
 * to the end of the payload.
 */
using MQTTnet;
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System.Collections.Generic;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StoragePutStart:INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/put/start";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public StorageFileSendData FileToSend { get; set; }
        


        public byte[] PayloadBytes()
        {
            // FileCrc16 is set only by CreateDataBlocks, and TotalSize is never set there. Both
            // must hold their values before this runs, or their defaults are sent.
            var payloadBytes = new List<byte>();
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.FileToSend.TransactionId));
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.FileToSend.TotalSize));
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.FileToSend.BlockSize));
            payloadBytes.AddRange(BigEndianConverter.GetBytes(this.FileToSend.FileCrc16));
            payloadBytes.AddRange(Encoding.ASCII.GetBytes(this.FileToSend.FileName));
            return payloadBytes.ToArray();
        }
    }
}
