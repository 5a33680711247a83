/*
 * Handles one downloaded block. StorageGetDataRequest asks for a block with a payload of the
 * transaction id then the block number, each converted with BigEndianConverter.
 * StorageGetDataResponse decodes the reply into the StorageFileDataBlock created by its
 * constructor. It reads a 12-byte header, takes the rest as data and sets ValidData from the
 * block's CRC check.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;
using MQTTnet;
using System.Buffers;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.Storage
{
    public class StorageGetDataRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/storage/get/data/req";

        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public UInt32 TransactionId { get;set; }
        public UInt32 BlockNumber { get; set; }

        public byte[] PayloadBytes()
        {
            var payload = new List<byte>();
            payload.AddRange(BigEndianConverter.GetBytes(TransactionId));
            payload.AddRange(BigEndianConverter.GetBytes(BlockNumber));
            return payload.ToArray();
        }

    }
    public class StorageGetDataResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/get/data/rsp";
        public StorageFileDataBlock FileDataBlock { get; set; }
        public bool ValidData { get; set; }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            byte[] msgBytes = Message.Payload.ToArray();
            // The header uses fixed offsets: transaction id at 0, block number at 4, actual size
            // at 8 and CRC16 at 10. The data starts at 12.
            FileDataBlock.TransactionId = BigEndianConverter.ToUInt32(msgBytes,0);
            FileDataBlock.BlockNumber = BigEndianConverter.ToUInt32(msgBytes, 4);
            FileDataBlock.ActualSize = BigEndianConverter.ToUInt16(msgBytes, 8);
            FileDataBlock.DataBlockCrc16 = BigEndianConverter.ToUInt16(msgBytes, 10);

            // A payload of 12 + N bytes gives an N-byte buffer, whatever ActualSize says.
            FileDataBlock.ByteBuffer = new byte[msgBytes.Length - 12];
            msgBytes.Skip(12).ToArray().CopyTo(FileDataBlock.ByteBuffer, 0);
            // ValidData comes from CheckCrc on the filled block, so callers should test it before
            // using ByteBuffer.
            this.ValidData = this.FileDataBlock.CheckCrc();

        }

        public StorageGetDataResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
            // The block is created here so that ParseMessagePayload can assign its fields
            // directly.
            this.FileDataBlock = new StorageFileDataBlock();

        }
    }




}
