// Prints the payroll workspace's reports to PDF. The report layout engine this service stands on is
// a renderer that is not available here: in its place the page is written plainly with PDFsharp
// 6.2.4 (no layout engine): the layout's title, then one line per row that its report's procedure
// returns, cells from right to left. Text is drawn in DejaVu Sans (Debian package fonts-dejavu-core),
// shaped with the Arabic presentation forms and laid out right to left, since PDFsharp does neither.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using MinoTo;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace BaseServices
{
    public class LanlafenPrint : ILanlafenPrint
    {
        private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        private readonly IConfiguration _configService;
        private readonly ICodepageConvertor _codepageService;

        static LanlafenPrint()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FileFontResolver();
        }

        public LanlafenPrint(IConfiguration configuration, ICodepageConvertor codepageConvertor)
        {
            _configService = configuration;
            _codepageService = codepageConvertor;
        }

        // Reports live in the payroll workspace database (Payroll:Workspace); every caller passes payroll = true.
        private SqlConnection WorkspaceConnection
        {
            get
            {
                SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder(_configService.GetConnectionString("SysConnection"));
                connStringBuilder.InitialCatalog = _configService.GetSection("Payroll").GetValue<string>("Workspace");
                return new SqlConnection(connStringBuilder.ToString());
            }
        }

        private DataTable Query(string sqlText, Action<SqlParameterCollection> addParams)
        {
            using (SqlConnection connection = WorkspaceConnection)
            using (SqlDataAdapter adapter = new SqlDataAdapter(sqlText, connection))
            {
                addParams(adapter.SelectCommand.Parameters);
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);
                return dataTable;
            }
        }

        /// <summary>
        /// The name of the group's default print layout, as the database holds it (the caller converts it).
        /// </summary>
        public string GetDefaultReportVariantForGroup(int variantGroupId, bool payroll, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                DataTable layouts = Query("SELECT TOP 1 P.Name FROM __URPrintReport__ P INNER JOIN __URReport__ R ON R.Id = P.ReportId " +
                    "WHERE R.GroupId = @groupId AND R.SysId = @sysId AND P.DefaultRep = 1 ORDER BY P.Id",
                    p => { p.AddWithValue("@groupId", variantGroupId); p.AddWithValue("@sysId", (int)SubSystems.PAYROLL_SYS); });
                if (layouts.Rows.Count == 0)
                {
                    exceptionStr = $"قالب چاپ پیش‌فرض گروه گزارش {variantGroupId} یافت نشد.";
                    return null;
                }
                return (string)layouts.Rows[0]["Name"];
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Runs the procedure of the layout's report with the positional parameters and writes its
        /// rows to a new PDF file (in outputPath, or the temp folder when it is empty); returns the file's
        /// path, or null with the reason in exceptionStr. The parameters are passed as text whatever their
        /// types; the plain page needs neither the user, workspace and fiscal period nor texts and filters.
        /// </summary>
        public string PrintReport(int userId, int workspaceId, int fpId, int sysId, string reportName, string[] paramTypes, string[] paramValues,
            string[] paramTexts, string[] filterExpressions, string outputPath, bool payroll, int variantGroupId, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                DataTable layouts = Query("SELECT P.Name, R.ProcName FROM __URPrintReport__ P INNER JOIN __URReport__ R ON R.Id = P.ReportId " +
                    "WHERE R.GroupId = @groupId AND R.SysId = @sysId ORDER BY P.Id",
                    p => { p.AddWithValue("@groupId", variantGroupId); p.AddWithValue("@sysId", sysId); });
                DataRow layout = layouts.Rows.Cast<DataRow>().FirstOrDefault(r => _codepageService.fromTadbir(r["Name"] as string) == reportName);
                if (layout == null)
                {
                    exceptionStr = $"قالب چاپ «{reportName}» یافت نشد.";
                    return null;
                }

                string procName = ((string)layout["ProcName"]).Replace("]", "]]");
                string sqlText = $"EXEC [{procName}] " + string.Join(", ", paramValues.Select((v, i) => "@p" + i));
                DataTable rows = Query(sqlText, p =>
                {
                    for (int i = 0; i < paramValues.Length; i++)
                        p.Add("@p" + i, SqlDbType.VarChar, 255).Value = paramValues[i] ?? (object)DBNull.Value;
                });

                string file = Path.Combine(string.IsNullOrEmpty(outputPath) ? Path.GetTempPath() : outputPath, Guid.NewGuid().ToString("N") + ".pdf");
                WritePdf(file, reportName, rows);
                return file;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        private void WritePdf(string file, string title, DataTable rows)
        {
            const double margin = 40, lineHeight = 18;
            XFont titleFont = new XFont("DejaVu Sans", 14), font = new XFont("DejaVu Sans", 10);
            using (PdfDocument document = new PdfDocument())
            {
                PdfPage page = document.AddPage();
                XGraphics gfx = XGraphics.FromPdfPage(page);
                double width = page.Width.Point - 2 * margin, y = margin;
                gfx.DrawString(Visual(title), titleFont, XBrushes.Black, new XRect(margin, y, width, 24), XStringFormats.TopCenter);
                y += 36;
                int columns = Math.Max(1, rows.Columns.Count);
                foreach (DataRow row in rows.Rows)
                {
                    if (y + lineHeight > page.Height.Point - margin)
                    {
                        gfx.Dispose();
                        page = document.AddPage();
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin;
                    }
                    // The first column is the rightmost one.
                    for (int c = 0; c < rows.Columns.Count; c++)
                    {
                        object value = row[c];
                        string text = value is string s ? Visual(_codepageService.fromTadbir(s)) : Convert.ToString(value, CultureInfo.InvariantCulture);
                        var cell = new XRect(margin + width * (columns - c - 1) / columns, y, width / columns, lineHeight);
                        gfx.DrawString(text, font, XBrushes.Black, cell, XStringFormats.TopRight);
                    }
                    y += lineHeight;
                }
                gfx.Dispose();
                document.Save(file);
            }
        }

        // Base letters of Arabic Presentation Forms-B in their order there (from U+FE80), and the
        // right-joining ones, which have two forms (isolated, final) instead of four (+ initial, medial).
        private const string FormsB = "ءآأؤإئابةتثجحخدذرزسشصضطظعغفقكلمنهوىي", RightJoining = "آأؤإادذرزوةىژ";
        private static readonly Dictionary<char, int> FirstForm = BuildForms();

        private static Dictionary<char, int> BuildForms()
        {
            var forms = new Dictionary<char, int> { ['پ'] = 0xFB56, ['چ'] = 0xFB7A, ['ژ'] = 0xFB8A, ['ک'] = 0xFB8E, ['گ'] = 0xFB92, ['ی'] = 0xFBFC };
            int code = 0xFE80;
            foreach (char c in FormsB)
            {
                forms[c] = code;
                code += c == 'ء' ? 1 : RightJoining.IndexOf(c) >= 0 ? 2 : 4;
            }
            return forms;
        }

        private static bool JoinsForward(char c) => FirstForm.ContainsKey(c) && c != 'ء' && RightJoining.IndexOf(c) < 0 || c == 'ـ';

        /// <summary>
        /// Shapes the Persian letters of a logical-order line and puts it in visual order (right to
        /// left), keeping runs of digits and Latin text left to right.
        /// </summary>
        private static string Visual(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.Any(FirstForm.ContainsKey))
                return text;
            var shaped = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                bool fromPrev = i > 0 && JoinsForward(text[i - 1]);
                if (c == 'ل' && i + 1 < text.Length && (text[i + 1] == 'ا' || text[i + 1] == 'آ'))
                {
                    // Lam-alef ligature: isolated or final form.
                    shaped.Append((char)((text[i + 1] == 'ا' ? 0xFEFB : 0xFEF5) + (fromPrev ? 1 : 0)));
                    i++;
                    continue;
                }
                if (c == '\u200C')
                    continue;
                if (!FirstForm.TryGetValue(c, out int first) || c == 'ء')
                {
                    shaped.Append(c == 'ء' ? (char)first : c);
                    continue;
                }
                bool toNext = JoinsForward(c) && i + 1 < text.Length && FirstForm.ContainsKey(text[i + 1]) && text[i + 1] != 'ء';
                int form = RightJoining.IndexOf(c) >= 0 ? (fromPrev ? 1 : 0) : fromPrev ? (toNext ? 3 : 1) : toNext ? 2 : 0;
                shaped.Append((char)(first + form));
            }
            char[] visual = shaped.ToString().ToCharArray();
            Array.Reverse(visual);
            return Regex.Replace(new string(visual), @"[0-9A-Za-z\u0660-\u0669\u06F0-\u06F9][0-9A-Za-z\u0660-\u0669\u06F0-\u06F9.,/:%-]*",
                m => new string(m.Value.Reverse().ToArray()));
        }

        /// <summary>
        /// Every typeface PDFsharp asks for is DejaVu Sans, which has the Arabic letters and their
        /// presentation forms.
        /// </summary>
        private class FileFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("DejaVuSans");

            public byte[] GetFont(string faceName) => File.ReadAllBytes(FontFile);
        }
    }
}
