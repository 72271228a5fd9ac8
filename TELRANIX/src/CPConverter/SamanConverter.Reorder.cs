using System;
using System.Text;

using TELRANIX.CPConverter.Internal;

namespace TELRANIX.CPConverter
{

    /// <summary>
    /// ReorderString, ToArabic (ToLanlafen1256) and ToSaman, which SamanCPConverter.dll used to
    /// provide, written in managed code with the signatures the callers use.
    /// </summary>
    public partial class SamanConverter
    {

        // Pairs of characters that swap when text changes direction.
        private const string Mirrored = "()[]{}<>";

        private static readonly byte[] _samanDigits = {
            SamanCodePage.FarsiDigit0, SamanCodePage.FarsiDigit1, SamanCodePage.FarsiDigit2, SamanCodePage.FarsiDigit3, SamanCodePage.FarsiDigit4,
            SamanCodePage.FarsiDigit5, SamanCodePage.FarsiDigit6, SamanCodePage.FarsiDigit7, SamanCodePage.FarsiDigit8, SamanCodePage.FarsiDigit9 };

        private static readonly SamanShaping _samanShaping = new SamanShaping();
        private static readonly Encoding _sharedSamanEncoding = new SamanEncoding();

        /// <summary>
        /// The 1252 and 1256 code pages come from the code page provider on this runtime.
        /// </summary>
        static SamanConverter()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Turns right-to-left text between logical and visual order, one line at a time. A line
        /// with right-to-left letters is reversed and mirrored, while runs of Latin letters and
        /// digits (with what lies between them) keep their own order; other lines stay as they are.
        /// Doing it twice gives the text back, so it serves both ways.
        /// </summary>
        /// <returns>The number of characters written to sbVisual.</returns>
        public static int ReorderString(string logical, StringBuilder sbVisual)
        {
            char[] text = logical.ToCharArray();
            int lineStart = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] != '\r' && text[i] != '\n') continue;
                if (Array.FindIndex(text, lineStart, i - lineStart, IsRightToLeft) != -1) ReorderLine(text, lineStart, i);
                lineStart = i + 1;
            }
            sbVisual.Clear().Append(text);
            return text.Length;
        }

        /// <summary>
        /// Saman bytes (visual order, shaped) to Tadbir 1256 bytes (logical order): La splits into
        /// laam and alef, letters take their 1256 codes and digits stay Saman digit bytes. The
        /// output holds samanSize bytes plus one for each La.
        /// </summary>
        public static void ToLanlafen1256(byte[] saman, int samanSize, byte[] arabic)
        {
            byte[] unshaped = _samanShaping.PerformUnshaping(saman.AsSpan(0, samanSize).ToArray());
            StringBuilder logical = new StringBuilder(unshaped.Length);
            ReorderString(_sharedSamanEncoding.GetString(unshaped), logical);

            string text = logical.ToString();
            byte[] tadbir = Encoding.GetEncoding(1256).GetBytes(text);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int digit = c - UnicodeLetter.ArabicDigit0;
                if (digit >= 0 && digit <= 9) tadbir[i] = _samanDigits[digit];
                else if (c == UnicodeLetter.FarsiDash) tadbir[i] = ArabicLetter.FarsiDash;
                else if (c == UnicodeLetter.FarsiThousandSeparator) tadbir[i] = ArabicLetter.FarsiThousandSeparator;
                // Bytes that are no Saman letter come through as they are.
                else if (c < 0x100) tadbir[i] = (byte)c;
            }
            Array.Copy(tadbir, arabic, Math.Min(tadbir.Length, arabic.Length));
        }

        /// <summary>
        /// Tadbir 1256 bytes (logical order) to Saman bytes (visual order, shaped): the reverse of
        /// ToLanlafen1256, where each laam followed by alef joins into one La.
        /// </summary>
        public static void ToSaman(byte[] arabic, int arabicSize, byte[] saman)
        {
            char[] logical = Encoding.GetEncoding(1256).GetChars(arabic, 0, arabicSize);
            for (int i = 0; i < arabicSize; i++)
            {
                byte b = arabic[i];
                int digit = Array.IndexOf(_samanDigits, b);
                if (digit != -1) logical[i] = (char)(UnicodeLetter.ArabicDigit0 + digit);
                else if (b == ArabicLetter.FarsiDash) logical[i] = UnicodeLetter.FarsiDash;
                else if (b == ArabicLetter.FarsiThousandSeparator) logical[i] = UnicodeLetter.FarsiThousandSeparator;
            }
            StringBuilder visual = new StringBuilder(arabicSize);
            ReorderString(new string(logical), visual);

            byte[] shaped = _samanShaping.PerformShaping(_sharedSamanEncoding.GetBytes(visual.ToString()));
            Array.Copy(shaped, saman, Math.Min(shaped.Length, saman.Length));
        }

        private static void ReorderLine(char[] text, int start, int end)
        {
            Array.Reverse(text, start, end - start);
            int index = start;
            while (index < end)
            {
                if (!IsLeftToRight(text[index]))
                {
                    int mirror = Mirrored.IndexOf(text[index]);
                    if (mirror != -1) text[index] = Mirrored[mirror ^ 1];
                    index++;
                    continue;
                }
                int runEnd = index;
                for (int j = index; j < end && !IsRightToLeft(text[j]); j++)
                    if (IsLeftToRight(text[j])) runEnd = j;
                Array.Reverse(text, index, runEnd - index + 1);
                index = runEnd + 1;
            }
        }

        private static bool IsRightToLeft(char c)
        {
            return !IsNumber(c) && ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFEFC'));
        }

        private static bool IsLeftToRight(char c)
        {
            return IsNumber(c) || (Char.IsLetter(c) && !IsRightToLeft(c));
        }

        // Digits and the Arabic decimal and thousands separators (U+066B, U+066C) make up a number.
        private static bool IsNumber(char c)
        {
            return Char.IsDigit(c) || c == UnicodeLetter.FarsiThousandSeparator || c == '\u066C';
        }

    }

}
