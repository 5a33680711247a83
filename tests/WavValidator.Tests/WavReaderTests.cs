/*
 * Checks WavReader.Decode against WAV files built in memory. Wav writes a minimal PCM file: a
 * 12-byte RIFF/WAVE header, a 24-byte fmt chunk and an 8-byte data header, then the samples
 * little-endian, and returns the stream rewound to its start. The tests check the format fields,
 * the splitting of interleaved samples per channel, a stream cut inside the data, and the error
 * reported for an unsupported bit depth.
 */
using System.IO;
using System.Text;
using WavValidator;
using Xunit;

namespace WavValidator.Tests
{
    public class WavReaderTests
    {
        private static MemoryStream Wav(ushort channels, ushort bits, short[] samples)
        {
            MemoryStream stream = new MemoryStream();
            // leaveOpen is true, so disposing the writer would not close the stream the helper
            // returns.
            BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true);
            // Example: 6 samples at 16 bits give 12 data bytes.
            int dataSize = samples.Length * bits / 8;
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: 4 bytes of "WAVE", the 24-byte fmt
            // chunk and the 8-byte data header make 36, plus the data.
            writer.Write(36 + dataSize);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            // Format tag 1 is PCM, which the first test reads back as FormatTag.
            writer.Write((ushort)1);
            writer.Write(channels);
            writer.Write(8000);
            // Byte rate: for stereo 16-bit, 8000 × 2 × 2 = 32000.
            writer.Write(8000 * channels * bits / 8);
            // Block align is the bytes in one frame, 4 for stereo 16-bit.
            writer.Write((ushort)(channels * bits / 8));
            writer.Write(bits);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            foreach (short sample in samples)
            {
                // Any size other than 16 writes each sample as one byte. The 24-bit test passes no
                // samples, so only its header matters.
                if (bits == 16) writer.Write(sample); else writer.Write((byte)sample);
            }
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void DecodeSplitsInterleavedSamplesPerChannel()
        {
            // The samples are interleaved as left, right pairs: 1/-1, 2/-2, 3/-3.
            WaveAudio audio = new WavReader().Decode(Wav(2, 16, new short[] { 1, -1, 2, -2, 3, -3 }));

            Assert.Null(audio.ErrorMessage);
            Assert.Equal(1, audio.FormatTag);
            Assert.Equal(2, audio.Channels);
            Assert.Equal(8000u, audio.SamplesPerSecond);
            Assert.Equal(16u, audio.BitsPerSample);
            Assert.Equal(new float[] { 1, 2, 3 }, audio.ChannelData(0));
            Assert.Equal(new float[] { -1, -2, -3 }, audio.ChannelData(1));
        }

        [Fact]
        public void StreamEndingInsideTheDataKeepsWholeFrames()
        {
            MemoryStream stream = Wav(2, 16, new short[] { 1, -1, 2, -2, 3, -3 });
            // Cutting 2 bytes removes the last right sample (-3), so the final frame is incomplete
            // and the reader drops it on both channels.
            stream.SetLength(stream.Length - 2);

            WaveAudio audio = new WavReader().Decode(stream);

            Assert.Equal(new float[] { 1, 2 }, audio.ChannelData(0));
            Assert.Equal(new float[] { -1, -2 }, audio.ChannelData(1));
        }

        [Fact]
        public void UnsupportedSampleSizeIsReported()
        {
            // A 24-bit header with no data must be reported through ErrorMessage, not thrown.
            WaveAudio audio = new WavReader().Decode(Wav(1, 24, new short[0]));

            Assert.Equal("Wav sample format is not supported", audio.ErrorMessage);
        }
    }
}
