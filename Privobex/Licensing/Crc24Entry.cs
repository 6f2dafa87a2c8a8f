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
            // Keeps the whole key's bit array, not only this field, so the other bits can be
            // checksummed.
            this.bits = bits;
        }

        /// <summary>
        /// Refuses the key unless this field equals the CRC-24 of the key's other bits.
        /// </summary>
        /// <exception cref="InvalidOperationException">The CRC does not match.</exception>
        public void ValidateCrc()
        {
            // RFC 4880's CRC-24, fed the key's other bits one at a time, the most significant first
            int crc = 0xB704CE;
            // Skips this field's own bits wherever they sit, so the CRC field may lie anywhere in
            // the key.
            for (int i = 0; i < this.bits.Length; i++)
            {
                if (i >= this.StartIndex && i < this.StartIndex + this.Length)
                    continue;

                // Shifts the bit into the 24-bit register. When bit 24 is set after the shift, the
                // polynomial XOR clears it, keeping crc below 2^24.
                crc = (crc ^ ((this.bits[i] ? 1 : 0) << 23)) << 1;
                if ((crc & 0x1000000) != 0)
                    crc ^= 0x1864CFB;
            }

            if ((crc & 0xFFFFFF) != this.Value)
                throw new InvalidOperationException("The license key's CRC does not match.");
        }
    }
}
