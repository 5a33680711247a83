/*
 * Parses the set-rate reply into SensorSetRates, one entry per 8-byte record holding a sensor id
 * and then a rate. The constructor creates the list and stores the message, and
 * ParseMessagePayload fills the list.
 */
using MQTTnet;
using System.Buffers;
using System.Collections.Generic;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorSetRateResponse : INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/set/rate/rsp";
        public List<SensorCommonItems> SensorSetRates { get; set; }

        public LiveSensorSetRateResponse(MqttApplicationMessage msg)
        {
            this.SensorSetRates = new List<SensorCommonItems>();
            this.Message = msg;
        }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            var data = Message.Payload.ToArray();
            // The i += 4 in the body and the loop step together advance 8 bytes per record, and an
            // empty payload leaves the list empty.
            for (int i = 0; i < data.Length; i += 4)
            {
                var sensorId = BigEndianConverter.ToUInt32(data, i);
                i += 4;
                var sampleRate = BigEndianConverter.ToUInt32(data, i);
                this.SensorSetRates.Add(new SensorCommonItems() { SensorId = sensorId, RateHz = sampleRate});
            }


        }
    }

}
