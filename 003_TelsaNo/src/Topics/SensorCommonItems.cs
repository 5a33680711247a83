/*
 * Groups a sensor's id, its rate in hertz, its configuration bytes and a countdown, which the
 * constructor starts at zero.
 */
using System;

namespace TelsaNo.Topics
{
    public class SensorCommonItems
    {
        public UInt32 SensorId { get; set; }
        public UInt32 RateHz { get; set; }
        public byte[] SensorConfigurationBytes { get; set; }
        public UInt32 SensorCountDown { get; set; }

        public SensorCommonItems()
        {
            SensorCountDown = 0;
        }
    }
}
