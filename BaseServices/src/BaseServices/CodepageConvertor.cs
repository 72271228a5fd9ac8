/*
 * Converts text between Unicode and the database form through SamanConverter. It also maps digits
 * among Latin, Farsi, Arabic-Indic and the converter's own digit characters. Each method returns
 * null for a null input. numsToTadbir and persianizeNumbers call latinizeNumbers first, so input
 * that mixes digit scripts ends up wholly in the one target script.
 */
using System.Linq;
using TELRANIX.CPConverter;
using TELRANIX.CPConverter.Internal;

namespace BaseServices
{
    /// <summary>
    /// Converts between Unicode and the Tadbir 1256 form of the databases through SamanConverter.
    /// </summary>
    public class CodepageConvertor : ICodepageConvertor
    {
        /// <summary>
        /// Index d holds the character for digit d. numsToTadbir indexes it by c - '0', and
        /// numsFromTadbir gets the digit back through IndexOf, leaving other characters as they
        /// are.
        /// </summary>
        private static readonly char[] TadbirDigits = { UnicodeLetter.SamanDigit0, UnicodeLetter.SamanDigit1, UnicodeLetter.SamanDigit2,
            UnicodeLetter.SamanDigit3, UnicodeLetter.SamanDigit4, UnicodeLetter.SamanDigit5, UnicodeLetter.SamanDigit6,
            UnicodeLetter.SamanDigit7, UnicodeLetter.SamanDigit8, UnicodeLetter.SamanDigit9 };

        private readonly SamanConverter _converter = new SamanConverter();

        public string toTadbir(string input) => input == null ? null : _converter.ToDbUnicode(input, true);
        public string fromTadbir(string input) => input == null ? null : _converter.FromDbUnicode(input, true);
        public string numsToTadbir(string input) => MapDigits(latinizeNumbers(input), c => c >= '0' && c <= '9' ? TadbirDigits[c - '0'] : c);
        public string numsFromTadbir(string input) => MapDigits(input, c => System.Array.IndexOf(TadbirDigits, c) is int d && d >= 0 ? (char)('0' + d) : c);
        /// <summary>
        /// Farsi and Arabic-Indic digits become ASCII by their offset from their own zero, e.g.
        /// FarsiDigit0 + 7 becomes '7'. Every other character passes through unchanged.
        /// </summary>
        public string latinizeNumbers(string input) => MapDigits(input, c => c >= UnicodeLetter.FarsiDigit0 && c <= UnicodeLetter.FarsiDigit9 ? (char)(c - UnicodeLetter.FarsiDigit0 + '0') : c >= UnicodeLetter.ArabicDigit0 && c <= UnicodeLetter.ArabicDigit9 ? (char)(c - UnicodeLetter.ArabicDigit0 + '0') : c);
        public string persianizeNumbers(string input) => MapDigits(latinizeNumbers(input), c => c >= '0' && c <= '9' ? (char)(c - '0' + UnicodeLetter.FarsiDigit0) : c);

        private static string MapDigits(string input, System.Func<char, char> map) => input == null ? null : new string(input.Select(map).ToArray());
    }
}
