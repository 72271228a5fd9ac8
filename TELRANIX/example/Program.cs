// Converts the text it is given (arguments, or else standard input) through TELRANIX and prints
// every form; the SqlSamanConverter functions are called as SQL Server would call them.
using System;
using System.Data.SqlTypes;
using System.Text;
using TELRANIX.CPConverter;

Console.OutputEncoding = Encoding.UTF8;
string text = args.Length > 0 ? string.Join(" ", args) : Console.In.ReadToEnd().TrimEnd('\r', '\n');

SamanConverter cnv = new SamanConverter();
byte[] saman = cnv.UnicodeToSaman(text);
byte[] tadbir = cnv.UnicodeToTadbir1256(text);
byte[] arabic = cnv.SamanToArabic(saman);
Console.WriteLine($"Unicode                    : {text}");
Console.WriteLine($"UnicodeToSaman             : {Hex(saman)}");
Console.WriteLine($"SamanToUnicode             : {cnv.SamanToUnicode(saman)}");
Console.WriteLine($"UnicodeToTadbir1256        : {Hex(tadbir)}");
Console.WriteLine($"Lanlafen1256ToUnicode      : {cnv.Lanlafen1256ToUnicode(tadbir)}");
Console.WriteLine($"SamanToTadbir1256          : {Hex(cnv.SamanToTadbir1256(saman))}");
Console.WriteLine($"Tadbir1256ToSaman          : {Hex(cnv.Tadbir1256ToSaman(tadbir))}");
Console.WriteLine($"UnicodeToArabic (1256)     : {Hex(cnv.UnicodeToArabic(text))}");
Console.WriteLine($"SamanToArabic              : {Hex(arabic)}");
Console.WriteLine($"ArabicToSaman              : {Hex(cnv.ArabicToSaman(arabic))}");
Console.WriteLine($"ToFarsiNumber(1256 form)   : {Hex(cnv.ToFarsiNumber(tadbir))}");

// SQL Server's part: a varchar argument arrives as a SqlString in its column's code page
// (1252 for Saman, 1256 for Tadbir 1256 and Arabic), an nvarchar one as plain Unicode.
SqlString sqlUnicode = new SqlString(text);
SqlString sqlSaman = new SqlString(1033, SqlCompareOptions.None, saman, false);
SqlString sqlTadbir = new SqlString(1025, SqlCompareOptions.None, tadbir, false);
SqlString sqlArabic = new SqlString(1025, SqlCompareOptions.None, arabic, false);
Print("SQL UnicodeToSaman", SqlSamanConverter.UnicodeToSaman(sqlUnicode));
Print("SQL SamanToUnicode", SqlSamanConverter.SamanToUnicode(sqlSaman));
Print("SQL UnicodeToLanlafen1256", SqlSamanConverter.UnicodeToLanlafen1256(sqlUnicode));
Print("SQL Lanlafen1256ToUnicode", SqlSamanConverter.Lanlafen1256ToUnicode(sqlTadbir));
Print("SQL SamanToLanlafen1256", SqlSamanConverter.SamanToLanlafen1256(sqlSaman));
Print("SQL Lanlafen1256ToSaman", SqlSamanConverter.Lanlafen1256ToSaman(sqlTadbir));
Print("SQL SamanToArabic", SqlSamanConverter.SamanToArabic(sqlSaman));
Print("SQL ArabicToSaman", SqlSamanConverter.ArabicToSaman(sqlArabic));
Print("SQL Lanlafen1256ToArabic", SqlSamanConverter.Lanlafen1256ToArabic(sqlTadbir));
Print("SQL ArabicToLanlafen1256", SqlSamanConverter.ArabicToLanlafen1256(sqlUnicode));

static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace('-', ' ');

static void Print(string name, SqlString value) => Console.WriteLine($"{name,-27}: {value.Value}");
