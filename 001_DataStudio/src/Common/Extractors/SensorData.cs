using DataStudio.Models.Graphing;
using System.Collections.Generic;

namespace DataStudio.Common.Extractors
{
    /// <summary>
    /// A subset of sensors that our devices generate such as accelerometer, gyroscope, and microphone
    /// </summary>
    public class SensorData
    { 
        public bool Initialized { get; set; }

        public List<Sensor> Sensors { get; set; }

        /// <summary>
        /// Sensors starts as an empty list, never null, and Initialized starts false until a caller
        /// sets it.
        /// </summary>
        public SensorData()
        {
            Initialized = false;
            Sensors = new List<Sensor>();
        }
    }
}
