/*
 * Starts the publishing of classification results. The payload is ResultType cast to UInt16 and
 * converted with BigEndianConverter. That is the same type field ResultClassData reads at offset
 * 0.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Text;

namespace TelsaNo.Topics.Results
{
    public class ResultClassStart: INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/result/class/start";
        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public ResultDataType ResultType { get; set; }
        public byte[] PayloadBytes()
        {
            return BigEndianConverter.GetBytes((UInt16)ResultType);
        }

        public ResultClassStart(ResultDataType resultType)
        {
            this.ResultType = resultType;
        }
    }
}
