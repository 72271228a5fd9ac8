/*
 * Strips Arabic diacritic marks and tatweel from text. The static constructor fills a table of
 * nine characters from UnicodeLetter once, before RemoveAll first runs. RemoveAll then deletes
 * every occurrence of each table character in turn, leaving the other characters in their original
 * order.
 */
namespace TELRANIX.CPConverter.Internal
{

    /// <summary>
    /// Provides functionality for applying decorations on Arabic letters.
    /// </summary>
    public static class ArabicDecoration
    {

        private static char[] _decorationChars;

        /// <summary>
        /// Initializes the <see cref="ArabicDecoration"/> type.
        /// </summary>
        static ArabicDecoration()
        {
            InitDecorationChars();
        }

        /// <summary>
        /// Removes all decorations.
        /// </summary>
        /// <param name="decorated">The decorated text.</param>
        /// <returns>Returns undecorated Arabic text.</returns>
        public static string RemoveAll(string decorated)
        {
            // A null argument throws NullReferenceException at the first IndexOf call; an empty
            // string comes back empty.
            string temp = decorated;

            foreach (char c in _decorationChars)
            {
                // Checking first skips Replace, and the new string it builds, for marks that do
                // not occur.
                if (temp.IndexOf(c) != -1)
                {
                    string str = new string(c, 1);
                    temp = temp.Replace(str, "");
                }
            }

            return temp;
        }

        #region Private functions
        private static void InitDecorationChars()
        {
            // The size must match the assignments below; adding a decoration means changing both.
            char[] result = new char[9];
            result[0] = UnicodeLetter.ArabicTatweel;
            result[1] = UnicodeLetter.ArabicFathatan;
            result[2] = UnicodeLetter.ArabicDammatan;
            result[3] = UnicodeLetter.ArabicKasratan;
            result[4] = UnicodeLetter.ArabicFatha;
            result[5] = UnicodeLetter.ArabicDamma;
            result[6] = UnicodeLetter.ArabicKasra;
            result[7] = UnicodeLetter.ArabicShadda;
            result[8] = UnicodeLetter.ArabicSukun;

            _decorationChars = result;
        }
        #endregion
    }

}
