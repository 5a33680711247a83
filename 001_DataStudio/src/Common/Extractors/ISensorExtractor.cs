using DataStudio.Models.Graphing;
using System.Collections.Generic;

namespace DataStudio.Common.Extractors
{
    /// <summary>
    /// Reads a capture file into the sensors that are graphed.
    /// </summary>
    public interface ISensorExtractor
    {
        /// <summary>
        /// True once a file has been read.
        /// </summary>
        bool Initialized { get; }

        int SampleRate { get; set; }

        List<string> SensorNames { get; }

        List<Sensor> Sensors { get; }

        /// <summary>
        /// Reads the file's sensors; false when it holds no data.
        /// </summary>
        bool ExtractFromFile(string filePath);
    }
}
