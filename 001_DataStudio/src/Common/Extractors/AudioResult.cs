/*
 * Bundles a list of AudioData series with an int sample rate and sample count.
 */
using DataStudio.Models.Graphing;
using System.Collections.Generic;

namespace DataStudio.Common.Extractors
{
    public class AudioResult
    {
        public List<AudioData> AudioData { get; set; }
        public int SampleRate { get; set; }
        public int NumberSamples { get; set; }

    }
}
