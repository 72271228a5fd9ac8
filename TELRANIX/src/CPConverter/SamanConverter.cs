using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

using TELRANIX.CPConverter.Internal;
using TELRANIX.Common;

namespace TELRANIX.CPConverter
{

    /// <summary>
    /// Provides services for converting between code pages.
    /// </summary>
    [Guid("00BB1F0A-EE79-4246-A331-2D49B7E86C02")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class SamanConverter : ISamanConverter
    {

        private SamanShaping _shaping = new SamanShaping();

        private Encoding _unicodeEncoding = Encoding.UTF8;
        private Encoding _arabicEncoding = Encoding.GetEncoding(1256);
        private Encoding _latinEncoding = Encoding.GetEncoding(1252);
        private Encoding _samanEncoding = new SamanEncoding();

        #region ByteArray Conversion Functions

        /// <summary>
        /// Converts Saman text to an Arabic string.
        /// </summary>
        /// <param name="saman">Raw BytesArray stream of Saman text.</param>
        /// <returns>Returns BytesArray stream of converted Arabic text.</returns>
        public byte[] SamanToArabic(byte[] saman)
        {
            string unicode = SamanToUnicode(saman);
            return UnicodeToArabic(unicode);
        }

        /// <summary>
        /// Converts Arabic string to a Saman string.
        /// </summary>
        /// <param name="arabic">BytesArray stream of Arabic text.</param>
        /// <returns>Returns BytesArray stream of converted Saman text.</returns>
        public byte[] ArabicToSaman(byte[] arabic)
        {
            string unicode = ArabicToUnicode(arabic);
            // Decorations are removed here, and UnicodeToSaman removes them again; the repeat has
            // no effect.
            unicode = ArabicDecoration.RemoveAll(unicode);
            return UnicodeToSaman(unicode);
        }

        /// <summary>
        /// Converts Saman string to Lanlafen1256.
        /// </summary>
        /// <param name="saman">Saman text.</param>
        /// <returns>Returns BytesArray stream of converted Lanlafen1256 text.</returns>
        public byte[] SamanToTadbir1256(byte[] saman)
        {
            int samanLaCount = GetSamanLaCount(saman);
            // Each Saman La byte grows into the two bytes laam and alef in 1256, so the output
            // needs one extra byte per La.
            byte[] lanlafen1256 = new byte[saman.Length + samanLaCount];
            ToLanlafen1256(saman, saman.Length, lanlafen1256);
            return lanlafen1256;
        }

        /// <summary>
        /// Converts Farsi Lanlafen 1256 text to Saman.
        /// </summary>
        /// <param name="lanlafen1256">Farsi TADBIRco #1256 text.</param>
        /// <returns>Raw BytesArray stream of Farsi SAMAN text.</returns>
        public byte[] Tadbir1256ToSaman(byte[] lanlafen1256)
        {
            int arabicLaCount = GetArabicLaCount(lanlafen1256);
            // The reverse shrinks by one byte for each laam-alef pair; the counts must match what
            // ToSaman writes, or the result is cut short or ends in zeros.
            byte[] saman = new byte[lanlafen1256.Length - arabicLaCount];
            ToSaman(lanlafen1256, lanlafen1256.Length, saman);
            return saman;
        }

        #endregion

        #region String-Array Conversion Functions

        /// <summary>
        /// Converts Farsi TADBIRco #1256 text to Unicode.
        /// </summary>
        /// <param name="lanlafen1256">TADBIRco #1256 string.</param>
        /// <returns>Unicode string.</returns>
        public string Lanlafen1256ToUnicode(byte[] lanlafen1256)
        {
            byte[] saman = Tadbir1256ToSaman(lanlafen1256);
            return SamanToUnicode(saman);
        }

        /// <summary>
        /// Converts Unicode string to Farsi Lanlafen 1256 text.
        /// </summary>
        /// <param name="unicode">Unicode string to convert.</param>
        /// <returns>Returns corresponding Farsi TADBIRco #1256 text.</returns>
        public byte[] UnicodeToTadbir1256(string unicode)
        {
            string text = ArabicDecoration.RemoveAll(unicode);
            byte[] saman = UnicodeToSaman(text);
            return SamanToTadbir1256(saman);
        }

        /// <summary>
        /// Converts Arabic text to Unicode string.
        /// </summary>
        /// <param name="arabic">Raw Arabic Unicode bytes.</param>
        /// <returns>Raw Unicode bytes.</returns>
        public string ArabicToUnicode(byte[] arabic)
        {
            return Transform.ToText(arabic, _arabicEncoding, _unicodeEncoding);
        }

        /// <summary>
        /// Converts a Unicode string to Arabic string.
        /// </summary>
        /// <param name="unicode">Raw BytesArray stream of Unicode text.</param>
        /// <returns>Raw Arabic text bytes.</returns>
        public byte[] UnicodeToArabic(string unicode)
        {
            return Transform.ToBytes(unicode, _unicodeEncoding, _arabicEncoding);
        }

        /// <summary>
        /// Converts Saman string to Unicode string.
        /// </summary>
        /// <param name="saman">Raw BytesArray stream of Saman text.</param>
        /// <returns>Unicode string.</returns>
        public string SamanToUnicode(byte[] saman)
        {
            // Unshaping comes before decoding, and reordering after it, which is the reverse of
            // the order used in UnicodeToSaman.
            byte[] samanUnshaped = _shaping.PerformUnshaping(saman);
            string unicodeText = Transform.ToText(samanUnshaped, _samanEncoding, _unicodeEncoding);

            // Capacity is at least 256 and always one more than the text, leaving room for a
            // terminating character.
            StringBuilder buff = new StringBuilder(Math.Max(256, unicodeText.Length + 1));
            ReorderString(unicodeText, buff);
            return buff.ToString();
        }

        /// <summary>
        /// Converts a Unicode string to Saman string.
        /// </summary>
        /// <param name="unicode">Unicode text to convert.</param>
        /// <returns>Raw BytesArray stream of Saman text.</returns>
        public byte[] UnicodeToSaman(string unicode)
        {
            string text = ArabicDecoration.RemoveAll(unicode);

            // Invert Arabic glyphs.
            StringBuilder buff = new StringBuilder(Math.Max(256, text.Length + 1));
            // Reordering comes before encoding and shaping, because shaping works on the bytes in
            // visual order.
            ReorderString(text, buff);
            byte[] samanUnshaped = Transform.ToBytes(buff.ToString(), _unicodeEncoding, _samanEncoding);
            return _shaping.PerformShaping(samanUnshaped);
        }

        /// <summary>
        /// Converts a Farsi string in database to Unicode.
        /// </summary>
        /// <param name="dbUnicode">Farsi text stored in a Unicode database provider.</param>
        /// <param name="farsi">True if text is Farsi; otherwise, false.</param>
        /// <returns>String in Unicode encoding.</returns>
        public string FromDbUnicode(string dbUnicode, bool farsi)
        {
            // Null and empty input both give an empty string, so null is not kept.
            if (String.IsNullOrEmpty(dbUnicode)) return String.Empty;

            // The code page only carries the raw bytes through a Unicode string, so each char must
            // map back to one byte; farsi text is treated as 1256 and anything else as Saman over
            // 1252.
            Encoding codePage = farsi ? _arabicEncoding : _latinEncoding;
            byte[] buffer = codePage.GetBytes(dbUnicode.ToCharArray());
            return farsi ? Lanlafen1256ToUnicode(buffer) : SamanToUnicode(buffer);
        }

        /// <summary>
        /// Converts Unicode string to Farsi string for database.
        /// </summary>
        /// <param name="unicode">String in Unicode encoding.</param>
        /// <param name="farsi">True if text is Farsi; otherwise, false.</param>
        /// <returns>Farsi text stored on a Unicode database provider.</returns>
        public string ToDbUnicode(string unicode, bool farsi)
        {
            if (String.IsNullOrEmpty(unicode)) return String.Empty;

            Encoding codePage = farsi ? _arabicEncoding : _latinEncoding;
            byte[] buffer = farsi ? UnicodeToTadbir1256(unicode) : UnicodeToSaman(unicode);
            // Uses the same code page as FromDbUnicode, so the two calls round-trip the raw bytes.
            return new string(codePage.GetChars(buffer));
        }

        /// <summary>
        /// Converts English (Latin) numerals to equivalent Farsi (Persian) numerals.
        /// </summary>
        /// <param name="englishNumber">English (Latin) number.</param>
        /// <returns>Returns Farsi (Persian) number string.</returns>
        public byte[] ToFarsiNumber(byte[] englishNumber)
        {
            byte[] farsiNumber = (byte[])englishNumber.Clone();

            int index = 0;

            foreach (byte b in englishNumber)
            {
                // Bytes 48 to 57 are the only ones changed, since Char.IsDigit on a byte value is
                // true only for ASCII digits.
                if (Char.IsDigit((char)b)) farsiNumber[index] = ToFarsiDigit(b);
                index++;
            }

            return farsiNumber;
        }

        /// <summary>
        /// Converts Farsi (Persian) numerals to equivalent English (Latin) numerals.
        /// </summary>
        /// <param name="farsiNumber">Farsi (Persian) number.</param>
        /// <returns>Returns English (Latin) number string.</returns>
        public byte[] ToEnglishNumber(byte[] farsiNumber)
        {
            byte[] englishNumber = (byte[])farsiNumber.Clone();

            int index = 0;

            SamanCodePage codePage = new SamanCodePage();

            foreach (byte b in farsiNumber)
            {
                if (codePage.IsSamanDigit(b)) englishNumber[index] = ToEnglishDigit(b);
                index++;
            }

            return englishNumber;
        }

        /// <summary>
        /// Converts English (Latin) numeral to equivalent Farsi (Persian) numeral.
        /// </summary>
        /// <param name="englishDigit">English (Latin) numeral.</param>
        /// <returns>Corresponding Farsi (Persian) numeral.</returns>
        public byte ToFarsiDigit(byte englishDigit)
        {
            byte[] arabicDigits = new byte[] {
                ArabicLetter.ArabicDigit0, ArabicLetter.ArabicDigit1, ArabicLetter.ArabicDigit2, ArabicLetter.ArabicDigit3, ArabicLetter.ArabicDigit4,
                ArabicLetter.ArabicDigit5, ArabicLetter.ArabicDigit6, ArabicLetter.ArabicDigit7, ArabicLetter.ArabicDigit8, ArabicLetter.ArabicDigit9 };
            // The entries line up by index, so ASCII "5" (53) becomes 133.
            byte[] farsiDigits = new byte[] {
                SamanCodePage.FarsiDigit0, SamanCodePage.FarsiDigit1, SamanCodePage.FarsiDigit2, SamanCodePage.FarsiDigit3, SamanCodePage.FarsiDigit4,
                SamanCodePage.FarsiDigit5, SamanCodePage.FarsiDigit6, SamanCodePage.FarsiDigit7, SamanCodePage.FarsiDigit8, SamanCodePage.FarsiDigit9 };

            byte value;

            List<byte> digitList = new List<byte>(arabicDigits);
            int index = digitList.IndexOf(englishDigit);

            if (index != -1) value = farsiDigits[index];
            else value = englishDigit;

            return value;
        }

        /// <summary>
        /// Converts Farsi (Persian) numeral to equivalent English (Latin) numeral.
        /// </summary>
        /// <param name="farsiDigit">Farsi (Persian) numeral.</param>
        /// <returns>Corresponding English (Latin) numeral.</returns>
        public byte ToEnglishDigit(byte farsiDigit)
        {
            byte[] arabicDigits = new byte[] {
                ArabicLetter.ArabicDigit0, ArabicLetter.ArabicDigit1, ArabicLetter.ArabicDigit2, ArabicLetter.ArabicDigit3, ArabicLetter.ArabicDigit4,
                ArabicLetter.ArabicDigit5, ArabicLetter.ArabicDigit6, ArabicLetter.ArabicDigit7, ArabicLetter.ArabicDigit8, ArabicLetter.ArabicDigit9 };
            // Pairs of entries: 48 and 185 both give "0", 49 and 177 both give "1", and from index
            // 4 on, entry i gives ASCII digit i-2, so 133 at index 7 gives "5".
            byte[] farsiDigits = new byte[] {
                ArabicLetter.ArabicDigit0, SamanCodePage.FarsiDigit0, ArabicLetter.ArabicDigit1, SamanCodePage.FarsiDigit1,
                SamanCodePage.FarsiDigit2, SamanCodePage.FarsiDigit3, SamanCodePage.FarsiDigit4, SamanCodePage.FarsiDigit5,
                SamanCodePage.FarsiDigit6, SamanCodePage.FarsiDigit7, SamanCodePage.FarsiDigit8, SamanCodePage.FarsiDigit9 };

            byte value;

            List<byte> digitList = new List<byte>(farsiDigits);
            int index = digitList.IndexOf(farsiDigit);

            if (index == -1) value = farsiDigit;
            else if (index == 0 || index == 1) value = arabicDigits[0];
            else if (index == 2 || index == 3) value = arabicDigits[1];
            else value = arabicDigits[index - 2];

            return value;
        }

        #endregion

        #region Internal helper functions

        private int GetSamanLaCount(byte[] saman)
        {
            int count = 0;
            for (int i = 0; i < saman.Length; i++)
            {
                if (saman[i] == SamanCodePage.La) count++;
            }
            return count;
        }

        private int GetArabicLaCount(byte[] arabic)
        {
            int count = 0;
            // Stops one before the end so arabic[i + 1] stays in range; a one-byte or empty array
            // counts zero.
            for (int i = 0; i < arabic.Length - 1; i++)
            {
                // Overlapping pairs cannot occur because alef and laam are different bytes.
                if (arabic[i] == ArabicLetter.Laam && arabic[i + 1] == ArabicLetter.Alef)
                    count++;
            }
            return count;
        }

        #endregion

    }

}
