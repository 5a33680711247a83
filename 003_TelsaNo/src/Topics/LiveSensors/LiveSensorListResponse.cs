/*
 * Parses the live-sensor list reply into SensorList entries, each made of a sensor id and a rate
 * read through BigEndianConverter, and sets Updated when done. The message constructor is for
 * received replies. The parameterless one leaves Message null, so Message must be assigned before
 * ParseMessagePayload runs.
 */
using System.Collections.Generic;
using static TelsaNo.Utilities.ArrayUtilities;
using MQTTnet;
using System.Buffers;


using MQTTnet.Protocol;


namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorListResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/sensor/list/rsp";

        public LiveSensorListResponse(MqttApplicationMessage msg)
        {
            this.Message = msg;
            this.SensorList = new List<SensorCommonItems>();
        }

        public LiveSensorListResponse()
        {
            this.SensorList = new List<SensorCommonItems>();
        }

        public bool Updated { get; set; }

        public MqttApplicationMessage Message { get; set; }

        public List<SensorCommonItems> SensorList { get; set; }


        public void ParseMessagePayload()
        {
            // Clear out any old values
            if (Message.Payload.Length==0)
            {
                this.SensorList.Clear();
                this.Updated = true;
                return;
            }
               

            // A non-empty payload appends to SensorList without clearing it first.
            var data = Message.Payload.ToArray();
            // The extra i += 4 in the body plus the loop step move 8 bytes per record, so a
            // 16-byte payload gives two entries, starting at offsets 0 and 8.
            for (int i = 0; i < data.Length; i += 4)
            {
                var sensorId = BigEndianConverter.ToUInt32(data, i);
                i += 4;
                var sampleRate = BigEndianConverter.ToUInt32(data, i);
                this.SensorList.Add(new SensorCommonItems() { SensorId = sensorId, RateHz = sampleRate });
            }
            this.Updated = true;

        }

    }
}
