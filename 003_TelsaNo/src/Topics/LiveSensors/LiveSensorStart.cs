/*
 * Builds the command that starts live streaming. The payload is one count byte followed by the
 * bytes of each LiveSensorRequestData in list order: a sensor id converted with
 * BigEndianConverter, then the minimum-samples byte. Callers fill SensorRequestData before calling
 * PayloadBytes.
 */
using MQTTnet.Protocol;
using static TelsaNo.Utilities.ArrayUtilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace TelsaNo.Topics.LiveSensors
{
    public class LiveSensorRequestData
    {
        public UInt32 SensorId { get; set; }
        public Byte MinimumSamplesPerPacket { get; set; }

        public IEnumerable<byte> GetBytes()
        {
            List<byte> data = new List<byte>();
            data.AddRange(BigEndianConverter.GetBytes(this.SensorId));
            data.Add(this.MinimumSamplesPerPacket);
            return data;
        }
    }

    public class LiveSensorStart : INorleRioOutputWithPayloadTopic
    {
        public string PublishTopic => "norlerio/live/start";

        public string ResponseTopic => null;

        public MqttQualityOfServiceLevel QoS => MqttQualityOfServiceLevel.AtLeastOnce;

        public bool HasPayload => true;

        public List<LiveSensorRequestData> SensorRequestData { get; private set; }

        public byte[] PayloadBytes()
        {
            List<byte> data = new List<byte>();
            // The cast keeps only the low 8 bits of the count. With two entries whose ids convert
            // to 4 bytes each, the payload is 1 + 2 × 5 = 11 bytes.
            data.Add((byte)this.SensorRequestData.Count);
            foreach (var requestData in this.SensorRequestData)
            {
                data.AddRange(requestData.GetBytes());
            }

            return data.ToArray();
        }

        public LiveSensorStart()
        {
            this.SensorRequestData = new List<LiveSensorRequestData>();
        }
    }
}
