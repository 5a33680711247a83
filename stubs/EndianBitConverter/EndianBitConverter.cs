// Stand-in for the EndianBitConverter package, which no registry serves: converts numbers to and from bytes in little- or big-endian order.
using System;

namespace BitConverter
{
    /// <summary>
    /// Byte conversions in a fixed byte order, whatever the machine's order is.
    /// </summary>
    public abstract class EndianBitConverter
    {
        public static EndianBitConverter LittleEndian { get; } = new Ordered(true);
        public static EndianBitConverter BigEndian { get; } = new Ordered(false);

        private readonly bool isLittleEndian;

        private EndianBitConverter(bool isLittleEndian)
        {
            this.isLittleEndian = isLittleEndian;
        }

        public byte[] GetBytes(short value) => Order(System.BitConverter.GetBytes(value));
        public byte[] GetBytes(ushort value) => Order(System.BitConverter.GetBytes(value));
        public byte[] GetBytes(uint value) => Order(System.BitConverter.GetBytes(value));
        public byte[] GetBytes(ulong value) => Order(System.BitConverter.GetBytes(value));

        public short ToInt16(byte[] value, int startIndex) => System.BitConverter.ToInt16(Read(value, startIndex, 2));
        public ushort ToUInt16(byte[] value, int startIndex) => System.BitConverter.ToUInt16(Read(value, startIndex, 2));
        public uint ToUInt32(byte[] value, int startIndex) => System.BitConverter.ToUInt32(Read(value, startIndex, 4));
        public ulong ToUInt64(byte[] value, int startIndex) => System.BitConverter.ToUInt64(Read(value, startIndex, 8));

        /// <summary>
        /// Copies size bytes from startIndex in machine order. Throws ArgumentOutOfRangeException when
        /// they run past the end of value.
        /// </summary>
        private byte[] Read(byte[] value, int startIndex, int size) => Order(value.AsSpan(startIndex, size).ToArray());

        private byte[] Order(byte[] bytes)
        {
            if (isLittleEndian != System.BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        private sealed class Ordered : EndianBitConverter
        {
            public Ordered(bool isLittleEndian) : base(isLittleEndian)
            {
            }
        }
    }
}
