using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

// Workspace jobs (api/workspaces) through HTTP after perslogin. Ali (user 2, group 100) may open workspace 1 (PAYROLL) and,
// by a stale row, workspace 9 that no longer exists; workspace 3 exists but is not his. Group 100 may view fiscal periods
// and payroll form 31 only, so menu 2 and item 3 are hidden from him.
public class WorkspaceTests : IClassFixture<ServiceFixture>
{
    private const string WS = ServiceFixture.Workspace;
    private readonly ServiceFixture _f;

    public WorkspaceTests(ServiceFixture fixture)
    {
        _f = fixture;
        // Seed once per class fixture; the __FiscalPeriod__ count is the marker.
        if (_f.Scalar<int>(WS, "SELECT COUNT(*) FROM __FiscalPeriod__") != 0)
            return;
        _f.AddUser();
        // Workspace 3 exists but has no __WSUser__ row for user 2. The __WSUser__ row for 9 points
        // at a workspace with no __WorkSpace__ row.
        _f.Exec("__sys__", @"INSERT INTO __WorkSpace__ VALUES (3, 'Other', 'D:/Data/PAYROLL.SPP', 'D:/Data/PAYROLL.SPP', '', '', '', 1)
            INSERT INTO __WSUser__ VALUES (9, 2, 1)
            INSERT INTO __UserGroup__ VALUES (2, 100)
            INSERT INTO __Rights__ VALUES (100, 1, 0, '1'), (100, 100, 31, '1')");
        // Periods are inserted newest first, so the oldest-first order must come from the server.
        // Item 2 has no form pair and is listed anyway. Item 3 needs form 32 and item 4 needs form
        // 11, which group 100 lacks, so menu 2 ends up empty and hidden.
        _f.Exec(WS, @"INSERT INTO __DBInfo__ VALUES ('10.0', '2024-01-01')
            INSERT INTO __FiscalPeriod__ VALUES (2, '1403', '2024-03-20', '2025-03-20'), (1, '1402', '2023-03-21', '2024-03-19')
            INSERT INTO __URMenu__ VALUES (1, 'Payroll'), (2, 'Ledger')
            INSERT INTO __URMenuItem__ VALUES (1, 1, 0, 'Stubs', 0, 501, 100, 31, 0), (2, 1, 0, '', 2, 0, 0, 0, 0),
                (3, 1, 0, 'Changes', 0, 502, 100, 32, 0), (4, 2, 0, 'Ledger', 0, 601, 1, 11, 0)
            INSERT INTO __Option__ VALUES (748, 2, 'Payroll'), (748, 3, 'Ledger')");
        // User 3 has its own values here and in __Option__, so a query honouring the named user
        // would return different text.
        _f.Exec("__sys__", "INSERT INTO __WebOption__ VALUES (20, 2, '7$mine'), (20, 3, '8$theirs')");
    }

    private async Task<(HttpClient client, Guid sessionId)> Login()
    {
        var body = JsonDocument.Parse(await (await _f.PostLogin()).Content.ReadAsStringAsync()).RootElement;
        return (_f.Client(body.GetProperty("token").GetString()), body.GetProperty("sessionId").GetGuid());
    }

    /// <summary>
    /// Unlike the timesheet helper, this keeps the server's order, so order asserts are meaningful.
    /// </summary>
    private static async Task<string> Ids(HttpResponseMessage response)
    {
        string body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        return string.Join(",", JsonDocument.Parse(body).RootElement.EnumerateArray().Select(e => e.GetProperty("id").GetInt32()));
    }

    [Fact]
    public async Task ListShowsOnlyTheRestrictedUsersWorkspaces()
    {
        var (client, _) = await Login();
        Assert.Equal("1", await Ids(await client.GetAsync("api/workspaces")));
    }

    [Fact]
    public async Task SelectStoresLastAccessibleFiscalPeriod()
    {
        var (client, sessionId) = await Login();
        // FpId 0 lets the server choose; period 2 is expected in both the session and the
        // last-used row.
        var response = await client.PutAsJsonAsync("api/workspaces/select", new { SessionId = sessionId, WorkspaceId = 1, FpId = 0 });
        Assert.Equal("true", await response.Content.ReadAsStringAsync());
        Assert.Equal(2, _f.Scalar<int>("__sys__", "SELECT FPId FROM __UserSession__ WHERE Id = @sessionId", new { sessionId }));
        Assert.Equal(2, _f.Scalar<int>("__sys__", "SELECT LastFPId FROM __UserServiceLogin__ WHERE ugId = 2"));
    }

    [Theory]
    [InlineData(false, 1, 1, "10.0", "اطلاعات جلسه کاربر یافت نشد.")]
    [InlineData(true, 3, 1, "10.0", "کاربر جاری به شرکت مورد نظر دسترسی ندارد.")]
    [InlineData(true, 9, 1, "10.0", "اطلاعاتی برای شرکت با شناسه ارسالی وجود ندارد.")]
    [InlineData(true, 1, 1, "9.8", "نگارش جاری :9.8")]
    [InlineData(true, 1, 7, "10.0", "دوره مالی انتخاب شده برای کاربر جاری در دسترس نیست.")]
    public async Task SelectRefused(bool ownSession, int workspaceId, int fpId, string version, string message)
    {
        _f.Exec(WS, "UPDATE __DBInfo__ SET DBVersion = @version", new { version });
        var (client, sessionId) = await Login();
        // A fresh Guid names no session, and fiscal period 7 does not exist.
        var response = await client.PutAsJsonAsync("api/workspaces/select", new { SessionId = ownSession ? sessionId : Guid.NewGuid(), WorkspaceId = workspaceId, FpId = fpId });
        // Reset before the asserts so a failed assert does not leave version 9.8 for later tests.
        _f.Exec(WS, "UPDATE __DBInfo__ SET DBVersion = '10.0'");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task FiscalPeriodsOldestFirst()
    {
        var (client, _) = await Login();
        Assert.Equal("1,2", await Ids(await client.GetAsync("api/workspaces/fiscalperiods?workspaceId=1")));
    }

    [Fact]
    public async Task MenusAndItemsByRights()
    {
        var (client, sessionId) = await Login();
        Assert.Equal("1", await Ids(await client.GetAsync("api/workspaces/menus?workspaceId=1")));
        Assert.Equal("1,2", await Ids(await client.GetAsync($"api/workspaces/menuitems?sessionId={sessionId}&workspaceId=1&menuId=1")));
    }

    [Fact]
    public async Task OptionValueOrDefault()
    {
        var (client, _) = await Login();
        Assert.Equal("Payroll", await client.GetFromJsonAsync<string>("api/workspaces/optionvalue?workspaceId=1&option=CurrentMenu&userId=2&defValue=x"));
        // No value is seeded for OPT_BINFILEMAXSIZE, so defValue comes back.
        Assert.Equal("x", await client.GetFromJsonAsync<string>("api/workspaces/optionvalue?workspaceId=1&option=OPT_BINFILEMAXSIZE&userId=2&defValue=x"));
    }

    // Option values are the caller's own, whatever user the query names.
    [Fact]
    public async Task OptionsAreTheCallersOwn()
    {
        var (client, _) = await Login();
        Assert.Equal("Payroll", await client.GetFromJsonAsync<string>("api/workspaces/optionvalue?workspaceId=1&option=CurrentMenu&userId=3&defValue=x"));
        Assert.Equal("7$mine", await client.GetFromJsonAsync<string>("api/workspaces/weboption?userId=3&option=UserTokenStore&codePageConvertionIsNeeded=false"));
    }

    [Fact]
    public async Task CacheRefreshMovesTimeStamp()
    {
        var (client, _) = await Login();
        var response = await client.PutAsync("api/workspaces/cacherefresh?workspace=1", null);
        Assert.Equal("true", await response.Content.ReadAsStringAsync());
        Assert.True(_f.Scalar<DateTime>(WS, "SELECT WebXmlDateTime FROM __DBInfo__") > DateTime.Now.AddMinutes(-5));
    }

    [Fact]
    public async Task BackupWritesFilesAndStoresPath()
    {
        var (client, _) = await Login();
        string dir = Path.Combine(Path.GetTempPath(), "wsbackup-" + Guid.NewGuid());
        try
        {
            var response = await client.GetAsync($"api/workspaces/backup?workspaceId=1&backPath={Uri.EscapeDataString(dir)}");
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            // The payroll file name has a variable suffix, so it is reduced to its prefix. Ordinal
            // order puts "P" (0x50) before "_" (0x5F).
            Assert.Equal(new[] { "PAYROLL_", "__DATA__.BAK", "__SYS__.BAK" }, Directory.GetFiles(dir).Select(Path.GetFileName).Order(StringComparer.Ordinal).Select(n => n.StartsWith("PAYROLL_") ? "PAYROLL_" : n));
            // Counts every such event, so a second backup in the same database would make it 2.
            Assert.Equal(1, _f.Scalar<int>("__sys__", "SELECT COUNT(*) FROM __EventLog__ WHERE EventId = 207"));
            Assert.Equal(dir, _f.Scalar<string>("__sys__", "SELECT OptionValue FROM __WebOption__ WHERE ugId = 1 AND Id = 18"));
        }
        finally
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
