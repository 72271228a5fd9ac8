/*
 * Converts between text and a Saman single-byte code page, in which a letter may have different
 * bytes for its initial, medial, final and isolated forms. SamanCodePage holds the form tables and
 * classifies bytes. SamanShaping uses it to give each run of letter bytes its contextual forms and
 * then fuses Alef and Laam pairs into the La byte, while PerformUnshaping only splits La again.
 * SamanDecoder maps each byte to one char through a many-to-one table, and SamanEncoding forwards
 * its work to a SamanEncoder and SamanDecoder created once per instance. Transform wraps
 * Encoding.Convert, and ConverterSettings names the appSettings keys read for illegal characters.
 */
namespace TELRANIX.CPConverter.Internal
{
   using System.Collections.Generic;
   using System.Text;
   using System.Linq;
   using System;

   /// <summary>
   /// The form tables are static and shared, but each instance builds its own reverse map from form
   /// bytes to letters, so the form queries below work only through an instance. A letter whose
   /// forms repeat a byte, such as Beh with 0x93 for initial and medial and 0x92 for final and
   /// isolated, needs only its distinct bytes registered.
   /// </summary>
   public class SamanCodePage 
   {
      /// <summary>
      /// This table contains the Saman codes of each letter in its initial, medial,
      /// final and isolated forms.
      /// </summary>

      public static readonly SamanLetter Hamzeh = new SamanLetter ( 
         initial  : 0x8e, // 142
         medial   : 0x8e, // 142
         final    : 0x8f, // 143
         isolated : 0x8f // 143
      );
      /// <summary>
      /// Alef's medial and final forms share 0x91. Shaping and ComposeLaLigature test for it
      /// through Alef.Medial, and DecomposeLaLigature writes it back through Alef.Final, so the two
      /// names must keep the same byte.
      /// </summary>
      public static readonly SamanLetter Alef = new SamanLetter ( 
         initial  : 0xb3, // 179
         medial   : 0x91, // 145
         final    : 0x91, // 145
         isolated : 0xb3  // 179
      );
      public static readonly SamanLetter AlefWithCap = new SamanLetter ( 
         initial  : 0xb2, // 178
         medial   : 0xb2, // 178
         final    : 0xb2, // 178
         isolated : 0xb2  // 178
      );
      public static readonly SamanLetter Beh = new SamanLetter ( 
         initial  : 0x93, // 147
         medial   : 0x93, // 147
         final    : 0x92, // 146
         isolated : 0x92  // 146
      );
      public static readonly SamanLetter Peh = new SamanLetter ( 
         initial  : 0x95, // 149
         medial   : 0x95, // 149
         final    : 0x94, // 148
         isolated : 0x94  // 148
      );
      public static readonly SamanLetter Teh = new SamanLetter ( 
         initial  : 0x97, // 151
         medial   : 0x97, // 151
         final    : 0x96, // 150
         isolated : 0x96  // 150
      );
      public static readonly SamanLetter Theh = new SamanLetter ( 
         initial  : 0x99, // 153
         medial   : 0x99, // 153
         final    : 0x98, // 152
         isolated : 0x98  // 152
      );
      public static readonly SamanLetter Jeem = new SamanLetter ( 
         initial  : 0x9b, // 155
         medial   : 0x9b, // 155
         final    : 0x9a, // 154
         isolated : 0x9a  // 154
      );
      public static readonly SamanLetter Cheh = new SamanLetter ( 
         initial  : 0x9d, // 157
         medial   : 0x9d, // 157
         final    : 0x9c, // 156
         isolated : 0x9c  // 156
      );
      public static readonly SamanLetter Hah = new SamanLetter ( 
         initial  : 0x9f, // 159
         medial   : 0x9f, // 159
         final    : 0x9e, // 158
         isolated : 0x9e  // 158
      );
      public static readonly SamanLetter Kheh = new SamanLetter ( 
         initial  : 0xa1, // 161
         medial   : 0xa1, // 161
         final    : 0xa0, // 160
         isolated : 0xa0  // 160
      );
      public static readonly SamanLetter Daal = new SamanLetter ( 
         initial  : 0xa2, // 162  
         medial   : 0xa2, // 162  
         final    : 0xa2, // 162
         isolated : 0xa2  // 162
      );
      public static readonly SamanLetter Zaal = new SamanLetter ( 
         initial  : 0xa3, // 163
         medial   : 0xa3, // 163
         final    : 0xa3, // 163
         isolated : 0xa3  // 163
      );
      public static readonly SamanLetter Reh = new SamanLetter ( 
         initial  : 0xa4, // 164
         medial   : 0xa4, // 164
         final    : 0xa4, // 164
         isolated : 0xa4  // 164
      );
      public static readonly SamanLetter Zeh = new SamanLetter ( 
         initial  : 0xa5, // 165
         medial   : 0xa5, // 165
         final    : 0xa5, // 165
         isolated : 0xa5  // 165
      );
      public static readonly SamanLetter Jeh = new SamanLetter ( 
         initial  : 0xa6, // 166
         medial   : 0xa6, // 166
         final    : 0xa6, // 166
         isolated : 0xa6  // 166
      );
      public static readonly SamanLetter Seen = new SamanLetter ( 
         initial  : 0xa8, // 168
         medial   : 0xa8, // 168
         final    : 0xa7, // 167
         isolated : 0xa7  // 167
      );
      public static readonly SamanLetter Sheen = new SamanLetter ( 
         initial  : 0xaa, // 170
         medial   : 0xaa, // 170
         final    : 0xa9, // 169
         isolated : 0xa9  // 169
      );
      public static readonly SamanLetter Saad = new SamanLetter ( 
         initial  : 0xac, // 172
         medial   : 0xac, // 172
         final    : 0xab, // 171
         isolated : 0xab  // 171
      );
      public static readonly SamanLetter Zaad = new SamanLetter ( 
         initial  : 0xae, // 174
         medial   : 0xae, // 174
         final    : 0xad, // 173
         isolated : 0xad  // 173
      );
      public static readonly SamanLetter Tah = new SamanLetter ( 
         initial  : 0xaf, // 175
         medial   : 0xaf, // 175
         final    : 0xaf, // 175
         isolated : 0xaf  // 175
      );
      
