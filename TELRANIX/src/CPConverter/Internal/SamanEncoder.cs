using System;
using System.Collections.Generic;
using System.Text;

using TELRANIX.Common;

namespace TELRANIX.CPConverter.Internal
{

    /// <summary>
    /// Provides function to translate Unicode characters only into S.A.M.A.N. code page bytes.
    /// </summary>
    /// <remarks>When expaning the map, make sure not to change TELRANIX.CPConverter 
    /// conversion functions since Unicode characters are used internally in those functions.</remarks>
    internal class SamanEncoder : Encoder
    {
        
        /// <summary>
        /// Consulted only for characters outside the printable ASCII range.
        /// </summary>
        private Dictionary<char, byte> _unicodeToSamanMap;

        /// <summary>
        /// Initializes new instance of <see cref="SamanEncoder"/> type.
        /// </summary>
        public SamanEncoder()
        {
            BuildInternalMap();
        }

        /// <summary>
        /// Maps illegal character to a valid S.A.M.A.N character.
        /// </summary>
        /// <param name="illegalChar">Illegal character.</param>
        /// <returns>Returns valid S.A.M.A.N. character.</returns>
        public static byte MapIllegalChar(byte illegalChar)
        {
            byte result;

            // The setting is read from the configuration file on every call; an unknown policy
            // name makes Enum.Parse throw.
            string policyName = ConfigManager.GetLibrarySetting(ConverterSettings.IllegalCharPolicy);
            CharMappingPolicy policy = (CharMappingPolicy)Enum.Parse(typeof(CharMappingPolicy), policyName, true);

            if (policy == CharMappingPolicy.Fallback)
            {
                string fallbackHex = ConfigManager.GetLibrarySetting(ConverterSettings.FallbackChar);
                // The fallback character is read as a hexadecimal byte, for example "3F" gives 63.
                result = Byte.Parse(fallbackHex, System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else
                result = illegalChar;

            return result;
        }

        /// <summary>
        /// When overridden in a derived class, calculates the number of bytes produced by encoding the characters 
        /// in the specified <see cref="Char" /> array and any characters in the internal buffer.
        /// </summary>
        /// <param name="chars">The character array containing the characters to encode.</param>
        /// <param name="index">The index of the first character to encode.</param>
        /// <param name="count">The number of characters to encode.</param>
        /// <param name="flush">true to simulate flushing the encoder and clearing its state after the byte count calculation; otherwise, false.</param>
        /// <returns>The number of bytes produced by encoding the specified characters and any characters in the internal buffer.</returns>
        public override int GetByteCount(char[] chars, int index, int count, bool flush)
        {
            if (chars == null) throw new ArgumentNullException();
            if (index < 0 || count < 0 || index + count > chars.Length) throw new ArgumentOutOfRangeException();
            // One byte is produced per character, so the byte count equals the character count.
            return count;
        }

        /// <summary>
        /// Overridden. Converts Unicode to S.A.M.A.N code page.
        /// </summary>
        /// <param name="chars">The unicode character array to encode.</param>
        /// <param name="charIndex">The zero-based index in chars at which the encoding starts.</param>
        /// <param name="charCount">The number of characters to encode.</param>
        /// <param name="bytes">The byte array to contain the resulting sequence of bytes.</param>
        /// <param name="byteIndex">he zero-based index in bytes at which the writing of the resulting sequence begins.</param>
        /// <param name="flush">true to simulate clearing the internal state of the encoder after the calculation; otherwise, false.</param>
        /// <returns>The actual number of bytes written into bytes.</returns>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex, bool flush)
        {
            if (chars == null || bytes == null) throw new ArgumentNullException();
            if (charIndex < 0 || byteIndex < 0 || charIndex + charCount > chars.Length) throw new ArgumentOutOfRangeException();

            int index = byteIndex;

            for (int cIndex = charIndex; cIndex < charIndex + charCount; cIndex++)
            {
                // Printable ASCII passes through unchanged and control characters go to the map;
                // control characters not in the map keep their byte, and any other character not
                // in the map is replaced as the illegal-character policy says.
                if (chars[cIndex] >= ' ' && chars[cIndex] <= 127)
                    bytes[index++] = (byte)chars[cIndex];
                else if (_unicodeToSamanMap.ContainsKey(chars[cIndex]))
                    bytes[index++] = _unicodeToSamanMap[chars[cIndex]];
                else if (chars[cIndex] > 127)
                    bytes[index++] = MapIllegalChar((byte)chars[cIndex]);
                else
                    bytes[index++] = (byte)chars[cIndex];
            }

            // Returns charCount, which equals the number of bytes written since each character
            // writes exactly one byte.
            return charCount;
        }

        private void BuildInternalMap()
        {
            _unicodeToSamanMap = new Dictionary<char, byte>();

            // Digits
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit0] = SamanCodePage.FarsiDigit0;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit1] = SamanCodePage.FarsiDigit1;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit2] = SamanCodePage.FarsiDigit2;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit3] = SamanCodePage.FarsiDigit3;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit4] = SamanCodePage.FarsiDigit4;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit5] = SamanCodePage.FarsiDigit5;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit6] = SamanCodePage.FarsiDigit6;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit7] = SamanCodePage.FarsiDigit7;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit8] = SamanCodePage.FarsiDigit8;
            _unicodeToSamanMap[UnicodeLetter.ArabicDigit9] = SamanCodePage.FarsiDigit9;

            _unicodeToSamanMap[UnicodeLetter.FarsiDigit0] = SamanCodePage.FarsiDigit0;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit1] = SamanCodePage.FarsiDigit1;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit2] = SamanCodePage.FarsiDigit2;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit3] = SamanCodePage.FarsiDigit3;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit4] = SamanCodePage.FarsiDigit4;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit5] = SamanCodePage.FarsiDigit5;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit6] = SamanCodePage.FarsiDigit6;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit7] = SamanCodePage.FarsiDigit7;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit8] = SamanCodePage.FarsiDigit8;
            _unicodeToSamanMap[UnicodeLetter.FarsiDigit9] = SamanCodePage.FarsiDigit9;

            // Hamzeh
            _unicodeToSamanMap[UnicodeLetter.HamzehYeh] = SamanCodePage.Hamzeh.Initial;
            _unicodeToSamanMap[UnicodeLetter.Hamzeh] = SamanCodePage.Hamzeh.Isolated;

            // Alef
            _unicodeToSamanMap[UnicodeLetter.AlefWithCap] = SamanCodePage.AlefWithCap.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Alef] = SamanCodePage.Alef.Isolated;

            // Beh
            _unicodeToSamanMap[UnicodeLetter.Beh] = SamanCodePage.Beh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Peh] = SamanCodePage.Peh.Isolated;

            // Teh
            _unicodeToSamanMap[UnicodeLetter.Teh] = SamanCodePage.Teh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Theh] = SamanCodePage.Theh.Isolated;

            // Jeem
            _unicodeToSamanMap[UnicodeLetter.Jeem] = SamanCodePage.Jeem.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Cheh] = SamanCodePage.Cheh.Isolated;

            // Hah
            _unicodeToSamanMap[UnicodeLetter.Hah] = SamanCodePage.Hah.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Kheh] = SamanCodePage.Kheh.Isolated;

            // Dal
            _unicodeToSamanMap[UnicodeLetter.Daal] = SamanCodePage.Daal.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Zaal] = SamanCodePage.Zaal.Isolated;

            // Reh
            _unicodeToSamanMap[UnicodeLetter.Reh] = SamanCodePage.Reh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Zeh] = SamanCodePage.Zeh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Jeh] = SamanCodePage.Jeh.Isolated;

            // Seen
            _unicodeToSamanMap[UnicodeLetter.Seen] = SamanCodePage.Seen.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Sheen] = SamanCodePage.Sheen.Isolated;

            // Saad
            _unicodeToSamanMap[UnicodeLetter.Saad] = SamanCodePage.Saad.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Zaad] = SamanCodePage.Zaad.Isolated;

            // Tah
            _unicodeToSamanMap[UnicodeLetter.Taah] = SamanCodePage.Tah.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Zaah] = SamanCodePage.Zah.Isolated;

            // Ein
            _unicodeToSamanMap[UnicodeLetter.Ein] = SamanCodePage.Ein.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Ghein] = SamanCodePage.Ghein.Isolated;

            // Feh
            _unicodeToSamanMap[UnicodeLetter.Feh] = SamanCodePage.Feh.Isolated;

            // Kaaf
            _unicodeToSamanMap[UnicodeLetter.Ghaaf] = SamanCodePage.Ghaaf.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Kaaf] = SamanCodePage.Kaaf.Isolated;
            _unicodeToSamanMap[UnicodeLetter.FarsiKaaf] = SamanCodePage.Kaaf.Isolated;
            _unicodeToSamanMap[UnicodeLetter.Gaaf] = SamanCodePage.Gaaf.Isolated;

            // Laam
            _unicodeToSamanMap[UnicodeLetter.Laam] = SamanCodePage.Laam.Isolated;

            // Meem
            _unicodeToSamanMap[UnicodeLetter.Meem] = SamanCodePage.Meem.Isolated;

            // Noon
            _unicodeToSamanMap[UnicodeLetter.Noon] = SamanCodePage.Noon.Isolated;

            // Vaav
            _unicodeToSamanMap[UnicodeLetter.Vaav] = SamanCodePage.Vaav.Isolated;

            // Heh
            _unicodeToSamanMap[UnicodeLetter.Heh] = SamanCodePage.Heh.Isolated;

            // Yeh
            _unicodeToSamanMap[UnicodeLetter.Yeh] = SamanCodePage.Yeh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.FarsiYeh] = SamanCodePage.Yeh.Isolated;
            _unicodeToSamanMap[UnicodeLetter.AlefMaqsureh] = SamanCodePage.Yeh.Isolated;

            // Punctuations
            _unicodeToSamanMap[UnicodeLetter.FarsiComma] = SamanCodePage.FarsiComma;
            _unicodeToSamanMap[UnicodeLetter.FarsiDash] = SamanCodePage.FarsiDash;
            _unicodeToSamanMap[UnicodeLetter.FarsiQuestionMark] = SamanCodePage.FarsiQuestionMark;
            _unicodeToSamanMap[UnicodeLetter.FarsiThousandSeparator] = SamanCodePage.FarsiThousandSeparator;

            // Saman to Saman map
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit0] = SamanCodePage.FarsiDigit0;
            _unicodeToSamanMap[(char)SamanCodePage.OldFarsiDigit0] = SamanCodePage.FarsiDigit0;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit1] = SamanCodePage.FarsiDigit1;
            _unicodeToSamanMap[(char)SamanCodePage.OldFarsiDigit1] = SamanCodePage.FarsiDigit1;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit2] = SamanCodePage.FarsiDigit2;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit3] = SamanCodePage.FarsiDigit3;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit4] = SamanCodePage.FarsiDigit4;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit5] = SamanCodePage.FarsiDigit5;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit6] = SamanCodePage.FarsiDigit6;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit7] = SamanCodePage.FarsiDigit7;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit8] = SamanCodePage.FarsiDigit8;
            _unicodeToSamanMap[(char)SamanCodePage.FarsiDigit9] = SamanCodePage.FarsiDigit9;
        }

    }

}
