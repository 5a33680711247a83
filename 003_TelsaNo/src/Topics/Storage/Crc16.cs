/*
 * Computes a 16-bit CRC over a byte array, most significant bit first, using polynomial 0x1021 and
 * a starting value of zero, so an empty array gives 0.
 */
using System;

namespace TelsaNo.Topics.Storage
{
    public static class Crc16
    {
        public static UInt16 CalculateCrc(byte[] data)
        {
            UInt16 crc = 0;

            foreach (byte thisbyte in data)
            {
                crc ^= (UInt16)(thisbyte << 8);
                for (int i = 0; i < 8; i++)
                {
                    // When the top bit is set, the shift pushes it out and the polynomial is XORed
                    // in. The UInt16 cast drops bit 16.
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }


            }

            return crc;
        }
    }
}