      /// <summary>
      /// Zah sits at 0xe0, past a gap after Tah. With OldYeh at 0xdf it opens the second range that
      /// IsSamanLetter accepts, and that range ends at Yeh.Initial (0xfe).
      /// </summary>
      public static readonly SamanLetter Zah = new SamanLetter ( 
         initial  : 0xe0, // 224
         medial   : 0xe0, // 224
         final    : 0xe0, // 224
         isolated : 0xe0  // 224
      );
      /// <summary>
      /// Ein and Ghein are the only letters with four distinct bytes, so all four are registered in
      /// the letter map and listed in the decoder table.
      /// </summary>
      public static readonly SamanLetter Ein = new SamanLetter ( 
         initial  : 0xe4, // 228
         medial   : 0xe3, // 227
         final    : 0xe2, // 226
         isolated : 0xe1  // 225
      );
      public static readonly SamanLetter Ghein = new SamanLetter ( 
         initial  : 0xe8, // 232
         medial   : 0xe7, // 231
         final    : 0xe6, // 230
         isolated : 0xe5  // 229
      );
      public static readonly SamanLetter Feh = new SamanLetter ( 
         initial  : 0xea, // 234
         medial   : 0xea, // 234
         final    : 0xe9, // 233
         isolated : 0xe9  // 233
      );
      public static readonly SamanLetter Ghaaf = new SamanLetter ( 
         initial  : 0xec, // 236
         medial   : 0xec, // 236
         final    : 0xeb, // 235
         isolated : 0xeb  // 235
      );
      public static readonly SamanLetter Kaaf = new SamanLetter ( 
         initial  : 0xee, // 238
         medial   : 0xee, // 238
         final    : 0xed, // 237
         isolated : 0xed  // 237
      );
      public static readonly SamanLetter Gaaf = new SamanLetter ( 
         initial  : 0xf0, // 240
         medial   : 0xf0, // 240
         final    : 0xef, // 239
         isolated : 0xef  // 239
      );
      /// <summary>
      /// Laam skips 0xf2 between its final (0xf1) and initial (0xf3) bytes. That byte is La, which
      /// ComposeLaLigature writes in place of a medial Alef followed by Laam.Initial.
      /// </summary>
      public static readonly SamanLetter Laam = new SamanLetter ( 
         initial  : 0xf3, // 243
         medial   : 0xf3, // 243
         final    : 0xf1, // 241
         isolated : 0xf1  // 241
      );
      public static readonly SamanLetter Meem = new SamanLetter ( 
         initial  : 0xf5, // 245
         medial   : 0xf5, // 245
         final    : 0xf4, // 244
         isolated : 0xf4  // 244
      );
      public static readonly SamanLetter Noon = new SamanLetter ( 
         initial  : 0xf7, // 247
         medial   : 0xf7, // 247
         final    : 0xf6, // 246
         isolated : 0xf6  // 246
      );
      public static readonly SamanLetter Vaav = new SamanLetter ( 
         initial  : 0xf8, // 248
         medial   : 0xf8, // 248
         final    : 0xf8, // 248  
         isolated : 0xf8  // 248
      );
      /// <summary>
      /// Heh has three distinct bytes: initial 0xfb, medial 0xfa, and 0xf9 shared by final and
      /// isolated. All three are map keys.
      /// </summary>
      public static readonly SamanLetter Heh = new SamanLetter (
         initial  : 0xfb, // 251
         medial   : 0xfa, // 250 
         final    : 0xf9, // 249
         isolated : 0xf9  // 249
      );
      /// <summary>
      /// Yeh.Initial (0xfe) is also the upper bound of the second letter range in IsSamanLetter, so
      /// 0xff is never treated as a letter.
      /// </summary>
      public static readonly SamanLetter Yeh = new SamanLetter (
         initial  : 0xfe, // 254
         medial   : 0xfe, // 254
         final    : 0xfc, // 252
         isolated : 0xfd  // 253
      );

      /// <summary>
      /// Contains the codes of some un-combineable letters 
      /// </summary>
      public static readonly byte La = 0xf2; // 242
      /// <summary>
      /// OldFarsiDigit0 and OldFarsiDigit1 fall outside IsSamanDigit, which covers only the
      /// FarsiDigit bytes. The decoder still maps them to the same digits as FarsiDigit0 and
      /// FarsiDigit1.
      /// </summary>
      public static readonly byte OldFarsiDigit0 = 0x80; // 128
      public static readonly byte OldFarsiDigit1 = 0x81; // 129
      /// <summary>
      /// FarsiDigit0 and FarsiDigit1 sit apart from the contiguous run FarsiDigit2 to FarsiDigit9
      /// (0x82 to 0x89).
      /// </summary>
      public static readonly byte FarsiDigit0    = 0xb9; // 185
      public static readonly byte FarsiDigit1    = 0xb1; // 177
      public static readonly byte FarsiDigit2    = 0x82; // 130
      public static readonly byte FarsiDigit3    = 0x83; // 131
      public static readonly byte FarsiDigit4    = 0x84; // 132
      public static readonly byte FarsiDigit5    = 0x85; // 133
      public static readonly byte FarsiDigit6    = 0x86; // 134
      public static readonly byte FarsiDigit7    = 0x87; // 135
      public static readonly byte FarsiDigit8    = 0x88; // 136
      public static readonly byte FarsiDigit9    = 0x89; // 137
      /// <summary>
      /// OldHamzeh, OldAlefWithCap, OldAlef, OldHah, OldKheh, OldZaah and OldYeh all fall inside
      /// the ranges of IsSamanLetter, so shaping treats them as letters. None of them is a key of
      /// the letter map, so their forms are whatever byte SamanEncoder.MapIllegalChar returns.
      /// </summary>
      public static readonly byte OldHamzeh      = 0xb4; // 180
      public static readonly byte OldAlefWithCap = 0x8d; // 141
      public static readonly byte OldAlef        = 0x90; // 144
      public static readonly byte OldHah         = 0xb6; // 182
      public static readonly byte OldKheh        = 0xb5; // 181
      public static readonly byte OldZaah        = 0xb0; // 176
      public static readonly byte OldYeh         = 0xdf; // 223
      /// <summary>
      /// The punctuation bytes lie outside both letter ranges and are not digits. Shaping leaves
      /// them as they are, and each one ends a run of letters; the decoder maps each to its own
      /// char.
      /// </summary>
      public static readonly byte FarsiComma     = 0x8a; // 138
      public static readonly byte FarsiDash      = 0xb7; // 183
      public static readonly byte FarsiQuestionMark = 0x8c; // 140
      public static readonly byte FarsiThousandSeparator = 0xb8; // 184

