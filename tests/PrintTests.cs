using System.Net;
using System.Net.Http.Json;
using UglyToad.PdfPig;
using Xunit;

// The pay stub and decree PDFs (POST api/payroll/paystub and paybase) through HTTP after perslogin.
public class PrintTests : IClassFixture<ServiceFixture>
{
    private const string WS = ServiceFixture.Workspace;
    private readonly ServiceFixture _f;

    // Person 10 of ServiceFixture.AddUser (salary decree 101): stub 11 of 2024-05-20 (1403/02/31), stub 13 of another
    // date, back pay 21 for 2024-04-20 computed on 2024-06-20, decree 105 that is not a salary decree; stub 12 is person 20's.
    private const string Rows = @"
INSERT INTO __PayFactors__ (Id, Code, Name, FactorType) VALUES (1, 1, 'Base', 1), (2, 2, 'Housing', 1), (3, 3, 'Insurance', 2)
INSERT INTO __PayEmpPay__ (Code, PrsId, PayDate, JameMazaya, JameKosoor) VALUES (11, 10, '2024-05-20', 61000000, 3500000),
  (12, 20, '2024-05-20', 1000, 0), (13, 10, '2024-06-20', 77700000, 0)
INSERT INTO __PayEmpPayDetails__ (Code, EmpPayCode, FactorId, FactorValue, FType) VALUES (1, 11, 1, 51000000, 1), (2, 11, 2, 10000000, 1),
  (3, 11, 3, 3500000, 2), (4, 13, 1, 77700000, 1)
INSERT INTO __PayEmpBackPay__ (Code, PrsId, BackPayDate, BackPayCalcDate, JameMazaya, JameKosoor) VALUES (21, 10, '2024-04-20', '2024-06-20', 2000000, 140000)
INSERT INTO __PayEmpBackPayDetails__ (EmpPayCode, FactorId, FactorValue, FType) VALUES (21, 1, 2000000, 1), (21, 3, 140000, 2)
INSERT INTO __PayHokmDetails__ (HokmCode, FactorId, FactorValue) VALUES (101, 1, 45000000), (101, 2, 9000000)
INSERT INTO __PayHokm__ (Code, PrsId, Name, SodoorDate, EjraDate, HType, GCode) VALUES (105, 10, 'Mission', '2024-01-01', '2024-01-01', 2, 1)";

    public PrintTests(ServiceFixture fixture)
    {
        _f = fixture;
        if (_f.Scalar<int>(WS, "SELECT COUNT(*) FROM __PayEmpPay__") == 0)
        {
            _f.AddUser();
            _f.Exec(WS, Rows);
        }
    }

    private async Task<HttpResponseMessage> Post(string path, object body) => await _f.Client(await _f.Login()).PostAsJsonAsync("api/payroll/" + path, body);

    // The words of the PDF that the response carries.
    private static async Task<HashSet<string>> PdfWords(HttpResponseMessage response)
    {
        byte[] body = await response.Content.ReadAsByteArrayAsync();
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {System.Text.Encoding.UTF8.GetString(body)}");
        Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
        using var pdf = PdfDocument.Open(body);
        return pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text).ToHashSet();
    }

    [Fact]
    public async Task StubBackPayStubAndDecreePdfsHoldThePersonsRows()
    {
        // Personnel code, factor values, earnings, deductions and net pay.
        var stub = await PdfWords(await Post("paystub", new { Code = 11, BackPay = false }));
        Assert.Subset(stub, new HashSet<string> { "1010", "51000000", "10000000", "3500000", "61000000", "57500000" });
        Assert.DoesNotContain("77700000", stub);
        var backPay = await PdfWords(await Post("paystub", new { Code = 21, BackPay = true }));
        Assert.Subset(backPay, new HashSet<string> { "1010", "2000000", "140000", "1860000" });
        var decree = await PdfWords(await Post("paybase", new { Code = 101 }));
        Assert.Subset(decree, new HashSet<string> { "1010", "45000000", "9000000", "54000000" });
    }

    [Fact]
    public async Task AnotherPersonsStubIsRefused()
    {
        var response = await Post("paystub", new { Code = 12, BackPay = false });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("فیش مربوط به پرسنل جاری نیست", await response.Content.ReadFromJsonAsync<string>());
    }

    [Fact]
    public async Task MissingViewRightIs403()
    {
        _f.Exec(WS, "UPDATE __Miscllaneous__ SET DRes20 = 0 WHERE Type = 3");
        try
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await Post("paystub", new { Code = 11, BackPay = false })).StatusCode);
        }
        finally
        {
            _f.Exec(WS, "UPDATE __Miscllaneous__ SET DRes20 = 1 WHERE Type = 3");
        }
    }

    [Fact]
    public async Task DecreeThatIsNotASalaryDecreeIsRefused()
    {
        var response = await Post("paybase", new { Code = 105 });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("امکان مشاهده حکمهای غیر حقوق و مزایا وجود ندارد.", await response.Content.ReadFromJsonAsync<string>());
    }
}
