using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using TELRANIX.CPConverter;

/// <summary>
/// Exposes SamanConverter as SQL Server CLR functions; each call builds a new converter.
/// </summary>
public class SqlSamanConverter
{

    /// <summary>
    /// Converts Saman Unicode stored in non Unicode database to Arabic Unicode.
    /// </summary>
    /// <param name="samanText">Saman Unicode string.</param>
    /// <returns>Arabic Unicode string.</returns>
    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString SamanToArabic(SqlString samanText)
    {
        SamanConverter cnv = new SamanConverter();
        byte[] raw = cnv.SamanToArabic(samanText.GetNonUnicodeBytes());
        // LCID 1025 marks the bytes as 1256 Arabic, and they are read as such.
        return new SqlString(1025, SqlCompareOptions.None, raw, false);
    }

    /// <summary>
    /// Converts Arabic Unicode stored in non Unicode database to Saman Unicode.
    /// </summary>
    /// <param name="arabicText">Arabic Unicode string.</param>
    /// <returns>Saman Unicode string.</returns>
    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString ArabicToSaman(SqlString arabicText)
    {
        SamanConverter cnv = new SamanConverter();
        byte[] raw = cnv.ArabicToSaman(arabicText.GetNonUnicodeBytes());
        // LCID 1033 gives the result the 1252 code page, which carries the Saman bytes unchanged.
        return new SqlString(1033, SqlCompareOptions.None, raw, false);
    }

    /// <summary>
    /// Converts Saman Unicode stored in Unicode database to Lanlafen1256 Unicode.
    /// </summary>
    /// <param name="samanText">Saman Unicode string.</param>
    /// <returns>Lanlafen1256 Unicode string.</returns>
    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString SamanToLanlafen1256(SqlString samanText)
    {
        // Goes through Unicode as an intermediate, so reordering and shaping run in both
        // directions.
        SamanConverter cnv = new SamanConverter();
        // Reading Value on a SQL NULL argument throws SqlNullValueException.
        string unicode = cnv.FromDbUnicode(samanText.Value, false);
        string lanlafen1256 = cnv.ToDbUnicode(unicode, true);
        return new SqlString(lanlafen1256);
    }

    /// <summary>
    /// Converts Lanlafen1256 Unicode stored in Unicode database to Saman Unicode.
    /// </summary>
    /// <param name="lanlafen1256Text">Lanlafen1256 Unicode string.</param>
    /// <returns>Saman Unicode string.</returns>
    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString Lanlafen1256ToSaman(SqlString lanlafen1256Text)
    {
        SamanConverter cnv = new SamanConverter();
        string unicode = cnv.FromDbUnicode(lanlafen1256Text.Value, true);
        string saman = cnv.ToDbUnicode(unicode, false);
        return new SqlString(saman);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString Lanlafen1256ToUnicode(SqlString lanlafen1256Text)
    {
        SamanConverter cnv = new SamanConverter();
        string unicode = cnv.FromDbUnicode(lanlafen1256Text.Value, true);

        return new SqlString(unicode);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString UnicodeToLanlafen1256(SqlString unicodeText)
    {
        SamanConverter cnv = new SamanConverter();
        string lanlafen1256 = cnv.ToDbUnicode(unicodeText.Value, true);

        return new SqlString(lanlafen1256);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString SamanToUnicode(SqlString samanText)
    {
        SamanConverter cnv = new SamanConverter();
        string unicode = cnv.FromDbUnicode(samanText.Value, false);

        return new SqlString(unicode);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString UnicodeToSaman(SqlString unicodeText)
    {
        SamanConverter cnv = new SamanConverter();
        string saman = cnv.ToDbUnicode(unicodeText.Value, false);

        return new SqlString(saman);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString Lanlafen1256ToArabic(SqlString lanlafen1256Text)
    {
        SamanConverter cnv = new SamanConverter();
        string unicode = cnv.FromDbUnicode(lanlafen1256Text.Value, true);

        // Only the collation LCID is set to 1025; the text itself is the Unicode produced by
        // FromDbUnicode.
        return new SqlString(unicode, 1025);
    }

    [SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlString ArabicToLanlafen1256(SqlString arabicText)
    {
        SamanConverter cnv = new SamanConverter();
        string lanlafen1256 = cnv.ToDbUnicode(arabicText.Value, true);

        return new SqlString(lanlafen1256);
    }

}
