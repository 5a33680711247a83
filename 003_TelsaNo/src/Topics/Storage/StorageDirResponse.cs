/*
 * Decodes one directory entry from a storage directory response. The entry is a big-endian index,
 * a file size and a count of Unix seconds, followed by the file name in ASCII.
 */
using MQTTnet;
using System.Buffers;
using TelsaNo.Utilities;
using System;
using System.Text;


namespace TelsaNo.Topics.Storage
{
    public class StorageDirResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/storage/dir/rsp";

        public MqttApplicationMessage Message { get; set; }

        public UInt16 Index { get; set; }
        public UInt32 FileByteSize { get; set; }
        public DateTime UnixTime { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// The payload layout is: bytes 0–1 index, 2–5 size, 6–9 seconds, and byte 10 to the end
        /// the name. The name's length is whatever remains, so a 10-byte payload gives an empty
        /// name.
        /// </summary>
        public void ParseMessagePayload()
        {
            byte[] payload = Message.Payload.ToArray();

            Index = Utilities.ArrayUtilities.BigEndianConverter.ToUInt16(payload, 0);

            FileByteSize = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, 2);

            UInt32 epochSeconds = Utilities.ArrayUtilities.BigEndianConverter.ToUInt32(payload, 6);
            // The seconds are added to the epoch as a DateTime of unspecified kind, with no
            // conversion to local time.
            UnixTime = new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds(epochSeconds));

            FileName = Encoding.ASCII.GetString(payload, 10, payload.Length - 10);

        }

        public StorageDirResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }

    }
}
