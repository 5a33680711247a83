using System;
using System.Collections.Generic;
using System.Linq;

namespace WavValidator
{
    /// <summary>
    /// Format fields plus per-channel sample arrays keyed by channel index.
    /// </summary>
    public class WaveAudio
    {
        private Dictionary<int, float[]> _channels = new Dictionary<int, float[]>();
        /// <summary>
        /// Returns the stored array itself, so edits to it change the audio. An unknown index
        /// throws KeyNotFoundException.
        /// </summary>
        public float[] ChannelData(int channel)
        {
            return _channels[channel];
        }

        /// <summary>
        /// Filtered values go into new arrays, and the map is swapped only after every channel is
        /// done. A throwing filter leaves the audio unchanged, and arrays fetched earlier keep
        /// their old values.
        /// </summary>
        public void ApplyFilter(Filter filter)
        {
            Dictionary<int, float[]> newChannels = new Dictionary<int, float[]>();
            foreach (int channel in _channels.Keys)
            {
                float[] values= _channels[channel];
                float[] newValues = new float[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    newValues[i] = filter(values[i]);
                }
                newChannels.Add(channel, newValues);
            }
            _channels = newChannels;
        }
        /// <summary>
        /// Each index can be set once. A repeat throws ArgumentException.
        /// </summary>
        public void InitializeChannel(int channel, float[] channeldata)
        {
            _channels.Add(channel, channeldata);
        }
        /// <summary>
        /// RIFF Chunk Size
        /// </summary>
        public int TotalSize { get; set; }

        /// <summary>
        /// Length of data chunk in bytes
        /// </summary>
        public int DataSize { get; set; }

        /// <summary>
        /// Id of the format chunk. Should be "fmt "
        /// </summary>
        public string GroupId { get; set; }


        /// <summary>
        /// Subchunk 1 size. Should be 16 for pcm. 18 or 40 for non-pcm
        /// </summary>
        public uint ChunkSize { get; set; }

        /// <summary>
        /// PCM = 1. Values not equal to 1 indicate compression
        /// </summary>
        public ushort FormatTag { get; set; }

        /// <summary>
        /// Mono = 1, Stereo = 2 and so on
        /// </summary>
        public ushort Channels { get; set; }

        /// <summary>
        /// 44100 = Typical. Taken from file
        /// </summary>
        public uint SamplesPerSecond { get; set; }

        /// <summary>
        /// == SamplesRate * Channels * (Bits / 8)
        /// </summary>
        public uint AverageBytesPerSecond { get; set; }

        /// <summary>
        /// == Channels * (Bits / 8)
        /// </summary>
        public ushort BlockAlign { get; set; }

        /// <summary>
        /// 8, 16, 24, 32. Taken from file. Non-pcm may expand to larger chunk size.
        /// </summary>
        public uint BitsPerSample { get; set; }

        /// <summary>
        /// Size of extension in bytes. Non-pcm
        /// </summary>
        public ushort ExtensionSize { get; set; }

        /// <summary>
        /// Number of valid bits. Non-pcm
        /// </summary>
        public ushort ValidBitsPerSample { get; set; }

        /// <summary>
        /// Speaker position mask. Non-pcm
        /// </summary>
        public uint ChannelMask { get; set; }

        /// <summary>
        /// Format Code. Non-pcm
        /// </summary>
        public Guid SubFormatGuid { get; set; }

        /// <summary>
        /// Will contain an error message if the wav format is not supported internally
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
