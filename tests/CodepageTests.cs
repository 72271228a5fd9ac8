using System.Reflection;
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

    private static string Cp1256(byte[] bytes) => Encoding.GetEncoding(1256).GetString(bytes);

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
    public void LoginUserNameFormIsTheSameForEitherSpelling()
    {
        // As AuthenticateTSUser builds it for __Enroll__.ugName.
        string Form(string name) => Cp1256(_converter.ToFarsiNumber(_converter.UnicodeToTadbir1256(name)));
        Assert.Equal("علي\u00B1\u201A", Form("علی۱۲"));
        Assert.Equal(Form("علی۱۲"), Form("علي12"));
    }

    [Fact]
    public void LoginPasswordFormWithFarsiNumbersMatchesPersianDigits()
    {
        // As AuthenticateTSUser builds it for __Enroll__.Password1, with its own EncryptPassword.
        MethodInfo encrypt = typeof(SysDataAccessLayer).GetMethod("EncryptPassword", BindingFlags.NonPublic | BindingFlags.Static);
        string Form(byte[] saman) => Cp1256(_converter.SamanToTadbir1256((byte[])encrypt.Invoke(null, new object[] { saman })));
        string typedLatin = Form(_converter.ToFarsiNumber(_converter.UnicodeToSaman("1234")));
        Assert.Equal("H8(\u001B", typedLatin);
        Assert.Equal(typedLatin, Form(_converter.UnicodeToSaman("۱۲۳۴")));
    }

    [Fact]
    public void LatinizeNumbers()
    {
        Assert.Equal("12 34 ab", _codepage.latinizeNumbers("۱۲ ٣٤ ab"));
        Assert.Null(_codepage.latinizeNumbers(null));
    }
}
