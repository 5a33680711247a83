/*
 * Splits a file into numbered blocks for upload and computes CRC16 values. TransactionId and
 * BlockSize must be set before CreateDataBlocks runs. It fills BlocksToSend with full blocks plus
 * one shorter final block, then stores the whole-file CRC in FileCrc16 and the CRC of each block.
 */
using System.Collections.Generic;
using System.Linq;


namespace TelsaNo.Topics.Storage
{
    public class StorageFileSendData
    {
        public uint TransactionId { get; set; }
        public uint TotalSize { get; set; }
        public uint BlockSize { get; set; }
        public ushort FileCrc16 { get; set; }
        public string FileName { get; set; }
        
        /// <summary>
        /// CreateDataBlocks appends here without clearing, so a second call adds a duplicate set of
        /// blocks.
        /// </summary>
        public List<StorageFileDataBlock> BlocksToSend { get; set; } = new List<StorageFileDataBlock>();

        private void CalculateBlockCrcData()
        {
            // Loop through file data block and calculate the CRC16 of each block 
            foreach (var d in BlocksToSend)
            {
                d.DataBlockCrc16 = Crc16.CalculateCrc(d.ByteBuffer);
            }

        }

        public void CreateDataBlocks(byte[] fileDataBytes)
        {
            // For a 2500-byte file with BlockSize 1024, this gives 2 full blocks with 452 bytes
            // left over. Blocks 0 and 1 hold 1024 bytes and block 2 holds 452. A BlockSize of 0
            // throws DivideByZeroException.
            int NumberOfFullBlocks = (int)(fileDataBytes.Length / BlockSize);
            long remainingBytes = fileDataBytes.Length % BlockSize;

            for (int i = 0; i < NumberOfFullBlocks; i++)
            {
                StorageFileDataBlock dataBlock = new StorageFileDataBlock()
                {
                    ActualSize = (ushort)BlockSize,
                    BlockNumber = (uint)i,
                    TransactionId = this.TransactionId
                };
                // Block i starts at byte i × ActualSize, so block 1 of the example covers bytes
                // 1024 to 2047.
                dataBlock.ByteBuffer = fileDataBytes.Skip(i * dataBlock.ActualSize).Take(dataBlock.ActualSize).ToArray();
                this.BlocksToSend.Add(dataBlock);
            }

            // A file that is an exact multiple of BlockSize gets no short final block.
            if (remainingBytes != 0)
            {
                StorageFileDataBlock dataBlock = new StorageFileDataBlock()
                {
                    ActualSize = (ushort)remainingBytes,
                    BlockNumber = (uint)NumberOfFullBlocks,
                    TransactionId = this.TransactionId
                };

                // The final block takes every byte after the full blocks, so its length equals
                // remainingBytes.
                dataBlock.ByteBuffer = fileDataBytes.Skip((int)(NumberOfFullBlocks * this.BlockSize)).ToArray();
                this.BlocksToSend.Add(dataBlock);
            }

            this.FileCrc16 = Crc16.CalculateCrc(fileDataBytes);
            // This runs last because each block's CRC needs its ByteBuffer filled first.
            this.CalculateBlockCrcData();
        }

    }
  


}
