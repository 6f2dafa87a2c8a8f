using System;
using System.Linq;

namespace Privobex.Licensing
{
    /// <summary>
    /// Base class of a license key: the key's bits, and the fields that a product's key reads from them.
    /// </summary>
    public abstract class LicenseKeyBase
    {
        /// <summary>
        /// RFC 4648 base 32: a character's index in this string is its 5-bit value.
        /// </summary>
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Not set here; a derived key assigns the fields it reads with NewEntry and NewCrc24Entry.
        /// </summary>
        protected Entry MajorVersion;
        protected Entry MinorVersion;
        protected Entry LicenseType;
        protected Entry CustomerId;
        protected Entry ExpiresDateYear;
        protected Entry ExpiresDateMonth;
        protected Entry ExpiresDateDay;
        protected Entry CreatedDateYear;
        protected Entry CreatedDateMonth;
        protected Entry CreatedDateDay;
        protected Entry ProductCode;
        protected Crc24Entry Crc24;

        /// <summary>
        /// Initializes a new license key from its bytes.
        /// </summary>
        protected LicenseKeyBase(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Eight bits per byte, most significant first; for example, byte 0xA0 gives
            // 1,0,1,0,0,0,0,0. An empty array gives no bits.
            this.Data = new bool[data.Length * 8];
            for (int i = 0; i < this.Data.Length; i++)
                this.Data[i] = (data[i / 8] & (0x80 >> (i % 8))) != 0;
        }

        /// <summary>
        /// Gets the bits of the key, the most significant bit of each byte first.
        /// </summary>
        protected bool[] Data { get; private set; }

        /// <summary>
        /// Returns the entry of <paramref name="length"/> bits from <paramref name="startIndex"/>.
        /// </summary>
        protected Entry NewEntry(int startIndex, int length)
        {
            return new Entry(this.Data, startIndex, length);
        }

        /// <summary>
        /// Returns the 24-bit CRC entry from <paramref name="startIndex"/>, which checks the key's other bits.
        /// </summary>
        protected Crc24Entry NewCrc24Entry(int startIndex)
        {
            return new Crc24Entry(this.Data, startIndex);
        }

        /// <summary>
        /// Converts the text of a key, 32 characters of base 32 (RFC 4648: A-Z, 2-7), into its 20 bytes.
        /// Case, dashes and white space are ignored.
        /// </summary>
        /// <exception cref="FormatException">The text is not a key.</exception>
        public static byte[] GetKeyBytes(string key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Dashes and white space are removed before the length check, so grouped keys still
            // count as 32 characters.
            string text = new string(key.Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
            // 32 characters of 5 bits make 160 bits, exactly 20 bytes, with no padding left over.
            if (text.Length != 32)
                throw new FormatException("A license key has 32 characters; this one has " + text.Length + ".");

            var bytes = new byte[20];
            for (int i = 0; i < text.Length; i++)
            {
                // The text is already upper case, so lower-case input matches. Characters outside
                // the alphabet, such as '0', '1', '8' and '9', are refused.
                int value = Base32Alphabet.IndexOf(text[i]);
                if (value < 0)
                    throw new FormatException("A license key cannot contain '" + text[i] + "'.");

                for (int bit = 0; bit < 5; bit++)
                {
                    // Writes the value's 5 bits, most significant first, starting at bit i*5. For
                    // example, 'B' (value 1) as the first character sets only bit 4, so byte 0
                    // becomes 0x08.
                    if ((value & (0x10 >> bit)) != 0)
                    {
                        int index = i * 5 + bit;
                        bytes[index / 8] |= (byte)(0x80 >> (index % 8));
                    }
                }
            }

            return bytes;
        }
    }
}
