/*
 * Parses a RIFF WAVE stream into a WaveAudio: it checks the RIFF id, reads the total size and form
 * type, and only for WAVE goes on to the format chunk and then the sample data. All reads go
 * forward through one BinaryReader, so the steps must run in file order. Results build up in the
 * _format field, which Decode resets and returns; unsupported layouts are reported through
 * ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace WavValidator
{
    public class WavReader
    {
        private string _type = "";
        private WaveAudio _format = new WaveAudio();

        public WaveAudio Decode(Stream dataStream)
        {
            // Reset both fields so a reused reader starts without leftover values;
            // InitializeChannel uses Dictionary.Add and would otherwise hit keys already present.
            _type = "";
            _format = new WaveAudio();
            BinaryReader reader = new BinaryReader(dataStream);

            // If the first four bytes are not RIFF, the freshly reset WaveAudio is returned with
            // default values and no ErrorMessage.
            if (CheckHeader(reader))
            {
                GetSize(reader);
                GetType(reader);

                if (_type == "WAVE")
                {
                    GetWaveFormat(reader);
                    GetWaveData(reader);
                }
            }

            return _format;
        }

        private void GetWaveData(BinaryReader reader)
        {
            // Optional chunks are recognised only in the fixed order bext, fact, FLLR, LIST, each
            // at most once; any other id here means no data chunk is read and the channels stay
            // empty.
            string dataId = ReadByteToString(reader, 4);
            if (dataId == "bext")
            {
                _format.ErrorMessage = "Broadcast wav format files are not supported";
                uint dataSize = reader.ReadUInt32();
                SkipBytes(reader, dataSize);
                dataId = ReadByteToString(reader, 4);
                return;
            }
            if (dataId == "fact")
            {
                uint factSize = reader.ReadUInt32();
                SkipBytes(reader, factSize);
                dataId = ReadByteToString(reader, 4);
            }
            
            if(dataId== "FLLR")
            {
                uint chunkSize = reader.ReadUInt32();
                SkipBytes(reader, chunkSize);
                dataId = ReadByteToString(reader, 4);
            }

            if (dataId == "LIST")
            {
                uint chunkSize = reader.ReadUInt32();
                SkipBytes(reader, chunkSize);
                dataId = ReadByteToString(reader, 4);
            }

            if (dataId == "data")
            {
                uint dataSize = reader.ReadUInt32();
                _format.DataSize = (int)dataSize;
                // Sample width in whole bytes: 16 bits gives 2, while 24 bits gives 3 and is
                // rejected below, as is 0 from an unrecognised format chunk size.
                uint bytes = _format.BitsPerSample / 8;
                if (_format.Channels == 0 || (bytes != 1 && bytes != 2 && bytes != 4))
                {
                    _format.ErrorMessage = "Wav sample format is not supported";
                    return;
                }
                List<List<float>> channels = new List<List<float>>();
                for (int c = 0; c < _format.Channels; c++)
                {
                    channels.Add(new List<float>());
                }
                long totalsize = 0;
                try
                {
                // Reads whole interleaved frames while one more fits in the declared size; e.g.
                // dataSize 10, 2 channels, 16 bits: 4-byte frames stop at 8 because 12 > 10,
                // leaving 2 bytes unread.
                while (totalsize + bytes * _format.Channels <= dataSize)
                {
                    for (int c = 0; c < _format.Channels; c++)
                    {
                        float value = 0;
                        switch (bytes)
                        {
                            case 1:
                                // 8-bit samples are kept as unsigned 0 to 255, 16-bit as signed
                                // integers and 32-bit as floats, all without scaling.
                                value = reader.ReadByte();
                                break;
                            case 2:
                                value = reader.ReadInt16();
                                break;
                            case 4:
                                value = reader.ReadSingle();
                                break;
                        }
                        channels[c].Add(value);
                        totalsize += bytes;
                    }
                }
                }
                catch (EndOfStreamException)
                {
                }
                // A stream that ends inside a frame keeps only the whole frames.
                int frames = channels.Min(channel => channel.Count);
                for (int c = 0; c < _format.Channels; c++)
                {
                    _format.InitializeChannel(c, channels[c].Take(frames).ToArray());
                }
            }
        }


        private void GetWaveFormat(BinaryReader reader)
        {
            _format.GroupId = ReadByteToString(reader, 4);
            _format.ChunkSize = reader.ReadUInt32();
            // JUNK and then bext are each skipped once in that order and record an ErrorMessage,
            // but parsing carries on with the following chunk.
            if (_format.GroupId == "JUNK")
            {
                _format.ErrorMessage = "Wav file not formatted properly";
                SkipBytes(reader, _format.ChunkSize);
                _format.GroupId = ReadByteToString(reader, 4);
                _format.ChunkSize = reader.ReadUInt32();
            }
            if (_format.GroupId == "bext")
            {
                _format.ErrorMessage = "Broadcast wav format files are not supported";
                SkipBytes(reader, _format.ChunkSize);
                _format.GroupId = ReadByteToString(reader, 4);
                _format.ChunkSize = reader.ReadUInt32();
            }
            _format.FormatTag = reader.ReadUInt16();
            _format.Channels = reader.ReadUInt16();
            _format.SamplesPerSecond = reader.ReadUInt32();
            _format.AverageBytesPerSecond = reader.ReadUInt32();
            _format.BlockAlign = reader.ReadUInt16();
            // The chunk size decides what follows BlockAlign: 16 reads a 2-byte bit depth, 18
            // reads 4 bytes, 40 adds the extension fields and GUID; other sizes leave
            // BitsPerSample at 0.
            if (_format.ChunkSize == 16)
            {
                _format.BitsPerSample = reader.ReadUInt16();
            }
            else if (_format.ChunkSize == 18)
            {
                _format.BitsPerSample = reader.ReadUInt32();
            }
            else if (_format.ChunkSize == 40)
            {
                _format.BitsPerSample = reader.ReadUInt16();
                _format.ExtensionSize = reader.ReadUInt16();
                _format.ValidBitsPerSample = reader.ReadUInt16();
                _format.ChannelMask = reader.ReadUInt32();
                _format.SubFormatGuid = ReadByteToGuid(reader);
            }
        }

        private void GetSize(BinaryReader reader)
        {
            _format.TotalSize = reader.ReadInt32();
        }

        private void GetType(BinaryReader reader)
        {
            _type = ReadByteToString(reader, 4);
        }

        private bool CheckHeader(BinaryReader reader)
        {
            return ReadByteToString(reader, 4) == "RIFF";
        }

        private string ReadByteToString(BinaryReader reader,int size)
        {
            // Reads four bytes and decodes them with Encoding.Default so chunk ids can be compared
            // with string literals.
            byte[] bytes = new byte[4];
            reader.Read(bytes, 0, 4);
            return Encoding.Default.GetString(bytes);
        }

        private void SkipBytes(BinaryReader reader, long count)
        {
            byte[] buffer = new byte[4096];
            // Discards in 4096-byte pieces, e.g. 10000 bytes as 4096, 4096 and 1808; a zero-byte
            // read means the stream ended and stops the loop.
            while (count > 0)
            {
                int read = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (read == 0)
                {
                    break;
                }
                count -= read;
            }
        }

        private Guid ReadByteToGuid(BinaryReader reader)
        {
            byte[] bytes = new byte[16];
            reader.Read(bytes, 0, 16);
            return new Guid(bytes);
        }
    }
}
