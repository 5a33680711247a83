/*
 * Builds the add-sensor command from SensorCommon. The sensor id and RateHz are converted with
 * BigEndianConverter, and any configuration bytes are then appended unchanged. SensorCommon must
 * be set before PayloadBytes is called.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System.Collections.Generic;
using System.Text;

namespace TelsaNo.Topics.Sensor
{
    public class SensorAdd : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/sensor/add";
        public string ResponseTopic { get; set; }

        public bool HasPayload => true;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        

        public SensorCommonItems SensorCommon { get; set; }



        public byte[] PayloadBytes()
        {

            var payload = new List<byte>();
            payload.AddRange(BigEndianConverter.GetBytes(SensorCommon.SensorId));
            payload.AddRange(BigEndianConverter.GetBytes(SensorCommon.RateHz));
            // With null configuration bytes, the payload holds only the id and the rate.
            if (SensorCommon.SensorConfigurationBytes != null)
            {
                payload.AddRange(this.SensorCommon.SensorConfigurationBytes);
            }
            return payload.ToArray();

        }

    }

}
