/*
 * Parses the storage-space reply. Four 32-bit values at offsets 0, 4, 8 and 12 fill TotalSize,
 * KBytesInUse, PutSize and GetSize of the StorageFileInfo created by the constructor. The free
 * space is derived from the first two.
 */
using MQTTnet;
using System.Buffers;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.Storage
{
    public class StorageSpaceResponse: INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/space/rsp";
        public StorageFileInfo StorageFileInfo { get; set; }
        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            StorageFileInfo.TotalSize = BigEndianConverter.ToUInt32(Message.Payload.ToArray(), 0);
            StorageFileInfo.KBytesInUse = BigEndianConverter.ToUInt32(Message.Payload.ToArray(), 4);
            // For example, a TotalSize of 1000 with 250 in use gives a FreeSpaceKbytes of 750.
            StorageFileInfo.FreeSpaceKbytes = StorageFileInfo.TotalSize - StorageFileInfo.KBytesInUse;
            StorageFileInfo.PutSize = BigEndianConverter.ToUInt32(Message.Payload.ToArray() , 8);
            StorageFileInfo.GetSize =  BigEndianConverter.ToUInt32(Message.Payload.ToArray(), 12);

        }

        public StorageSpaceResponse(MqttApplicationMessage msg)
        {
            this.StorageFileInfo = new StorageFileInfo();
            this.Message = msg;
        }

    }


}