      /// <summary>
      /// Accepts 0x20 through 0x7f, the same range SamanDecoder passes through unchanged. Bytes
      /// below 0x20 are excluded, so a direct call such as ToInitial with a control byte goes past
      /// this test to the letter map and then to MapIllegalChar.
      /// </summary>
      public bool IsLatinCharacter (byte charByte)
      {
         return charByte >= 0x20 && //32
                charByte <  0x80;   //128
      }

      /// <summary>
      /// The contiguous digits are tested as a range and the two outliers by equality.
      /// LetterFromByte gives every byte that passes here one byte for all four forms, so shaping
      /// never changes a digit.
      /// </summary>
      public bool IsSamanDigit (byte ch)
      {
         if (ch >= SamanCodePage.FarsiDigit2 && ch <= SamanCodePage.FarsiDigit9) return true;
         else if (ch == SamanCodePage.FarsiDigit0 || ch == SamanCodePage.FarsiDigit1) return true;

         return false;
      }
      /// <summary>
      /// Decides which bytes shaping groups into words: 0x8d to 0xb6 minus FarsiDigit1, and OldYeh
      /// (0xdf) to Yeh.Initial (0xfe). La (0xf2) lies inside the second range, so a La already
      /// present in the input is shaped as a letter.
      /// </summary>
      public bool IsSamanLetter (byte ch)
      {
         // The first range runs from 0x8d to 0xb6 and excludes FarsiDigit1 (0xb1). The comma
         // (0x8a) and FarsiQuestionMark (0x8c) lie below it; FarsiDash (0xb7), the thousand
         // separator (0xb8) and FarsiDigit0 (0xb9) lie above it, so none of them is a letter.
         if (ch >= SamanCodePage.OldAlefWithCap && 
             ch <= SamanCodePage.OldHah &&
             ch != SamanCodePage.FarsiDigit1)
            return true;
         else if (ch >= SamanCodePage.OldYeh && 
                  ch <= SamanCodePage.Yeh.Initial) 
            return true;

         return false;
      }

      /// <summary>
      /// Each Is test asks whether the byte equals that form of its own letter, so one byte can
      /// pass several tests. Daal's 0xa2 passes all four, and Beh's 0x92 passes IsFinal and
      /// IsIsolated. A Latin byte or digit also passes all four, because LetterFromByte gives it
      /// the same byte for every form.
      /// </summary>
      public bool IsInitial (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return letter == samanLetter.Initial;
      }

      public bool IsMedial (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return letter == samanLetter.Medial;
      }

      public bool IsFinal (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return letter == samanLetter.Final;
      }

      public bool IsIsolated (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return letter == samanLetter.Isolated;
      }

      /// <summary>
      /// Each To method looks up the letter that owns the byte and returns the requested form, so
      /// any form of a letter converts to any other. For example, ToFinal(0x93) returns Beh.Final
      /// 0x92, and ToInitial(0xe1) returns Ein.Initial 0xe4.
      /// </summary>
      public byte ToInitial (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return samanLetter.Initial;
      }

      public byte ToMedial (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return samanLetter.Medial;
      }

      public byte ToFinal (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return samanLetter.Final;
      }

      public byte ToIsolated (byte letter)
      {
         SamanLetter samanLetter = LetterFromByte (letter);
         return samanLetter.Isolated;
      }

      /// <summary>
      /// The letter map is filled here because every form query depends on it.
      /// </summary>
      public SamanCodePage ()
      {
         InitLetterMap ();
      }

