/*
 * Decodes a live-sensor data packet: a sensor id read through BigEndianConverter from the first 4
 * bytes, a one-byte packet sequence number, then the sample bytes. The constructor only stores the
 * message and creates empty lists, so ParseMessagePayload must run before the properties are read.
 * The raw sample bytes are always kept, and 16-bit samples are built only when their count is
 * even.
 */
using System;
using System.Collections.Generic;
using MQTTnet;
using System.Buffers;
using static TelsaNo.Utilities.ArrayUtilities;
using System.Linq;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorDataIn:INorleRioResponseTopic
    {
        public const string Topic = "norlerio/live/raw/data";

        public UInt32 SensorId { get; set; }
        public byte PacketSequenceNum { get; set; }
        
        public List<byte> SamplesAsBytes { get; private set; }
        public List<Int16> SamplesAsInt16 { get; private set; }

        public LiveSensorDataIn(MqttApplicationMessage msg)
        {
            this.Message = msg;
            this.SamplesAsBytes = new List<byte>();
            this.SamplesAsInt16 = new List<Int16>();

        }

        public MqttApplicationMessage Message { get; set; }

        public void ParseMessagePayload()
        {
            int index = 0;
            var data = Message.Payload.ToArray();
            this.SensorId = BigEndianConverter.ToUInt32(data, index);
            index += 4;
            this.PacketSequenceNum = data[index++];

            // AddRange appends, so calling ParseMessagePayload twice on one instance duplicates
            // the samples.
            this.SamplesAsBytes.AddRange(data.Skip(index));
            // An odd count, such as 7 sample bytes, returns with SamplesAsBytes filled and
            // SamplesAsInt16 left empty.
            if (this.SamplesAsBytes.Count % 2 != 0)
            {
                return;
            }

            var sampleBytes = this.SamplesAsBytes.ToArray();
            for (int i = 0; i < sampleBytes.Length; i += 2)
            {
                // Each pair at i and i + 1 yields one sample, so 6 sample bytes give three values.
                this.SamplesAsInt16.Add(SensorBitConverter.ToInt16(sampleBytes, i));
            }

        }

    }

}
