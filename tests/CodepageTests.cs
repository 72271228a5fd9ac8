using System.Data.SqlTypes;
using System.Text;
using BaseServices;
using TELRANIX.CPConverter;
using Xunit;

// The code-page conversions the service relies on, through SamanConverter and ICodepageConvertor.
public class CodepageTests
{
    // Persian words, lam-alef, digits and Latin text, in the letters Saman gives back (ي, ك, ١).
    private const string Mixed = "سلام كلاس ١٤٠٢/٠٥ Ali 12 (الف)";

    private readonly SamanConverter _converter = new SamanConverter();
    private readonly ICodepageConvertor _codepage = new CodepageConvertor();

    [Fact]
    public void UnicodeToSamanAndBack()
    {
        // Visual order and shaped: final meem, the La ligature, initial seen.
        Assert.Equal(new byte[] { 0xF4, 0xF2, 0xA8 }, _converter.UnicodeToSaman("سلام"));
        Assert.Equal(Mixed, _converter.SamanToUnicode(_converter.UnicodeToSaman(Mixed)));
    }

    [Fact]
    public void UnicodeToTadbirAndBack()
    {
        // Logical order, laam and alef apart, Saman digit bytes.
        Assert.Equal(new byte[] { 0xE1, 0xC7, 0x20, 0xB1, 0x82 }, _converter.UnicodeToTadbir1256("لا ١٢"));
        Assert.Equal(Mixed, _codepage.fromTadbir(_codepage.toTadbir(Mixed)));
        Assert.Null(_codepage.fromTadbir(null));
    }

    [Fact]
    public void NumberWithArabicSeparatorsKeepsItsOrder()
    {
        // Visual order: the number reads ۱٫۵۰۰ left to right, then the word, last letter first.
        Assert.Equal(new byte[] { 0xB1, 0xB8, 0x85, 0xB9, 0xB9, 0x20, 0xE6, 0xF3, 0x93, 0xF5 }, _converter.UnicodeToSaman("مبلغ ۱٫۵۰۰"));
        Assert.Equal("مبلغ ١٫٥٠٠", _converter.SamanToUnicode(_converter.UnicodeToSaman("مبلغ ۱٫۵۰۰")));
        Assert.Equal("مبلغ ١٫٥٠٠", _codepage.fromTadbir(_codepage.toTadbir("مبلغ ۱٫۵۰۰")));
    }

    [Fact]
    public void TadbirCharactersWithoutSamanCodeGiveNoOtherLetter()
    {
        // ZWNJ (0x9D) and RLM (0xFE) as a varchar column holds them; the encoder puts the configured fallback '?' in their place.
        string stored = Encoding.GetEncoding(1256).GetString(new byte[] { 0xCD, 0xD3, 0xED, 0xE4, 0x9D, 0xD2, 0xC7, 0xCF, 0xE5, 0xFE });
        Assert.Equal("حسين?زاده?", _codepage.fromTadbir(stored));
    }

    [Fact]
    public void LoneLetterStandsIsolated()
    {
        // Ein alone takes its isolated form (0xE1), not its initial one (0xE4).
        Assert.Equal(new byte[] { 0xE1 }, _converter.UnicodeToSaman("ع"));
    }

    [Fact]
    public void CharacterWithoutSamanCodeTakesFallback()
    {
        // The euro sign has no Saman code: the configured fallback '?' stands in its place, not Saad (0xAC).
        Assert.Equal(new byte[] { 0x61, 0x3F, 0x62 }, _converter.UnicodeToSaman("a€b"));
    }

    [Fact]
    public void SqlFunctionsRoundTrip()
    {
        var text = new SqlString("سلام ١٤٠٢ Ali 12");
        SqlString saman = SqlSamanConverter.UnicodeToSaman(text);
        Assert.Equal(text.Value, SqlSamanConverter.SamanToUnicode(saman).Value);
        Assert.Equal(text.Value, SqlSamanConverter.Lanlafen1256ToUnicode(SqlSamanConverter.UnicodeToLanlafen1256(text)).Value);
        Assert.Equal(saman.Value, SqlSamanConverter.Lanlafen1256ToSaman(SqlSamanConverter.SamanToLanlafen1256(saman)).Value);
    }

    [Fact]
    public void LatinizeNumbers()
    {
        Assert.Equal("12 34 ab", _codepage.latinizeNumbers("۱۲ ٣٤ ab"));
        Assert.Null(_codepage.latinizeNumbers(null));
    }
}
