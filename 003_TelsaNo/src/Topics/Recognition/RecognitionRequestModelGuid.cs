/*
 * Requests the UUID of one recognition model by number. The payload is ModelNumberRequested
 * converted with BigEndianConverter, and HasPayload is true. The caller sets ResponseTopic.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Text;

namespace TelsaNo.Topics.Recognition
{
    public class RecognitionRequestModelGuid : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/recog/model/uuid/req";
        public string ResponseTopic { get; set; }
        public bool HasPayload => true;
        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public UInt16 ModelNumberRequested { get; set; }

        public byte[] PayloadBytes()
        {
            return BigEndianConverter.GetBytes(this.ModelNumberRequested);
        }
    }
}
