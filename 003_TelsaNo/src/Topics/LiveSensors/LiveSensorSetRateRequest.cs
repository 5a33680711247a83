/*
 * Describes the request that sets live rates per sensor, serialising every entry of SensorRateList
 * into one payload.
 */
using MQTTnet.Protocol;
using TelsaNo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorSetRateRequest : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic { get { return "norlerio/live/set/rate/req"; } }
        public string ResponseTopic { get; set; }
        public MqttQualityOfServiceLevel QoS { get { return MqttQualityOfServiceLevel.AtLeastOnce; } }

        public bool HasPayload { get { return true; } }

        public byte[] PayloadBytes()
        {
            var retVal = new List<byte>();

            // The entry count comes first, as a single byte cast in an unchecked context, so 0 to
            // 255 fit and 256 entries would write 0. The capacity of 255 set below is only an
            // initial size, not a limit.
            retVal.Add((byte)SensorRateList.Count);

            // For each entry, in list order, SensorId bytes are followed by SensorCountDown bytes,
            // both from BigEndianConverter, with no separators.
            foreach (var s in SensorRateList)
            {
                retVal.AddRange(ArrayUtilities.BigEndianConverter.GetBytes(s.SensorId));
                retVal.AddRange(ArrayUtilities.BigEndianConverter.GetBytes(s.SensorCountDown));
            }

            return retVal.ToArray();
        }

        public List<SensorCommonItems> SensorRateList { get; set; }

        public LiveSensorSetRateRequest()
        {
            SensorRateList = new List<SensorCommonItems>(255);
        }
        
    }
}
