using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet
{
    public class MqttsnRawPacket : LogHelper, IDisposable
    {
        // [from:to] or [client port : gateway port}
        public string DirectionFrom;  
        public string DirectionTo;
        public string DecodedText;
        public bool DecodeOk;
        public bool DecodeFail;

        public MqttsnMsgType MsgType;
        public  byte[] DataBytes;
        // time in MS when the read happened
        // from environment.
        public uint LastTxRxTimeStamp;
        public readonly int ShortTimeout = 500;
        public readonly int LongTimeout = 5000;

        /// <summary>
        /// Largest packet length accepted when reading; longer declared lengths set DecodeFail in
        /// PacketLength.
        /// </summary>
        static public readonly int MaxRxTx = 1088;
        
        // zero based
        public int RdWrCursor;
        public int BytesPresent
        {
            get
            {
                if (DataBytes == null)
                {
                    return (0);
                }
                else
                {
                    return (this.DataBytes.Length);
                }
            }
        }
        
        /// <summary>
        /// Falls back to a hex form when the type cannot be turned into text, so the log title is
        /// always produced.
        /// </summary>
        public string SafeTypeName
        {
            get
            {
                string dec;
                try
                {
                    dec = this.MsgType.ToString();
                }
                catch (Exception)
                {
                    dec = String.Format("UNKNOWN(0x{0:02x})", (int)this.MsgType);
                }
                return (dec);
            }
        }

        public string Title
        {
            get
            {
                // Example result: "a->b Publish " followed by the decoded summary.
                return (this.DirectionFrom + "->" + this.DirectionTo + " " + SafeTypeName + " " + this.DecodedText);
            }
        }

        // constructor
        public MqttsnRawPacket(string from, string to) : base()
        {
            this.DecodedText = "";
            this.DirectionFrom = from;
            this.DirectionTo = to;
            this.MsgType = MqttsnMsgType.Unknown;
            // Clear below replaces this buffer with an empty one, so a new packet always starts
            // with no bytes.
            this.DataBytes = new byte[MaxRxTx];
            this.LastTxRxTimeStamp = (uint)Environment.TickCount;
            Clear();
        }

        // see  [MQTT-SN], Part 3 Table 2
        public void TimeoutCheck()
        {
            if (DataBytes.Length == 0)
            {
                return;
            }
            int diff;
            // TickCount wraps, and the stored value is a uint cast back to int, so the difference
            // stays right across a wrap as long as the gap is under about 24 days.
            diff = Environment.TickCount - (int)LastTxRxTimeStamp;
            if (diff < ShortTimeout)
            {
                return;
            }
            this.HexDump(LogLevel.Error, "TIMEOUT: " + Title);
            // A partly received packet that has waited longer than ShortTimeout is logged and
            // dropped, so a new datagram starts a fresh packet.
            Clear();
        }

        /// <summary>
        /// An idle packet may wait the long timeout; once some bytes have arrived the rest must
        /// come within the short one.
        /// </summary>
        public int GetTimeout()
        {
            if (DataBytes.Length == 0)
            {
                return (LongTimeout);
            }
            return (ShortTimeout);
        }

        // free up any resources
        public void Dispose()
        {
            
        }

        public void Clear()
        {
            this.DecodeFail = false;
            this.DecodeOk = false;
            this.RdWrCursor = 0;
            this.DataBytes = new Byte[0];
        }

        /// <summary>
        /// Technically the packet length can range from: 2 .. 65536
        /// </summary>
        public int PacketLength
        {
            get
            {
                if (DataBytes.Length < 1)
                {
                    HexDump(LogLevel.Error, "short-packet-error");
                    this.DecodeFail = true;
                    return (-1);
                }

                // [xx][hh][ll][xxxxxxxxxx]
                int len = (int)DataBytes[0];
                // A first byte of 1 marks the three-byte form: the next two bytes hold the length
                // big-endian, e.g. 01 01 2C gives 300.
                if (len == 1)
                {
                    if (DataBytes.Length < 3)
                    {
                        HexDump(LogLevel.Error, "Requre 3 bytes for length");
                        this.DecodeFail = true;
                        return (-1);
                    }
                    len  = (DataBytes[1] & 0xff) * 256;
                    len += (DataBytes[2] & 0xff);
                } 

                // [hh][xxxxxxxxxx]
                else if (len == 0)  
                {
                    HexDump(LogLevel.Error, "NULL packet length-illegal");
                    this.DecodeFail = true;
                    return (-1);
                }

                // The declared length counts the whole packet, including the length bytes
                // themselves.
                if (len > MaxRxTx)
                {
                    HexDump(LogLevel.Error, String.Format("invalid length: {0}", len));
                    this.DecodeFail = true;
                    return (-1);
                }
                return (len);
            }
        }

        public void ParseReset()
        {
            if (this.DataBytes.Length < 2)
            {
                throw new InvalidOperationException();
            }
            // The cursor skips the length prefix, leaving it on the type byte: offset 3 for the
            // long form, 1 for the short form.
            if (DataBytes[0] == 1)
            {
                this.RdWrCursor = 3;
            }
            else
            {
                this.RdWrCursor = 1;
            }
        }

        public MqttsnMsgType ReadPacketType()
        {
            ParseReset();
            return ((MqttsnMsgType)Rd8());
        }
        
        public void HexDump(LogLevel level, string title)
        {
            LogHexDump(level, this.Title + " " + title, this.DataBytes);
        }

        public void HexDump(LogLevel level)
        {
            LogHexDump(level, this.Title, this.DataBytes);
        }

        /// <summary>
        /// Append data from the datagram that was received.
        /// </summary>
        /// <param name="src">bytes that came in</param>
        public void RxMoreBytes(byte[] src)
        {
            // Arrays are immutable in size, so each append copies both old and new bytes into a
            // fresh array.
            byte[] newDataBytes = new byte[DataBytes.Length + src.Length];
            DataBytes.CopyTo(newDataBytes, 0);
            src.CopyTo(newDataBytes, DataBytes.Length);
            DataBytes = newDataBytes;

            // time is reset here.
            LastTxRxTimeStamp = (uint)Environment.TickCount;
        }

        public int RxNeedCount
        {
            get
            {
                // Two bytes are enough to learn the short-form length and the type.
                if (DataBytes.Length == 0)
                {
                    // [len][type]
                    return (2);
                }

                int len;
                len = (int)DataBytes[0];
                if (len == 1)
                {
                    // For the long form, the length is not known until three bytes are present;
                    // ask only for the missing prefix bytes first.
                    len = 3 - DataBytes.Length;
                    if (len > 0)
                    {
                        // still need a few bytes.
                        return (len);
                    }
                }

                len = this.PacketLength;

                if (len < 0)
                {
                    return (-1);
                }
                
                // Zero means the packet is complete; a negative result means more bytes arrived
                // than the header declared.
                len = len - this.DataBytes.Length;
                return (len);
            }
        }
        
        /// <summary>
        /// Read a single 8 bit byte
        /// </summary>
        /// <returns>the byte</returns>
        /// <exception cref="MqttsnRdError"></exception>
        public int Rd8()
        {
            // The cursor is advanced before the bounds check, so after a failed read it already
            // points past the end.
            RdWrCursor += 1;
            if (RdWrCursor > DataBytes.Length)
            {
                throw new MqttsnRdError();
            }
            return DataBytes[RdWrCursor - 1] & 0x00ff;
        }

        /// <summary>
        /// Add a single 8 byte value;
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="MqttsnWrError"></exception>
        public void Wr8(int value)
        {
            RdWrCursor += 1;
            // As in Rd8, the cursor may reach the buffer length once the last byte is written.
            if (RdWrCursor > DataBytes.Length)
            {
                throw new MqttsnWrError();
            }
            DataBytes[RdWrCursor - 1] = (byte)value;
        }

        /// <summary>
        /// Read a single 16 bit value
        /// </summary>
        /// <returns>16bit value</returns>
        /// <exception cref="MqttsnRdError"></exception>
        public int Rd16()
        {
            int val1;
            int val2;
            val1 = this.Rd8();
            val2 = this.Rd8();
            // Big-endian: the first byte read is the high byte, e.g. 12 34 gives 0x1234.
            val1 <<= 8;
            val1 += val2;
            return (val1);
        }

        public void Wr16(int value)
        {
            this.Wr8(value >> 8);
            // The cast to byte keeps only the low 8 bits, so no masking is needed.
            this.Wr8(value);
        }

        /// <summary>
        /// Read a 32 bit value
        /// </summary>
        /// <returns>32bit value</returns>
        /// <exception cref="MqttsnRdError"></exception>
        public uint Rd32()
        {
            uint val1;
            uint val2;
            val1 = (uint)Rd16();
            val2 = (uint)Rd16();
            val1 <<= 16;
            val1 |= val2;
            return (val1);
        }

        /// <summary>
        /// Add an 32 bit value.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="MqttsnWrError"></exception>
        public void Wr32(uint value)
        {
            this.Wr16((int)(value >> 16));
            this.Wr16((int)value);
        }

        /// <summary>
        /// Read a 64 bit value.
        /// </summary>
        /// <returns>a 64 bit value</returns>
        /// <exception cref="MqttsnRdError"></exception>
        public ulong Rd64()
        {
            uint val1;
            uint val2;
            ulong ret;
            val1 = Rd32();
            val2 = Rd32();
            ret = val1;
            ret <<= 32;
            ret |= val2;
            return (ret);
        }

        /// <summary>
        /// Add a 64 bit value.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="MqttsnWrError"></exception>
        public void Wr64(ulong value)
        {
            this.Wr32((uint)(value >> 32));
            this.Wr32((uint)value);
        }

        /// <summary>
        /// Write a string
        /// </summary>
        /// <param name="s"></param>
        public void WrString(string s)
        {
            byte[] r;
            // Characters outside ASCII become '?', so the byte count always equals the string
            // length.
            r = Encoding.ASCII.GetBytes(s);
            this.WrBytes(r, 0, r.Length);
        }

        /// <summary>
        /// Add a variable amount of bytes.
        /// </summary>
        /// <param name="src">byte(s)</param>
        /// <param name="startIndex">usually: zero</param>
        /// <param name="count"># to copy</param>
        /// <exception cref="MqttsnWrError"></exception>
        public void WrBytes(byte[] src, int startIndex, int count)
        {
            while (count > 0)
            {
                this.Wr8(src[startIndex]);
                startIndex++;
                count -= 1;
            }
        }

        /// <summary>
        /// read a buffer of bytes.
        /// </summary>
        /// <param name="dst">buffer</param>
        /// <param name="startIndex">usually: zero</param>
        /// <param name="count">bytes to read</param>
        /// <exception cref="MqttsnRdError">read past the end of the packet.</exception>
        public void RdBuf(byte[] dst, int startIndex, int count)
        {
            while (count > 0)
            {
                dst[startIndex] = (byte)Rd8();
                startIndex++;
                count -= 1;
            }
        }

        /// <summary>
        /// skip a certain amount of bytes.
        /// </summary>
        /// <param name="n"># of bytes to skip</param>
        /// <exception cref="IndexOutOfRangeException">read past the end of the packet.</exception>
        public void RdSkip(int n)
        {
            RdWrCursor += n;
            if (RdWrCursor > DataBytes.Length)
            {
                DecodeFail = true;
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// get remaining length.
        ///  ie: max length - cursor
        /// </summary>
        /// <returns></returns>
        public int RdGetRemainingLength()
        {
            return (DataBytes.Length - this.RdWrCursor);
        }

        /// <summary>
        /// Read a byte array.
        /// </summary>
        /// <param name="expectedLen">
        /// -1 = read to end.
        /// else: expected length    
        /// </param>
        /// <returns></returns>
        public byte[] RdByteArray(int expectedLen)
        {
            if (expectedLen < 0)
            {
                // A negative length means take every byte left after the cursor.
                expectedLen = RdGetRemainingLength();
            }
            byte[] bytes;
            bytes = new byte[expectedLen];
            RdBuf(bytes, 0, expectedLen);
            return (bytes);
        }

        /// <summary>
        /// Read a string.
        /// </summary>
        /// <param name="expectedLength">
        ///  -1 = read rest       
        /// </param>
        /// <returns></returns>
        public MqttsnStringByteConverter RdString(int expectedLength)
        {
            bool display;
            int n;

            display = true;

            if (expectedLength < 0)
            {
                expectedLength = RdGetRemainingLength();
            }

            byte[] workspace;
            workspace = new byte[expectedLength];

            for (n = 0; n < expectedLength; n++)
            {
                byte b;
                b = (byte)Rd8();
                workspace[n] = b;
                // The bytes are kept as text only if every one is printable ASCII (0x20 to 0x7e);
                // otherwise they are kept as raw bytes.
                if (b < 0x20) display = false;
                if (b > 0x7e) display = false;
            }

            MqttsnStringByteConverter a;
            if (display)
            {
                a = new MqttsnStringByteConverter(Encoding.ASCII.GetString(workspace));
            }
            else
            {
                a = new MqttsnStringByteConverter(workspace);
            }

            return (a);
        }
    }
}
