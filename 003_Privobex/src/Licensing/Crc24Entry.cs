using System;

namespace Privobex.Licensing
{
    /// <summary>
    /// The 24-bit CRC field of a license key: a CRC-24 (RFC 4880) of the key's other bits.
    /// </summary>
    public sealed class Crc24Entry : Entry
    {
        private readonly bool[] bits;

        public Crc24Entry(bool[] bits, int startIndex)
            : base(bits, startIndex, 24)
        {
            this.bits = bits;
        }

        /// <summary>
        /// Refuses the key unless this field equals the CRC-24 of the key's other bits.
        /// </summary>
        /// <exception cref="InvalidOperationException">The CRC does not match.</exception>
        public void ValidateCrc()
        {
            int crc = 0xB704CE;
            int bitCount = 0;
            int current = 0;
            for (int i = 0; i < this.bits.Length; i++)
            {
                if (i >= this.StartIndex && i < this.StartIndex + this.Length)
                    continue;

                current = (current << 1) | (this.bits[i] ? 1 : 0);
                if (++bitCount % 8 == 0)
                {
                    crc = Update(crc, current);
                    current = 0;
                }
            }

            if (bitCount % 8 != 0)
                crc = Update(crc, current << (8 - bitCount % 8));

            if ((crc & 0xFFFFFF) != this.Value)
                throw new InvalidOperationException("The license key's CRC does not match.");
        }

        private static int Update(int crc, int octet)
        {
            crc ^= octet << 16;
            for (int i = 0; i < 8; i++)
            {
                crc <<= 1;
                if ((crc & 0x1000000) != 0)
                    crc ^= 0x1864CFB;
            }
            return crc;
        }
    }
}
