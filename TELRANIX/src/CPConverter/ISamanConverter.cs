using System;
using System.Runtime.InteropServices;

using TELRANIX.CPConverter.Internal;

namespace TELRANIX.CPConverter
{
    /// <summary>
    /// Conversions between the legacy byte encoding, the Arabic code page bytes and Unicode
    /// strings. A fixed Guid keeps the interface identity stable for COM callers.
    /// </summary>
    [Guid("7766FB99-7BC8-469b-A982-FF95066BC458")]
    public interface ISamanConverter
    {
        byte[] SamanToArabic(byte[] saman);
        byte[] ArabicToSaman(byte[] arabic);
        byte[] SamanToTadbir1256(byte[] saman);
        byte[] Tadbir1256ToSaman(byte[] tadbir1256);
        string ArabicToUnicode(byte[] arabic);
        byte[] UnicodeToArabic(string unicode);
        string SamanToUnicode(byte[] saman);
        byte[] UnicodeToSaman(string unicode);
    }
}
