/*
 * Names each Arabic, Farsi and Saman-related character the converter works with as a static
 * readonly char. SamanEncoder keys its Unicode-to-Saman map on these fields, and ArabicDecoration
 * builds its removal table from the decoration group at the end. Changing a value here therefore
 * changes both what is encoded and what is stripped.
 */
namespace TELRANIX.CPConverter.Internal
{

    /// <summary>
    /// Code points of the Arabic and Farsi characters the converter handles.
    /// </summary>
    public static class UnicodeLetter
    {
        // Hamzeh
        public static readonly char Hamzeh = '\u0621';
        /// <summary>
        /// The encoder sends this to the initial Hamzeh form and plain Hamzeh to the isolated one.
        /// </summary>
        public static readonly char HamzehYeh = '\u0626';

        // Alef
        public static readonly char AlefWithCap = '\u0622';
        public static readonly char Alef = '\u0627';

        // Beh
        public static readonly char Beh = '\u0628';
        /// <summary>
        /// Peh, Cheh, Jeh, FarsiKaaf, Gaaf and FarsiYeh lie beyond U+064A, apart from the run of
        /// basic letters that starts at U+0621, so a range test over that run would not include
        /// them.
        /// </summary>
        public static readonly char Peh = '\u067E';

        // Teh
        public static readonly char Teh = '\u062A';
        public static readonly char Theh = '\u062B';

        // Jeem
        public static readonly char Jeem = '\u062C';
        public static readonly char Cheh = '\u0686';

        // Hah
        public static readonly char Hah = '\u062D';
        public static readonly char Kheh = '\u062E';

        // Dal
        public static readonly char Daal = '\u062F';
        public static readonly char Zaal = '\u0630';

        // Reh
        public static readonly char Reh = '\u0631';
        public static readonly char Zeh = '\u0632';
        public static readonly char Jeh = '\u0698';

        // Seen
        public static readonly char Seen = '\u0633';
        public static readonly char Sheen = '\u0634';

        // Saad
        public static readonly char Saad = '\u0635';
        public static readonly char Zaad = '\u0636';

        // Tah
        public static readonly char Taah = '\u0637';
        public static readonly char Zaah = '\u0638';

        // Ein
        public static readonly char Ein = '\u0639';
        public static readonly char Ghein = '\u063a';

        // Feh
        public static readonly char Feh = '\u0641';

        // Kaaf
        public static readonly char Ghaaf = '\u0642';
        public static readonly char Kaaf = '\u0643';
        /// <summary>
        /// Kaaf and FarsiKaaf both map to the same isolated Saman Kaaf, so the Saman bytes do not
        /// record which one the input held.
        /// </summary>
        public static readonly char FarsiKaaf = '\u06A9';
        public static readonly char Gaaf = '\u06AF';

        // Laam
        public static readonly char Laam = '\u0644';

        // Meem
        public static readonly char Meem = '\u0645';

        // Noon
        public static readonly char Noon = '\u0646';

        // Vaav
        public static readonly char Vaav = '\u0648';

        // Heh
        public static readonly char Heh = '\u0647';

        // Yeh
        public static readonly char Yeh = '\u064A';
        /// <summary>
        /// Yeh, AlefMaqsureh and FarsiYeh all map to the isolated Saman Yeh, the same kind of merge
        /// as for Kaaf.
        /// </summary>
        public static readonly char AlefMaqsureh = '\u0649';
        public static readonly char FarsiYeh = '\u06CC';

        // Digits
        public static readonly char ArabicDigit0 = '\u0660';
        /// <summary>
        /// Each digit run is consecutive, so digit n is digit 0 plus n: ArabicDigit7 is U+0660 + 7
        /// = U+0667. The encoder maps a digit from either run to the same Saman digit byte.
        /// </summary>
        public static readonly char ArabicDigit1 = '\u0661';
        public static readonly char ArabicDigit2 = '\u0662';
        public static readonly char ArabicDigit3 = '\u0663';
        public static readonly char ArabicDigit4 = '\u0664';
        public static readonly char ArabicDigit5 = '\u0665';
        public static readonly char ArabicDigit6 = '\u0666';
        public static readonly char ArabicDigit7 = '\u0667';
        public static readonly char ArabicDigit8 = '\u0668';
        public static readonly char ArabicDigit9 = '\u0669';
        /// <summary>
        /// This is the Extended Arabic-Indic run, U+06F0 to U+06F9.
        /// </summary>
        public static readonly char FarsiDigit0 = '\u06F0';
        public static readonly char FarsiDigit1 = '\u06F1';
        public static readonly char FarsiDigit2 = '\u06F2';
        public static readonly char FarsiDigit3 = '\u06F3';
        public static readonly char FarsiDigit4 = '\u06F4';
        public static readonly char FarsiDigit5 = '\u06F5';
        public static readonly char FarsiDigit6 = '\u06F6';
        public static readonly char FarsiDigit7 = '\u06F7';
        public static readonly char FarsiDigit8 = '\u06F8';
        public static readonly char FarsiDigit9 = '\u06F9';
        /// <summary>
        /// Unlike the digit fields above, these ten are not consecutive and lie outside the Arabic
        /// block.
        /// </summary>
        public static readonly char SamanDigit0 = '\u00b9';
        public static readonly char SamanDigit1 = '\u00b1';
        public static readonly char SamanDigit2 = '\u201a';
        public static readonly char SamanDigit3 = '\u0192';
        public static readonly char SamanDigit4 = '\u201e';
        public static readonly char SamanDigit5 = '\u2026';
        public static readonly char SamanDigit6 = '\u2020';
        public static readonly char SamanDigit7 = '\u2021';
        public static readonly char SamanDigit8 = '\u02c6';
        public static readonly char SamanDigit9 = '\u2030';

        // Punctuations
        public static readonly char FarsiComma = '\u060C';
        /// <summary>
        /// Holds U+0640, the same value as ArabicTatweel, so it is both a key in the encoder's map
        /// and one of the characters ArabicDecoration removes.
        /// </summary>
        public static readonly char FarsiDash = '\u0640';
        public static readonly char FarsiQuestionMark = '\u061F';
        public static readonly char FarsiThousandSeparator = '\u066B';

        // Decorations
        public static readonly char ArabicTatweel = '\u0640';
        /// <summary>
        /// Fathatan through Sukun are the eight consecutive marks U+064B to U+0652; with tatweel
        /// they make the nine characters ArabicDecoration strips.
        /// </summary>
        public static readonly char ArabicFathatan = '\u064b';
        public static readonly char ArabicDammatan = '\u064c';
        public static readonly char ArabicKasratan = '\u064d';
        public static readonly char ArabicFatha = '\u064e';
        public static readonly char ArabicDamma = '\u064f';
        public static readonly char ArabicKasra = '\u0650';
        public static readonly char ArabicShadda = '\u0651';
        public static readonly char ArabicSukun = '\u0652';
    }

}
