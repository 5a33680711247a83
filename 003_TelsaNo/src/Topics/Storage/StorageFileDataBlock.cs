/*
 * Holds one received block of file data with its ids, its size and the CRC the sender reported.
 * CheckCrc recomputes the CRC and stores whether it matches.
 */
using System;

namespace TelsaNo.Topics.Storage
{
    public class StorageFileDataBlock
    {
        public UInt32 TransactionId { get; set; }
        public UInt32 BlockNumber { get; set; }
        public UInt16 ActualSize { get; set; }

        public UInt16 DataBlockCrc16 { get; set; }

        public byte[] ByteBuffer { get; set; }

        public bool ReceivedCrcMatches { get; set; }

        public bool CheckCrc()
        {
            // The CRC covers all of ByteBuffer; ActualSize plays no part in the check.
            UInt16 calculatedCrc = Crc16.CalculateCrc(ByteBuffer);

            ReceivedCrcMatches = (calculatedCrc == DataBlockCrc16);

            return ReceivedCrcMatches;
        }
    }
}
