/*
 * Converts between byte arrays and text in the RFC 4648 Base32 alphabet, where each character
 * carries five bits. Decode packs the characters' five-bit values into output bytes through a bit
 * accumulator. Encode does the reverse: it splits each byte across five-bit groups and pads the
 * text to a multiple of eight characters. The two methods share only the constants.
 */
namespace Base32
{
    using System;

    /// <summary>
    /// Provides RFC 4648 Base32 encoding and decoding functionality.
    /// </summary>
    public static class Base32Encoder
    {
        /// <summary>
        /// Five bytes hold 40 bits, which is exactly eight five-bit characters; that ratio drives
        /// both size formulas.
        /// </summary>
        private const int BYTE_BIT_COUNT = 8;
        private const int ENCODED_BIT_COUNT = 5;

        /// <summary>
        /// A character's value is its position in this string, from 0 for A to 31 for 7.
        /// </summary>
        private const string ENCODING_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        private const char PADDING_CHARACTER = '=';

        /// <summary>
        /// Decodes the specified Base32-encoded string and returns the decoded data.
        /// </summary>
        /// <param name="base32">The Base32 string to decode.</param>
        /// <returns>A byte array that contains the decoded data.</returns>
        public static byte[] Decode(string base32)
        {
            if (base32 == null)
            {
                throw new ArgumentNullException("base32");
            }

            //Remove any trailing padding and convert the string to uppercase.
            string s = base32.ToUpperInvariant().TrimEnd(PADDING_CHARACTER);

            // Validation runs before any decoding, so an '=' or other symbol inside the text
            // throws instead of giving partial output; lowercase passes because of the
            // upper-casing above.
            foreach (char c in s)
            {
                if (ENCODING_CHARS.IndexOf(c) < 0)
                {
                    throw new ArgumentException("base32 contains illegal characters");
                }
            }

            // Trailing bits that do not fill a whole byte are dropped, so the size rounds down:
            // two characters give 10 bits, which is one byte.
            byte[] data = new byte[(s.Length * ENCODED_BIT_COUNT) / BYTE_BIT_COUNT];

            // unusedBits holds the byte being built, and unusedBitsCount holds how many of its
            // eight bit positions are still empty.
            byte unusedBits = 0;
            short unusedBitsCount = BYTE_BIT_COUNT;
            int k = 0;

            foreach (char chr in s)
            {
                int intChar = ENCODING_CHARS.IndexOf(chr);

                // Worked example for "MY": M is 12; with 8 free positions it shifts left 3 to 96,
                // leaving 3 free.
                if (unusedBitsCount > ENCODED_BIT_COUNT)
                {
                    int shlBitCount = unusedBitsCount - ENCODED_BIT_COUNT;
                    int intUnusedBits = (intChar << shlBitCount);
                    unusedBits |= (byte)intUnusedBits;
                    unusedBitsCount -= ENCODED_BIT_COUNT;
                }
                else
                {
                    // Y is 24: its top 3 bits (24 >> 2 = 6) complete the byte as 96 | 6 = 102, the
                    // letter f.
                    int shrBitCount = ENCODED_BIT_COUNT - unusedBitsCount;
                    int intData = unusedBits | (intChar >> shrBitCount);
                    byte byteData = ((byte)intData);

                    data[k++] = byteData;

                    // The character's remaining low bits move to the top of the next byte, and the
                    // byte cast discards the bits just written. For Y the shift of 6 leaves 0 with
                    // 6 positions free. With exactly 5 positions free the shift is 8, so the new
                    // byte starts empty.
                    unusedBits = (byte)(intChar << ((BYTE_BIT_COUNT - ENCODED_BIT_COUNT) + unusedBitsCount));
                    unusedBitsCount = (short)((BYTE_BIT_COUNT - ENCODED_BIT_COUNT) + unusedBitsCount);
                }
            }

            return data;
        }

        /// <summary>
        /// Encodes the specified data using the Base32 algorithm and returns the result.
        /// </summary>
        /// <param name="data">The data to encode.</param>
        /// <returns>The data encoded as a string using the Base32 algorithm.</returns>
        public static string Encode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // There is one block of eight characters per started five-byte block. The decimal
            // division keeps the fraction so Ceiling can round up: 1 byte gives 8 characters and 6
            // bytes give 16.
            int encodedStringCharCount = (int)Math.Ceiling((decimal)data.Length / ENCODED_BIT_COUNT) * BYTE_BIT_COUNT;
            char[] encodedString = new char[encodedStringCharCount];

            // unusedBits holds leftover low bits already placed at the top of the next five-bit
            // group, and unusedBitsCount holds how many bits that group still needs.
            byte unusedBits = 0;
            short unusedBitsCount = ENCODED_BIT_COUNT;
            int k = 0;

            foreach (byte currByte in data)
            {
                // The first character combines the leftover bits with the top unusedBitsCount bits
                // of the current byte.
                byte encodedCharIndex = (byte)(unusedBits | (currByte >> (BYTE_BIT_COUNT - unusedBitsCount)));
                encodedString[k++] = ENCODING_CHARS[encodedCharIndex];

                // When 3 or fewer bits were needed, at least five bits of the byte remain, which
                // is enough for a second full character.
                if (unusedBitsCount <= (BYTE_BIT_COUNT - ENCODED_BIT_COUNT))
                {
                    byte encodedCharIndex2 = (byte)(currByte >> ((BYTE_BIT_COUNT - ENCODED_BIT_COUNT) - unusedBitsCount) & 0x1F);
                    encodedString[k++] = ENCODING_CHARS[encodedCharIndex2];

                    unusedBitsCount += ENCODED_BIT_COUNT;
                }
                unusedBitsCount -= (BYTE_BIT_COUNT - ENCODED_BIT_COUNT);

                // The byte's remaining low bits are shifted into the top of the next group. For
                // the single byte 102, 102 >> 3 = 12 gives M, and (102 << 2) & 0x1F = 24 is kept
                // for Y.
                unusedBits = (byte)(currByte << unusedBitsCount & 0x1F);
            }

            // After a whole number of five-byte blocks, k already equals the size. Otherwise the
            // pending bits form one more character and '=' fills out the block, so the byte 102
            // becomes MY======.
            if (k != encodedStringCharCount)
            {
                encodedString[k++] = ENCODING_CHARS[unusedBits];

                while (k < encodedStringCharCount)
                {
                    encodedString[k++] = PADDING_CHARACTER;
                }
            }

            return new string(encodedString);
        }
    }
}
