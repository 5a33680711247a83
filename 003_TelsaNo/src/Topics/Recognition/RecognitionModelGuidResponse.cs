/*
 * Parses the model-UUID reply: a 2-byte model index read through BigEndianConverter, then the GUID
 * bytes. ParseMessagePayload must run after construction to set both properties.
 */
using System;
using static TelsaNo.Utilities.ArrayUtilities;
using MQTTnet;
using System.Buffers;
using System.Linq;

namespace TelsaNo.Topics.Recognition
{
    public class RecognitionModelGuidResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/recog/model/uuid/rsp";

        public Guid ModelGuid { get; private set; }
        public UInt16 ModelIndex { get; private set; }

        public RecognitionModelGuidResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
        }
        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {

            var data = Message.Payload.ToArray();
            this.ModelIndex = BigEndianConverter.ToUInt16(data,0);
            // The Guid(byte[]) constructor needs exactly 16 bytes, so the payload must be 18 bytes
            // long. Any other length throws ArgumentException.
            this.ModelGuid = new Guid(data.Skip(2).ToArray());
        }
    }
}
