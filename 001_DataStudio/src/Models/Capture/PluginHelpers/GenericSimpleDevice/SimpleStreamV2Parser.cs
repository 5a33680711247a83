/*
 * Checks one framed packet at a time and extracts its payload. ParseData checks the sync byte,
 * reads the channel and a 32-bit sequence number, compares the declared length with the caller's
 * expected payload size, verifies an XOR CRC through CheckCrc, and copies the payload into
 * ProcessedBuffer, returning a STATUS_ code. A one-slot semaphore lets only one parse run at a
 * time, and each return path releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataStudio.Support;

namespace DataStudio.Models.Capture.PluginHelpers.GenericSimpleDevice
{
    public class SimpleStreamV2Parser
    {
        /// <summary>
        /// Nine header bytes (sync, two length bytes, reserved, channel, four sequence bytes) plus
        /// one trailing CRC byte.
        /// </summary>
        public const int TOTAL_OVERHEAD_BYTES = 10;

        public const int SYNC_BYTE_VAL = 0xFF;

        private SemaphoreSlim parseSemaphoreSlim = new SemaphoreSlim(1);

        /// <summary>
        /// The length field counts these six bytes, reserved through sequence, plus the payload,
        /// but not the CRC.
        /// </summary>
        private const int HEADER_BYTES_AFTER_LENGTH = 6;
        private const int SYNC_INDEX = 0;
        private const int LENGTH_INDEX = 1;
        private const int RESERVED_INDEX = 3;
        private const int CHANNEL_INDEX = 4;
        private const int SEQ_INDEX = 5;
        private const int DATA_INDEX = 9;

        public const int STATUS_PARSE_OK = 0;
        public const int STATUS_SYNC_FAIL = -2;
        public const int STATUS_CRC_FAIL = -3;
        public const int STATUS_LENGTH_FAIL = -4;
        public const int STATUS_OTHER_FAIL = -5;


        public uint Sequence { get; set; }
        public uint PrevSequence { get; set; }
        public byte Channel { get; set; }
        public byte[] ProcessedBuffer { get; private set; }

        public async Task<int> ParseData(byte[] dataBuf, int expectedDataLength)
        {
            await parseSemaphoreSlim.WaitAsync();

            if (dataBuf.Length < DATA_INDEX)
            {
                parseSemaphoreSlim.Release();
                return STATUS_LENGTH_FAIL;
            }

            if (dataBuf[SYNC_INDEX] != SYNC_BYTE_VAL)
            {
                parseSemaphoreSlim.Release();
                return STATUS_SYNC_FAIL;
            }
            // Sequence and Channel change even when the packet is later rejected; PrevSequence and
            // ProcessedBuffer change only on success.
            Sequence = BitConverter.EndianBitConverter.LittleEndian.ToUInt32(dataBuf, SEQ_INDEX);
            Channel = dataBuf[CHANNEL_INDEX];
            ushort length = BitConverter.EndianBitConverter.LittleEndian.ToUInt16(dataBuf, LENGTH_INDEX);

            // Example: expectedDataLength 12 requires length 18; the payload is bytes 9 to 20, the
            // CRC sits at 3 + 18 = 21, and the frame is 22 bytes.
            var expectedPacketSize = expectedDataLength + HEADER_BYTES_AFTER_LENGTH;
            if (length != expectedPacketSize)
            {
                LogManager.Error($"Expected {expectedPacketSize}. Length parsed: {length}. Discarding.");
                
                parseSemaphoreSlim.Release();

                return STATUS_LENGTH_FAIL;
            }

            // In a buffer too short for its declared length, the CRC read goes out of range first,
            // and that exception is returned as STATUS_LENGTH_FAIL.
            try
            {
                bool crcOk = CheckCrc(dataBuf, length);
                if (crcOk)
                {
                    var dataSegment = new ArraySegment<byte>(dataBuf, DATA_INDEX, (length - HEADER_BYTES_AFTER_LENGTH));
                    ProcessedBuffer = dataSegment.ToArray();
                }
                else
                {
                    return STATUS_CRC_FAIL;
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                return STATUS_LENGTH_FAIL;
            }

            finally
            {
                parseSemaphoreSlim.Release();
            }

            PrevSequence = Sequence;
            return STATUS_PARSE_OK;
        }

        public static bool CheckCrc(IReadOnlyList<byte> data, int length)
        {
            byte crc = 0;
            // The XOR runs from the reserved byte up to, not including, the buffer's last byte.
            byte receivedCrc = data[RESERVED_INDEX + length];
            for (var i = RESERVED_INDEX; i < data.Count - 1; i++)
            {
                crc ^= data[i];
            }
            var result =  (crc == receivedCrc);
            if (!result)
            {
                LogManager.Error($"CRC match failed. Expected: {crc}. Received: {receivedCrc}. Discarding.");
            }
            return result;
        }
    }
}
