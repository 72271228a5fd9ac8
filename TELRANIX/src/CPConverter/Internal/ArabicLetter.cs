/*
 * Named byte values for letters, digits and punctuation, held as static readonly fields so
 * conversion code can refer to each byte by name. The class has no methods and no state beyond
 * these fields.
 */
namespace TELRANIX.CPConverter.Internal
{
    public static class ArabicLetter
    {
        public static readonly byte Hamzeh = 193;
        public static readonly byte AlefWithCap = 194;
        public static readonly byte Alef = 199;
        public static readonly byte Beh = 200;
        /// <summary>
        /// Peh, Cheh, Jeh, Gaaf and KaafAlt lie below 193, outside the 193 to 237 run that holds
        /// the other letters, so a range test over that run would miss them.
        /// </summary>
        public static readonly byte Peh = 129;
        public static readonly byte Teh = 202;
        public static readonly byte Theh = 203;
        public static readonly byte Jeem = 204;
        public static readonly byte Cheh = 141;
        public static readonly byte Hah = 205;
        public static readonly byte Kheh = 206;
        public static readonly byte Daal = 207;
        public static readonly byte Zaal = 208;
        public static readonly byte Reh = 209;
        public static readonly byte Zeh = 210;
        public static readonly byte Jeh = 142;
        public static readonly byte Seen = 211;
        public static readonly byte Sheen = 212;
        public static readonly byte Saad = 213;
        public static readonly byte Zaad = 214;
        public static readonly byte Taah = 216;
        public static readonly byte Zaah = 217;
        public static readonly byte Ein = 218;
        public static readonly byte Ghein = 219;
        public static readonly byte Feh = 221;
        public static readonly byte Ghaaf = 222;
        public static readonly byte Kaaf = 223;
        public static readonly byte KaafAlt = 152;
        public static readonly byte Gaaf = 144;
        public static readonly byte Laam = 225;
        public static readonly byte Meem = 227;
        public static readonly byte Noon = 228;
        public static readonly byte Vaav = 230;
        /// <summary>
        /// Heh (229) is declared after Vaav (230), so the field order here does not follow byte
        /// order.
        /// </summary>
        public static readonly byte Heh = 229;
        public static readonly byte Yeh = 237;
        public static readonly byte FarsiYeh = 236;

        public static readonly byte ArabicDigit0 = 0x30;
        /// <summary>
        /// Static field initializers run in textual order, so ArabicDigit0 must stay declared above
        /// these lines. Each digit is ArabicDigit0 plus its value: for example, ArabicDigit7 = 0x30
        /// + 7 = 0x37.
        /// </summary>
        public static readonly byte ArabicDigit1 = (byte)(ArabicDigit0 + 1);
        public static readonly byte ArabicDigit2 = (byte)(ArabicDigit0 + 2);
        public static readonly byte ArabicDigit3 = (byte)(ArabicDigit0 + 3);
        public static readonly byte ArabicDigit4 = (byte)(ArabicDigit0 + 4);
        public static readonly byte ArabicDigit5 = (byte)(ArabicDigit0 + 5);
        public static readonly byte ArabicDigit6 = (byte)(ArabicDigit0 + 6);
        public static readonly byte ArabicDigit7 = (byte)(ArabicDigit0 + 7);
        public static readonly byte ArabicDigit8 = (byte)(ArabicDigit0 + 8);
        public static readonly byte ArabicDigit9 = (byte)(ArabicDigit0 + 9);

        public static readonly byte FarsiComma = 0xA1;
        public static readonly byte FarsiDash = 0xAD;
        public static readonly byte FarsiQuestionMark = 0xBF;
        /// <summary>
        /// This separator lies below the 0x30 digit run, while the other three punctuation bytes
        /// lie above 0x80.
        /// </summary>
        public static readonly byte FarsiThousandSeparator = 0x2C;
    }
}