      /// <summary>
      /// Each line registers every distinct byte of one letter, pointing back to its SamanLetter,
      /// so a lookup from any form reaches the whole letter. A letter whose four forms share a byte
      /// needs a single entry. Indexer assignment is used, so a repeated byte would overwrite the
      /// earlier entry rather than throw.
      /// </summary>
      private void InitLetterMap()
      {
         _letterMap = new Dictionary<byte,SamanLetter>(); 
         _letterMap[Hamzeh.Initial]    = _letterMap[Hamzeh.Isolated]    = Hamzeh;
                                         _letterMap[AlefWithCap.Isolated] = AlefWithCap;
         _letterMap[Alef.Final]        = _letterMap[Alef.Isolated]      = Alef;
         _letterMap[Beh.Initial]       = _letterMap[Beh.Isolated]       = Beh;
         _letterMap[Peh.Initial]       = _letterMap[Peh.Isolated]       = Peh;
         _letterMap[Teh.Initial]       = _letterMap[Teh.Isolated]       = Teh;
         _letterMap[Theh.Initial]      = _letterMap[Theh.Isolated]      = Theh;
         _letterMap[Jeem.Initial]      = _letterMap[Jeem.Isolated]      = Jeem;
         _letterMap[Cheh.Initial]      = _letterMap[Cheh.Isolated]      = Cheh;
         _letterMap[Hah.Initial]       = _letterMap[Hah.Isolated]       = Hah;
         _letterMap[Kheh.Initial]      = _letterMap[Kheh.Isolated]      = Kheh;
                                         _letterMap[Daal.Isolated]      = Daal;
                                         _letterMap[Zaal.Isolated]      = Zaal;
                                         _letterMap[Reh.Isolated]       = Reh;
                                         _letterMap[Zeh.Isolated]       = Zeh;
                                         _letterMap[Jeh.Isolated]       = Jeh;
         _letterMap[Seen.Initial]      = _letterMap[Seen.Isolated]      = Seen;
         _letterMap[Sheen.Initial]     = _letterMap[Sheen.Isolated]     = Sheen;
         _letterMap[Saad.Initial]      = _letterMap[Saad.Isolated]      = Saad;
         _letterMap[Zaad.Initial]      = _letterMap[Zaad.Isolated]      = Zaad;
                                         _letterMap[Tah.Isolated]       = Tah;
                                         _letterMap[Zah.Isolated]       = Zah;
         // Ein and Ghein register four keys each because all of their forms differ.
         _letterMap[Ein.Initial]       = _letterMap[Ein.Medial]         = _letterMap[Ein.Final]  = _letterMap[Ein.Isolated]  = Ein;
         _letterMap[Ghein.Initial]     = _letterMap[Ghein.Medial]       = _letterMap[Ghein.Final]= _letterMap[Ghein.Isolated]= Ghein;
         _letterMap[Feh.Initial]       = _letterMap[Feh.Isolated]       = Feh;
         _letterMap[Ghaaf.Initial]     = _letterMap[Ghaaf.Isolated]     = Ghaaf;
         _letterMap[Kaaf.Initial]      = _letterMap[Kaaf.Isolated]      = Kaaf;
         _letterMap[Gaaf.Initial]      = _letterMap[Gaaf.Isolated]      = Gaaf;
         _letterMap[Laam.Initial]      = _letterMap[Laam.Isolated]      = Laam;
         _letterMap[Meem.Initial]      = _letterMap[Meem.Isolated]      = Meem;
         _letterMap[Noon.Initial]      = _letterMap[Noon.Isolated]      = Noon;
                                         _letterMap[Vaav.Isolated]      = Vaav;
         // Heh registers its medial byte and Yeh its final byte, since in those letters that form
         // has a byte of its own.
         _letterMap[Heh.Initial]       = _letterMap[Heh.Medial]         = _letterMap[Heh.Isolated]  = Heh;
         _letterMap[Yeh.Initial]       = _letterMap[Yeh.Final]          = _letterMap[Yeh.Isolated]  = Yeh;
      }

      /// <summary>
      /// Resolves a byte to a SamanLetter in three ordered steps. Latin bytes and digits come first
      /// and get a letter whose four forms are the byte itself, so shaping leaves them unchanged.
      /// Letter-map keys come next. Any other byte goes to SamanEncoder.MapIllegalChar, and the
      /// byte it returns fills all four forms.
      /// </summary>
      private SamanLetter LetterFromByte(byte letterByte)
      {
         // A new SamanLetter is built on each call for these bytes; they are not stored in the
         // map.
         if (IsLatinCharacter(letterByte) || IsSamanDigit(letterByte))
            return new SamanLetter(letterByte, letterByte, letterByte, letterByte);

         if (_letterMap.ContainsKey(letterByte))
            return _letterMap[letterByte];

         // Reached for letter-range bytes that are not keys, such as the Old codes or La. What
         // MapIllegalChar returns, or whether it throws, is decided there and not here.
         byte samanChar = SamanEncoder.MapIllegalChar(letterByte);
         return new SamanLetter(samanChar, samanChar, samanChar, samanChar);
      }

      /// <summary>
      /// Keyed by form byte; filled once in the constructor and only read afterwards.
      /// </summary>
      private Dictionary<byte, SamanLetter> _letterMap;
   }
}
namespace TELRANIX.CPConverter.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Static wrappers over Encoding.Convert. Each one returns an empty result for null or empty
    /// input before any encoding is used.
    /// </summary>
    internal static class Transform
    {
        /// <summary>
        /// Returns passed-in byte[] bytes as string containing unicode characters
        /// </summary>
        internal static string ToText(byte[] bytes, Encoding source)
        {
            // Defaults the target to UTF8, so the bytes are converted to UTF-8 and then decoded
            // back into a string.
            return ToText(bytes, source, Encoding.UTF8);
        }

        /// <summary>
        /// Returns passed-in byte[] bytes as string, containing unicode characters
        /// </summary>
        internal static string ToText(byte[] bytes, Encoding source, Encoding target)
        {
            if ((bytes == null) || (bytes.Length == 0)) return "";

            // Decodes with the same target used for the conversion, so the intermediate bytes are
            // always read in the encoding they were written in.
            return new string(target.GetChars(Encoding.Convert(source, target, bytes)));
        }

        /// <summary>
        /// Converts passed-in byte[] bytes from the source encoding to the target encoding
        /// </summary>
        internal static byte[] ToBytes(byte[] inputBytes, Encoding source, Encoding target)
        {
            // Returns a new empty array, not null, for null or empty input.
            if ((inputBytes == null) || (inputBytes.Length == 0)) return new byte[] {};

            return Encoding.Convert(source, target, inputBytes);
        }

        /// <summary>
        /// Converts a unicode string to an array of bytes in the target encoding,
        /// anticipating that the string contains unicode characters.
        /// </summary>
        internal static byte[] ToBytes(String text, Encoding target)
        {
            // Uses UTF8 as the source, so the text is first encoded to UTF-8 bytes and then
            // converted into the target encoding.
            return ToBytes(text, Encoding.UTF8, target);
        }

        /// <summary>
        /// Converts a string to an array of bytes in the target encoding,
        /// </summary>
        internal static byte[] ToBytes(String text, Encoding source, Encoding target)
        {
            if ((text == null) || (text.Length == 0)) return new byte[] { };

            // The string is first encoded with source. Encoding.Convert then decodes those bytes
            // with source and re-encodes them with target, so a SamanEncoding target does its work
            // in its own GetBytes.
            return Encoding.Convert(source, target, source.GetBytes(text));
        }

    }
}
namespace TELRANIX.CPConverter.Internal
{
   /// <summary>
   /// Plugs the Saman conversion into System.Text.Encoding by forwarding each count and conversion
   /// call to one SamanEncoder or SamanDecoder field. Every call passes true for flush, so each
   /// call is handled as complete input.
   /// </summary>
   public class SamanEncoding : System.Text.Encoding
   {
      /// <summary>
      /// Created once per SamanEncoding and reused by every GetByteCount and GetBytes call on that
      /// instance.
      /// </summary>
      private SamanEncoder _encoder = new SamanEncoder ();
      private SamanDecoder _decoder = new SamanDecoder();

