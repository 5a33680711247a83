/*
 * Holds one named audio series: a header, long time stamps and double samples.
 */
using DataStudio.Models.Graphing;

namespace DataStudio.Common.Extractors
{
    public class AudioData
    {
        public string Header { get; set; }

        public long[] Time { get; set; }

        public double[] SensorData { get; set; }
    }
}
