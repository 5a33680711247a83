/*
 * Parses the sensor-list reply as a run of 4-byte sensor ids, read through BigEndianConverter into
 * SensorIdList. The list starts empty when the object is built.
 */
using MQTTnet;
using System.Buffers;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;

namespace TelsaNo.Topics.Sensor
{
    public class SensorListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/sensor/list/rsp";
        public MqttApplicationMessage Message { get; set; }


        public void ParseMessagePayload()
        {
            var payload = Message.Payload.ToArray();
            // Each call appends to the list. A 12-byte payload yields three ids, read at offsets
            // 0, 4 and 8.
            for(int i=0;i< payload.Length; i+=4)
            {
                SensorIdList.Add(BigEndianConverter.ToUInt32(payload,i));
            }
        }
        public List<UInt32> SensorIdList { get; set; } = new List<UInt32>();

        public SensorListResponse(MqttApplicationMessage msg)
        {
            Message = msg;
        }


    }
}