      public override int GetByteCount(char[] chars, int index, int count)
      {
         return _encoder.GetByteCount(chars, index, count, true);
      }

      public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
      {
         return _encoder.GetBytes (chars, charIndex, charCount, bytes, byteIndex, true);
      }

      public override int GetCharCount(byte[] bytes, int index, int count)
      {
         return _decoder.GetCharCount (bytes, index, count, true);
      }

      public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
      {
         return _decoder.GetChars (bytes, byteIndex, byteCount, chars, charIndex, true);
      }

      /// <summary>
      /// Assumes at most one byte per char.
      /// </summary>
      public override int GetMaxByteCount(int charCount)
      {
         return charCount;
      }

      /// <summary>
      /// SamanDecoder writes exactly one char per byte, so the byte count is also the maximum char
      /// count.
      /// </summary>
      public override int GetMaxCharCount(int byteCount)
      {
         return byteCount;
      }
       
   }
}
namespace TELRANIX.CPConverter
{
   /// <summary>
   /// Holds only the key names under which the two settings are looked up in appSettings, not their
   /// values. The documentation on each key describes the values it accepts.
   /// </summary>
   public static class ConverterSettings
   {

      /// <summary>
      /// If <see cref="ConverterSettings.IllegalCharPolicy"/> 
      /// is <see cref="Internal.CharMappingPolicy.Fallback"/>, this 
      /// setting must be set.
      /// 
      /// The value is a hexadecimal byte, such as "3F" for '?'.
      /// 
      /// Example, in the appSettings of TELRANIX.CPConverter.dll.config: <code>&lt;add key="FallbackChar" value="3F" /&gt;</code>
      /// 
      /// </summary>
      public static readonly string FallbackChar = "FallbackChar";

      ///<summary>
      /// Policy to take when an illegal character is found.
      ///
      /// Allowed values are the names of the <see cref="Internal.CharMappingPolicy"/> members: Ignore
      /// keeps the character's (low) byte, Fallback puts <see cref="FallbackChar"/> in its place.
      ///
      /// There is no default value: if the setting is missing or unknown, mapping an illegal character throws.
      ///
      /// Example, in the appSettings of TELRANIX.CPConverter.dll.config:
      /// <code>&lt;add key="IllegalCharPolicy" value="Fallback" /&gt;</code>
      /// </summary>
      public static readonly string IllegalCharPolicy = "IllegalCharPolicy";
   }
}
namespace TELRANIX.CPConverter.Internal
{
   /// <summary>
   /// Holds the four form bytes of one letter. The fields are set only in the constructor and
   /// exposed through get-only properties, so the static tables in SamanCodePage cannot be changed
   /// after construction.
   /// </summary>
   public class SamanLetter 
   {
      /// <summary>
      /// Argument order is initial, medial, final, isolated. Passing one byte four times, as
      /// LetterFromByte does, yields a letter that every To method maps to itself.
      /// </summary>
      public SamanLetter (byte initial, byte medial, byte final, byte isolated)
      {
         _initial  = initial;
         _medial   = medial;
         _final    = final;
         _isolated = isolated;
      }

      public byte Initial
      {
         get { return _initial; }
      }

      public byte Medial
      {
         get { return _medial; }
      }

      public byte Final
      {
         get { return _final; }
      }

      public byte Isolated
      {
         get { return _isolated; }
      }

