/*
 * Writes a WaveAudio back out as a RIFF WAVE stream, in the same field order WavReader reads: RIFF
 * header, format chunk, data chunk header, then interleaved samples. TotalSize and DataSize are
 * written as stored, not recomputed from the sample arrays.
 */
using System;
using System.Text;
using System.IO;

namespace WavValidator
{
    public class WavWriter
    {
        public void Encode(WaveAudio audio, Stream dataStream)
        {
            BinaryWriter writer = new BinaryWriter(dataStream);

            writer.Write((byte)82);
            writer.Write((byte)73);
            writer.Write((byte)70);
            writer.Write((byte)70);
            writer.Write(BitConverter.GetBytes(audio.TotalSize));
            writer.Write((byte)87);
            writer.Write((byte)65);
            writer.Write((byte)86);
            writer.Write((byte)69);
            writer.Write((byte)102);
            writer.Write((byte)109);
            writer.Write((byte)116);
            writer.Write((byte)32);
            writer.Write(audio.ChunkSize);
            writer.Write(audio.FormatTag);
            writer.Write(audio.Channels);
            writer.Write(audio.SamplesPerSecond);
            writer.Write(audio.AverageBytesPerSecond);
            writer.Write(audio.BlockAlign);
            // The format body mirrors the reader's ChunkSize branches; sizes other than 16 or 40
            // write BitsPerSample as a full 4-byte uint, which is what the reader's 18 case reads
            // back.
            if (audio.ChunkSize == 16)
            {
               writer.Write((ushort)audio.BitsPerSample);
            }
            else if (audio.ChunkSize == 40)
            {
                writer.Write((ushort)audio.BitsPerSample);
                writer.Write(audio.ExtensionSize);
                writer.Write(audio.ValidBitsPerSample);
                writer.Write(audio.ChannelMask);
                writer.Write(audio.SubFormatGuid.ToByteArray());
            }
            else
            {
                writer.Write(audio.BitsPerSample);
            }
            writer.Write((byte)100);
            writer.Write((byte)97);
            writer.Write((byte)116);
            writer.Write((byte)97);
            writer.Write((uint)audio.DataSize);

            // The frame count comes from channel 0, which must exist or ChannelData throws; each
            // frame writes one sample per channel in order, and widths other than 8, 16 or 32 bits
            // write no samples.
            float[] c1 = audio.ChannelData(0);
            for (int i = 0; i < c1.Length; i++)
            {
                for (int c = 0; c < audio.Channels; c++)
                {
                    switch (audio.BitsPerSample)
                    {
                        case 8:
                            writer.Write((byte)audio.ChannelData(c)[i]);
                            break;
                        case 16:
                            writer.Write(BitConverter.GetBytes((Int16)audio.ChannelData(c)[i]));
                            break;
                        case 32:
                            writer.Write(BitConverter.GetBytes(audio.ChannelData(c)[i]));
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