      private byte _initial;
      private byte _medial;
      private byte _final;
      private byte _isolated;
   }
}
namespace TELRANIX.CPConverter.Internal
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;

   /// <summary>
   /// Owns its own SamanCodePage for byte classification and form lookups.
   /// </summary>
   internal class SamanShaping
   {
      /// <summary>
      /// Returns a new array, because the input is cloned before any change. The result may be
      /// shorter than the input when ComposeLaLigature removes bytes.
      /// </summary>
      public byte[] PerformShaping (byte[] samanBytes)
      {
         byte[] output = (byte[]) samanBytes.Clone();

         // Words are processed in byte order, where the first letter of the run gets the Final
         // form and the last gets the Initial form. The code therefore expects the visual
         // (right-to-left reversed) order that this code page uses. A single-letter run receives
         // Final, then Initial, and at last Isolated, because wordBegin == wordEnd.
         int wordBegin = Array.FindIndex (output, _samanCP.IsSamanLetter);
         // Each pass shapes one maximal run of letter bytes and then searches for the next run
         // after it, so bytes between runs are never changed by this loop.
         while (wordBegin != -1)
         {
            int wordEnd = wordBegin;
            while (wordEnd < output.Length && _samanCP.IsSamanLetter (output[wordEnd]))
               wordEnd++;
            // The inner loop stops one past the last letter or at the array end, so the decrement
            // leaves wordEnd on the last letter of the run.
            wordEnd--;

            // Example: [Ein 0xe1, Reh 0xa4, Beh 0x92] becomes Ein.Final 0xe2, Reh medial 0xa4 and
            // Beh.Initial 0x93 here. The check below then sees 0xa4, which passes IsFinal, and
            // turns 0xe2 into Ein.Isolated 0xe1.
            output[wordBegin] = _samanCP.ToFinal (output[wordBegin]);
            // For a two-letter run this loop does not execute. For a one-letter run, the Initial
            // write below replaces the Final just written.
            for (int index = wordBegin + 1; index < wordEnd; index++)
               output[index] = _samanCP.ToMedial (output[index]);
            output[wordEnd] = _samanCP.ToInitial (output[wordEnd]);

            // Position wordBegin+1 is the letter that precedes the first letter in reading order.
            // If that letter is Final or Isolated it does not join forward, so the first letter
            // must stand Isolated. A one-letter run joins nothing, so it stands Isolated without
            // reading past it.
            if (wordEnd == wordBegin || 
               (_samanCP.IsFinal (output[wordBegin + 1]) || 
               _samanCP.IsIsolated (output[wordBegin + 1])))
            {
               output[wordBegin] = _samanCP.ToIsolated (output[wordBegin]);
            }
            // Applies the same rule to Alef inside the run: a medial Alef 0x91 whose neighbour at
            // index+1 is in a final or isolated form takes Alef.Isolated 0xb3. Because index stays
            // below wordEnd, index+1 never passes the end of the run.
            for (int index = wordBegin + 1; index < wordEnd; index++)
            {
               if (output[index] == SamanCodePage.Alef.Medial && 
                  (_samanCP.IsFinal (output[index + 1]) || _samanCP.IsIsolated (output[index + 1])))
               {
                  output[index] = _samanCP.ToIsolated (output[index]);
               }

            }

            // Searching from wordEnd+1 starts at the byte that ended the run, which is not a
            // letter, so the next match is a new word. When wordEnd+1 equals the array length,
            // FindIndex returns -1 and the loop ends.
            wordBegin = Array.FindIndex (output, wordEnd + 1, _samanCP.IsSamanLetter);
         }

         // Ligatures are formed only after every run is shaped, because they match on the shaped
         // bytes Alef.Medial and Laam.Initial.
         output = ComposeLaLigature (output);
         return output;
      }

      /// <summary>
      /// Undoes only the La ligature, and other bytes keep their shaped forms. The decoder table
      /// maps each listed form of a letter to the same char.
      /// </summary>
      public byte[] PerformUnshaping (byte[] samanBytes)
      {
         return DecomposeLaLigature (samanBytes);
      }

      /// <summary>
      /// Works on a copy and returns it, so the caller's bytes are not changed.
      /// </summary>
      byte[] ComposeLaLigature (byte[] samanBytes)
      {
         byte[] composed = (byte[]) samanBytes.Clone();
         int deleted = 0;
         // The bound uses the full length even after deletions, so the scan also passes over the
         // zero-filled tail. A zero byte never equals Alef.Medial, so the tail adds no matches.
         for (int i = 0; i < composed.Length - 1; i++)
         {
            // Example: [0x91, 0xf3, 0xa4] becomes [0xf2, 0xa4, 0] here and is then resized to
            // [0xf2, 0xa4]. Because Alef.Medial equals Alef.Final, a run-first Alef left in its
            // Final form can also match.
            if (composed [i] == SamanCodePage.Alef.Medial && 
                composed [i + 1] == SamanCodePage.Laam.Initial)
            {
               composed[i] = SamanCodePage.La;
               // Shifts every byte after the Laam one place left, overwriting the Laam, so the
               // pair now takes a single byte.
               for (int j = i + 2; j < composed.Length; j++)
                  composed[j - 1] = composed [j];
               deleted++;
               // Zeros the slot freed at the end. deleted counts the bytes to trim once the scan
               // is over.
               composed [composed.Length - deleted] = 0;
            }
         }

         // Array.Resize copies into a new array of the reduced length, which drops exactly the
         // zeroed tail.
         if (deleted > 0)
            Array.Resize (ref composed, composed.Length - deleted);

         return composed;
      }

      /// <summary>
      /// Counts La bytes first so the output can be allocated once at its final size: the input
      /// length plus one byte for each La. With no La, the input array itself is returned, not a
      /// copy.
      /// </summary>
      byte[] DecomposeLaLigature (byte[] samanBytes)
      {
         byte[] output = samanBytes;
         int laCount = 0;
         for (int i = 0; i < samanBytes.Length; i++)
         {
            if (samanBytes [i] == SamanCodePage.La)
               laCount++;
         }

         if (laCount > 0)
         {
            output = new byte[samanBytes.Length + laCount];
            int inputIndex = 0;
            int outputIndex = 0;
            while (inputIndex < samanBytes.Length)
            {
               if (samanBytes [inputIndex] == SamanCodePage.La)
               {
                  // Writes Alef.Final and then Laam.Initial, the reverse of ComposeLaLigature,
                  // which matched Alef.Medial. Both names hold 0x91, so composing and then
                  // decomposing restores the original pair of bytes.
                  output [outputIndex    ] = SamanCodePage.Alef.Final;
                  output [outputIndex + 1] = SamanCodePage.Laam.Initial;
                  outputIndex += 2;
               }
               else
               {
                  output [outputIndex] = samanBytes [inputIndex];
                  outputIndex++;
               }
               inputIndex++;
            }
            
         }
         return output;
      }

      private bool IsWhitespace (byte ch)
      {
         return ch == 0x20;
      }

      private SamanCodePage _samanCP = new SamanCodePage();
   }
}
namespace TELRANIX.CPConverter.Internal
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;

   /// <summary>
   /// Turns Saman bytes into chars one for one. The table built in the constructor maps several
   /// forms of a letter, and the old and new codes of a letter or digit, onto a single char, so
   /// decoding cannot be reversed byte for byte.
   /// </summary>
   internal class SamanDecoder : Decoder
   {
      public SamanDecoder()
      {
         BuildInternalMap();
      }

      private void BuildInternalMap()
      {
         _samanToUnicodeMap = new Dictionary<byte, char>();
         // Several bytes share one char here; for example, OldFarsiDigit0 and FarsiDigit0 both
         // decode to ArabicDigit0.
         _samanToUnicodeMap[SamanCodePage.OldFarsiDigit0] = UnicodeLetter.ArabicDigit0;
         _samanToUnicodeMap[SamanCodePage.OldFarsiDigit1] = UnicodeLetter.ArabicDigit1;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit0] = UnicodeLetter.ArabicDigit0;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit1] = UnicodeLetter.ArabicDigit1;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit2] = UnicodeLetter.ArabicDigit2;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit3] = UnicodeLetter.ArabicDigit3;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit4] = UnicodeLetter.ArabicDigit4;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit5] = UnicodeLetter.ArabicDigit5;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit6] = UnicodeLetter.ArabicDigit6;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit7] = UnicodeLetter.ArabicDigit7;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit8] = UnicodeLetter.ArabicDigit8;
         _samanToUnicodeMap[SamanCodePage.FarsiDigit9] = UnicodeLetter.ArabicDigit9;

         // Hamzeh.Initial (0x8e, which is also its medial byte) decodes to HamzehYeh. The final
         // and isolated byte 0x8f and OldHamzeh decode to Hamzeh, so the form of this letter
         // decides which char comes out.
         _samanToUnicodeMap[SamanCodePage.Hamzeh.Initial] = UnicodeLetter.HamzehYeh;
         _samanToUnicodeMap[SamanCodePage.Hamzeh.Isolated] = UnicodeLetter.Hamzeh;
         _samanToUnicodeMap[SamanCodePage.OldHamzeh] = UnicodeLetter.Hamzeh;
         _samanToUnicodeMap[SamanCodePage.OldAlefWithCap] = UnicodeLetter.AlefWithCap;
         _samanToUnicodeMap[SamanCodePage.AlefWithCap.Isolated] = UnicodeLetter.AlefWithCap;
         _samanToUnicodeMap[SamanCodePage.OldAlef] = UnicodeLetter.Alef;
         _samanToUnicodeMap[SamanCodePage.Alef.Final] = UnicodeLetter.Alef;
         _samanToUnicodeMap[SamanCodePage.Alef.Isolated] = UnicodeLetter.Alef;
         _samanToUnicodeMap[SamanCodePage.Beh.Initial] = UnicodeLetter.Beh;
         _samanToUnicodeMap[SamanCodePage.Beh.Isolated] = UnicodeLetter.Beh;
         _samanToUnicodeMap[SamanCodePage.Peh.Initial] = UnicodeLetter.Peh;
         _samanToUnicodeMap[SamanCodePage.Peh.Isolated] = UnicodeLetter.Peh;
         _samanToUnicodeMap[SamanCodePage.Teh.Initial] = UnicodeLetter.Teh;
         _samanToUnicodeMap[SamanCodePage.Teh.Isolated] = UnicodeLetter.Teh;
                     
         _samanToUnicodeMap[SamanCodePage.Theh.Initial] = UnicodeLetter.Theh;
         _samanToUnicodeMap[SamanCodePage.Theh.Isolated] = UnicodeLetter.Theh;
         _samanToUnicodeMap[SamanCodePage.Jeem.Initial] = UnicodeLetter.Jeem;
         _samanToUnicodeMap[SamanCodePage.Jeem.Isolated] = UnicodeLetter.Jeem;
         _samanToUnicodeMap[SamanCodePage.Cheh.Initial] = UnicodeLetter.Cheh;
         _samanToUnicodeMap[SamanCodePage.Cheh.Isolated] = UnicodeLetter.Cheh;
         _samanToUnicodeMap[SamanCodePage.Hah.Initial] = UnicodeLetter.Hah;
         _samanToUnicodeMap[SamanCodePage.Hah.Isolated] = UnicodeLetter.Hah;
         _samanToUnicodeMap[SamanCodePage.OldHah] = UnicodeLetter.Hah;
         _samanToUnicodeMap[SamanCodePage.Kheh.Initial] = UnicodeLetter.Kheh;
         _samanToUnicodeMap[SamanCodePage.Kheh.Isolated] = UnicodeLetter.Kheh;
         _samanToUnicodeMap[SamanCodePage.OldKheh] = UnicodeLetter.Kheh;

         // Daal, Zaal, Reh, Zeh and Jeh use one byte for all forms, so a single entry per letter
         // covers them.
         _samanToUnicodeMap[SamanCodePage.Daal.Isolated] = UnicodeLetter.Daal;
         _samanToUnicodeMap[SamanCodePage.Zaal.Isolated] = UnicodeLetter.Zaal;
         _samanToUnicodeMap[SamanCodePage.Reh.Isolated] = UnicodeLetter.Reh;
         _samanToUnicodeMap[SamanCodePage.Zeh.Isolated] = UnicodeLetter.Zeh;
         _samanToUnicodeMap[SamanCodePage.Jeh.Isolated] = UnicodeLetter.Jeh;

         _samanToUnicodeMap[SamanCodePage.Seen.Initial] = UnicodeLetter.Seen;
         _samanToUnicodeMap[SamanCodePage.Seen.Isolated] = UnicodeLetter.Seen;
         _samanToUnicodeMap[SamanCodePage.Sheen.Initial] = UnicodeLetter.Sheen;
         _samanToUnicodeMap[SamanCodePage.Sheen.Isolated] = UnicodeLetter.Sheen;
         _samanToUnicodeMap[SamanCodePage.Saad.Initial] = UnicodeLetter.Saad;
         _samanToUnicodeMap[SamanCodePage.Saad.Isolated] = UnicodeLetter.Saad;
         _samanToUnicodeMap[SamanCodePage.Zaad.Initial] = UnicodeLetter.Zaad;
         _samanToUnicodeMap[SamanCodePage.Zaad.Isolated] = UnicodeLetter.Zaad;
         _samanToUnicodeMap[SamanCodePage.Tah.Isolated] = UnicodeLetter.Taah;
         _samanToUnicodeMap[SamanCodePage.OldZaah] = UnicodeLetter.Zaah;
         _samanToUnicodeMap[SamanCodePage.Zah.Isolated] = UnicodeLetter.Zaah;
         _samanToUnicodeMap[SamanCodePage.Ein.Initial] = UnicodeLetter.Ein;
         _samanToUnicodeMap[SamanCodePage.Ein.Medial] = UnicodeLetter.Ein;
         _samanToUnicodeMap[SamanCodePage.Ein.Final] = UnicodeLetter.Ein;
         _samanToUnicodeMap[SamanCodePage.Ein.Isolated] = UnicodeLetter.Ein;
         _samanToUnicodeMap[SamanCodePage.Ghein.Initial] = UnicodeLetter.Ghein;
         _samanToUnicodeMap[SamanCodePage.Ghein.Medial] = UnicodeLetter.Ghein;
         _samanToUnicodeMap[SamanCodePage.Ghein.Final] = UnicodeLetter.Ghein;
         _samanToUnicodeMap[SamanCodePage.Ghein.Isolated] = UnicodeLetter.Ghein;
         _samanToUnicodeMap[SamanCodePage.Feh.Initial] = UnicodeLetter.Feh;
         _samanToUnicodeMap[SamanCodePage.Feh.Isolated] = UnicodeLetter.Feh;
         _samanToUnicodeMap[SamanCodePage.Ghaaf.Initial] = UnicodeLetter.Ghaaf;
         _samanToUnicodeMap[SamanCodePage.Ghaaf.Isolated] = UnicodeLetter.Ghaaf;
         _samanToUnicodeMap[SamanCodePage.Kaaf.Initial] = UnicodeLetter.Kaaf;
         _samanToUnicodeMap[SamanCodePage.Kaaf.Isolated] = UnicodeLetter.Kaaf;
         _samanToUnicodeMap[SamanCodePage.Gaaf.Initial] = UnicodeLetter.Gaaf;
         _samanToUnicodeMap[SamanCodePage.Gaaf.Isolated] = UnicodeLetter.Gaaf;
         _samanToUnicodeMap[SamanCodePage.Laam.Initial] = UnicodeLetter.Laam;
         _samanToUnicodeMap[SamanCodePage.Laam.Isolated] = UnicodeLetter.Laam;
         _samanToUnicodeMap[SamanCodePage.Meem.Initial] = UnicodeLetter.Meem;
         _samanToUnicodeMap[SamanCodePage.Meem.Isolated] = UnicodeLetter.Meem;
         _samanToUnicodeMap[SamanCodePage.Noon.Initial] = UnicodeLetter.Noon;
         _samanToUnicodeMap[SamanCodePage.Noon.Isolated] = UnicodeLetter.Noon;
                     
         _samanToUnicodeMap[SamanCodePage.Vaav.Isolated] = UnicodeLetter.Vaav;
                     
         _samanToUnicodeMap[SamanCodePage.Heh.Initial] = UnicodeLetter.Heh;
         _samanToUnicodeMap[SamanCodePage.Heh.Medial] = UnicodeLetter.Heh;
         _samanToUnicodeMap[SamanCodePage.Heh.Isolated] = UnicodeLetter.Heh;
         _samanToUnicodeMap[SamanCodePage.Yeh.Initial] = UnicodeLetter.Yeh;
         _samanToUnicodeMap[SamanCodePage.Yeh.Final] = UnicodeLetter.Yeh;
         _samanToUnicodeMap[SamanCodePage.Yeh.Isolated] = UnicodeLetter.Yeh;
         _samanToUnicodeMap[SamanCodePage.OldYeh] = UnicodeLetter.Yeh;
         _samanToUnicodeMap[SamanCodePage.FarsiComma] = UnicodeLetter.FarsiComma;
         _samanToUnicodeMap[SamanCodePage.FarsiDash] = UnicodeLetter.FarsiDash;
         _samanToUnicodeMap[SamanCodePage.FarsiQuestionMark] = UnicodeLetter.FarsiQuestionMark;
         _samanToUnicodeMap[SamanCodePage.FarsiThousandSeparator] = UnicodeLetter.FarsiThousandSeparator;
      }

      /// <summary>
      /// Checks the arguments and returns count, because GetChars writes exactly one char per byte.
      /// </summary>
      public override int GetCharCount(byte[] bytes, int index, int count)
      {
         if (bytes == null)
            throw new ArgumentNullException ();
         if (index < 0 || count < 0 || index + count > bytes.Length)
            throw new ArgumentOutOfRangeException ();

         return count;
      }

      public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
      {
         if (chars == null || bytes == null)
            throw new ArgumentNullException ();
         // The caller must supply room in chars for byteCount chars starting at charIndex.
         if (charIndex < 0 || byteIndex < 0 || byteIndex + byteCount > bytes.Length)
            throw new ArgumentOutOfRangeException ();
         int charOut = charIndex;
         for (int i = byteIndex; i < byteIndex + byteCount; i++)
         {
            // Bytes 0x20 to 0x7f pass through as the same code unit, and table bytes are
            // translated. Any other byte, including control bytes and La (0xf2, which is not a
            // key), becomes the char with the same numeric value.
            if (bytes[i] >= 0x20 && bytes[i] <= 0x7f)
               chars [charOut++] = (char) bytes[i];
            else if (_samanToUnicodeMap.ContainsKey (bytes [i]))
               chars [charOut++] = _samanToUnicodeMap[bytes[i]];
            else
               chars [charOut++] = (char) bytes [i];
         }
         // One char is written per byte, so the number of chars written equals byteCount.
         return byteCount;
      }

      private Dictionary<byte, char> _samanToUnicodeMap;
   }
}
