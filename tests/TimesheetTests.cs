using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

// Timesheet group of api/payroll through HTTP after perslogin, fiscal period 1. Ali (person 10, user ali) works in projects
// 1 and 2; Sara (11) manages project 1 (role type 2); Reza (12) is the org admin (role type 1); Maryam (13) supervises unit 10
// (role type 3) and works in project 2. Lunch is 12:00-13:00. Timesheets 1-4, 8, 9 lie in December, 5-7 in November.
public class TimesheetTests : IClassFixture<ServiceFixture>
{
    private const string WS = ServiceFixture.Workspace;
    /// <summary>
    /// Seed rows written once per class fixture; the tests below rely on these exact Ids, persons,
    /// units and approval flags.
    /// </summary>
    private const string Rows = @"
UPDATE __TSSetting__ SET FromTime = '1900-01-01 12:00', ToTime = '1900-01-01 13:00'
INSERT INTO __PayOrg__ VALUES (10, 'Engineering'), (20, 'Sales')
INSERT INTO __PayEmpHokm__ (PrsId, EjraDate, Vahed) VALUES (10, '2026-01-01', 10), (11, '2026-01-01', 10), (12, '2026-01-01', 20), (13, '2026-01-01', 10)
INSERT INTO __PayCostCenter__ VALUES (1, 1, 501, 'Site works')
INSERT INTO __PayFactors__ VALUES (7, 70, 'Overtime', 3, 0), (8, 80, 'Base', 1, 0)
INSERT INTO __TSRole__ VALUES (1, 0), (2, 2)
INSERT INTO __TSProject__ VALUES (1, 1, 101, 'Bridge', 'Bridge', 'BR', 1, 1, 0), (2, 1, 102, 'Tunnel', 'Tunnel', 'TN', 1, 1, 0)
INSERT INTO __TSTask__ VALUES (1, 1, 11, 1, 'Design'), (2, 1, 12, 2, 'Survey')
INSERT INTO __TSActivity__ VALUES (1, 1, 111, 1, 'Drawing'), (2, 1, 121, 2, 'Measuring')
INSERT INTO __TSPrsInPrj__ VALUES (1, 10, 1, 1), (2, 10, 1, 1), (1, 11, 1, 2), (2, 13, 1, 1)
INSERT INTO __TSOrgAdmin__ VALUES (1, 12)
INSERT INTO __TSOrgSupervisor__ VALUES (13, 10)
INSERT INTO __TSTimeSheet__ (Id, PrsId, StartDate, EndDate, TRooz, ModdatHour, ModdatMinute, TSPrjId, TSTaskId, TSActivityId, CostCenterId,
  VahedCode, FactorId, Taeed1, Taeed2, Taeed3, FPId) VALUES
 (1, 10, '2026-12-06', '2026-12-06', 1, 3, 30, 1, 1, 1, 1, 10, 0, 0, 0, 0, 1), (2, 10, '2026-12-06', '2026-12-06', 1, 2, 0, 2, 2, 2, 1, 10, 0, 1, 1, 0, 1),
 (3, 10, '2026-12-07', '2026-12-07', 1, 7, 0, 2, 2, 2, 1, 10, 0, 0, 0, 1, 1), (4, 11, '2026-12-06', '2026-12-06', 1, 1, 0, 1, 1, 1, 1, 10, 0, 0, 0, 0, 1),
 (8, 12, '2026-12-08', '2026-12-08', 1, 1, 0, 2, 2, 2, 1, 20, 0, 0, 0, 0, 1), (9, 13, '2026-12-07', '2026-12-07', 1, 2, 0, 2, 2, 2, 1, 10, 0, 0, 0, 0, 1),
 (5, 10, '2026-11-10', '2026-11-10', 1, 1, 0, 1, 1, 1, 1, 10, 0, 0, 0, 0, 1), (6, 10, '2026-11-11', '2026-11-11', 1, 1, 0, 1, 1, 1, 1, 10, 0, 0, 0, 0, 1),
 (7, 10, '2026-11-12', '2026-11-12', 1, 1, 0, 1, 1, 1, 1, 10, 0, 0, 0, 0, 1)
INSERT INTO __TSIO__ (Id, PrsId, CardNo, IOTime, IODate, IOType, IODesc) VALUES
 (1, 10, 'C1', '2026-12-06 08:00', '2026-12-06', 1, 'in'), (2, 10, 'C1', '2026-12-06 12:30', '2026-12-06', 1, 'out'),
 (3, 10, 'C1', '2026-12-06 13:15', '2026-12-06', 1, 'in'), (4, 10, 'C1', '2026-12-06 17:00', '2026-12-06', 1, 'out'),
 (5, 10, 'C1', '2026-12-06 10:00', '2026-12-06', 2, 'mission'), (6, 10, 'C1', '2026-12-07 09:00', '2026-12-07', 1, 'in'),
 (7, 10, 'C1', '2026-12-07 16:00', '2026-12-07', 1, 'out'), (8, 10, 'C1', '2026-12-08 08:00', '2026-12-08', 1, 'in'),
 (9, 10, 'C1', '2026-12-08 13:00', '2026-12-08', 1, 'out'), (10, 10, 'C1', '2026-12-08 14:00', '2026-12-08', 1, 'in'),
 (11, 10, 'C1', '2026-12-08 17:00', '2026-12-08', 1, 'out'), (12, 10, 'C1', '2026-12-09 08:00', '2026-12-09', 1, 'in')";

    // Body of ts-Details and ts-GroupReport-prj: December, no filters.
    private const string Filters = @"""StartDate"":""2026-12-01"",""EndDate"":""2026-12-31"",""TSPrjId"":-1,""MaliPrjId"":-1,""CostCenterId"":-1,""VahedId"":-1,
        ""FactorId"":-1,""EstelajiId"":-1,""EstehghaghiId"":-1,""EstehghaghRooziId"":-1,""EstehghaghiSaatId"":-1,""T1"":-1,""T2"":-1,""T3"":-1,
        ""PrjType"":-1,""PrjStatus"":-1,""WorkspacesId"":""1""";

    private readonly ServiceFixture _f;

    public TimesheetTests(ServiceFixture fixture)
    {
        _f = fixture;
        // xUnit builds a new instance of the class for every test but shares the fixture, so
        // seeding only while no project exists keeps the rows from being inserted twice.
        if (_f.Scalar<int>(WS, "SELECT COUNT(*) FROM __TSProject__") == 0)
        {
            // Users 3 and 5 are referred to by UserId later, as sara and maryam.
            _f.AddUser();
            _f.AddUser(3, 11, "sara");
            _f.AddUser(4, 12, "reza");
            _f.AddUser(5, 13, "maryam");
            _f.Exec(WS, Rows);
            _f.Exec("__sys__", @"UPDATE __WorkSpace__ SET MdbPath1 = 'D:\Data\PAYROLL.SPP'"); // a Windows path names the database too
        }
    }

    private async Task<HttpClient> As(string user = ServiceFixture.UserName) => _f.Client(await _f.Login(user));

    private static async Task<JsonElement> Json(Task<HttpResponseMessage> request)
    {
        var response = await request;
        string body = await response.Content.ReadAsStringAsync();
        // The response body is the assertion message, so a failed status shows the server's error
        // text.
        Assert.True(response.StatusCode == HttpStatusCode.OK, body);
        return JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Sorted, so only membership is checked and not the server's order; an empty array gives "".
    /// </summary>
    private static string Ids(JsonElement rows) => string.Join(",", rows.EnumerateArray().Select(r => r.GetProperty("id").GetInt32()).Order());

    private static StringContent Body(string json) => new(json, System.Text.Encoding.UTF8, "application/json");

    [Fact]
    public async Task TSPersInfoReadsThePersonOfTheToken()
    {
        var info = await Json((await As()).GetAsync("api/payroll/tspersinfo?wsId=1"));
        Assert.Equal(1010, info.GetProperty("code").GetInt32());
    }

    // perslogin returns the timesheet settings with the rights of the user's group and whether a role shows management items.
    [Fact]
    public async Task LoginRightsFollowGroupRightsAndRoles()
    {
        // This group change stays in the shared database, so later logins as maryam carry the same
        // rights.
        _f.Exec(WS, "UPDATE __UserGroup__ SET GroupId = 101 WHERE UserId = 5 INSERT INTO __Rights__ VALUES (101, 104, 3, '01'), (101, 104, 8, '0'), (101, 104, 12, '1'), (101, 104, 16, '0')");
        // Ali holds no admin, manager or supervisor row, so management items are hidden for him,
        // while Maryam's supervisor row shows them. The trailing 12 is the hour of the seeded
        // lunch start.
        foreach (var (user, expected) in new[] { ("ali", "True True True True True True False 12"), ("maryam", "False True False False True False True 12") })
        {
            var rights = (await Json(_f.PostLogin(user))).GetProperty("rights");
            Assert.Equal(expected, string.Join(" ", new[] { "canViewTimeSheet", "canApplyTimeSheet", "canViewUnUsedHours", "canViewTaeedReport",
                "canViewTSDetailsAndPrsProjectReport", "canViewPrsIO", "canViewManagemantItems" }.Select(n => (object)rights.GetProperty(n).GetBoolean())
                .Append(rights.GetProperty("fromTime").GetDateTime().Hour)));
        }
    }

    [Fact]
    public async Task ApplyFormDataListsTheCallersProjects()
    {
        // Sara is only in project 1, so only code 101 is listed. Tasks are not narrowed to her
        // project, but activities are.
        var data = await Json((await As("sara")).GetAsync("api/payroll/ts-apply-formdata?wsId=1"));
        Assert.Equal("101", string.Join(",", data.GetProperty("projects").EnumerateArray().Select(p => p.GetProperty("pCode").GetInt32())));
        Assert.Equal("Overtime", Assert.Single(data.GetProperty("factors").EnumerateArray()).GetProperty("name").GetString());
        Assert.Equal(2, data.GetProperty("tasks").GetArrayLength());
        Assert.Equal("Drawing", Assert.Single(data.GetProperty("activities").EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public async Task AppliedTimesheetIsListed()
    {
        var client = await As();
        // Seeded timesheets use Ids 1 to 9 in fiscal period 1, so this row is expected to get Id
        // 10.
        var response = await client.PostAsJsonAsync("api/payroll/ts-apply", new
        {
            PrsId = 10, StartDate = "2026-11-20", EndDate = "2026-11-20", TRooz = 1, StartTime = "1899-12-30 08:00", EndTime = "1899-12-30 10:15",
            ModdatHour = 2, ModdatMinute = 15, TSPrjId = 2, TSTaskId = 2, TSActivityId = 2, CostCenterId = 1, VahedCode = 10, FactorId = 7, MDesc = "survey", WorkspacesId = "1"
        });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var rows = await Json(client.PostAsJsonAsync("api/payroll/timesheet", new
        { from = "2026-11-20", to = "2026-11-20", TSPrjId = -1, TSTaskId = -1, TSActivityId = -1, Taeed1 = -1, Taeed2 = -1, Taeed3 = -1, WorkspacesId = "1" }));
        var row = Assert.Single(rows.EnumerateArray());
        Assert.Equal("10:Tunnel:Survey:Measuring:Overtime:08:00:00:10:15:00:2:15",
            string.Join(":", row.GetProperty("id").GetInt32(), row.GetProperty("prjName"), row.GetProperty("taskName"), row.GetProperty("activityName"),
                row.GetProperty("factorName"), row.GetProperty("fromTime"), row.GetProperty("toTime"), row.GetProperty("moddatHour"), row.GetProperty("moddatMinute")));
        // The first timesheet of a fiscal period gets Id 1.
        _f.Exec("__sys__", "UPDATE __UserServiceLogin__ SET LastFPId = 2 WHERE ugId = 2");
        // The same client now writes into period 2 without a new login.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/payroll/ts-apply", new { PrsId = 10, StartDate = "2026-11-20", EndDate = "2026-11-20", WorkspacesId = "1" })).StatusCode);
        Assert.Equal(1, _f.Scalar<int>(WS, "SELECT Id FROM __TSTimeSheet__ WHERE FPId = 2"));
    }

    // A row whose end date is the unset placeholder is listed with no end date.
    [Fact]
    public async Task RowWithoutEndDateIsListed()
    {
        // Id 20 lies in December, so it is deleted in finally to keep the December Id lists of
        // other tests unchanged.
        _f.Exec(WS, "INSERT INTO __TSTimeSheet__ (Id, PrsId, StartDate, EndDate, TRooz, TSPrjId, TSTaskId, TSActivityId, Taeed1, Taeed2, Taeed3, FPId) VALUES (20, 10, '2026-12-10', '1899-12-30', 1, 2, 2, 2, 0, 0, 0, 1)");
        try
        {
            var rows = await Json((await As()).PostAsJsonAsync("api/payroll/timesheet", new
            { from = "2026-12-10", to = "2026-12-10", TSPrjId = -1, TSTaskId = -1, TSActivityId = -1, Taeed1 = -1, Taeed2 = -1, Taeed3 = -1, WorkspacesId = "1" }));
            Assert.Equal(JsonValueKind.Null, Assert.Single(rows.EnumerateArray()).GetProperty("toDate").ValueKind);
            Assert.Equal("20", Ids(await Json((await As("reza")).GetAsync(
                "api/payroll/ts-confirm?from=2026-12-10&to=2026-12-10&reportStatus=-1&roleType=1&rowOffset=0&pageSize=5&wsId=1"))));
        }
        finally
        {
            _f.Exec(WS, "DELETE FROM __TSTimeSheet__ WHERE Id = 20");
        }
    }

    [Fact]
    public async Task UpdateChangesTheRowAndIsFalseForAMissingOne()
    {
        var client = await As();
        // Each test uses its own November row (5 to update, 6 to delete, 7 to confirm) so the
        // tests do not disturb one another.
        object row(int id) => new { Id = id, PrsId = 10, StartDate = "2026-11-10", EndDate = "2026-11-10", TRooz = 1, ModdatHour = 4, ModdatMinute = 45, TSPrjId = 2, TSTaskId = 2, TSActivityId = 2, MDesc = "edited", WorkspacesId = "1" };
        Assert.True((await Json(client.PutAsJsonAsync("api/payroll/timesheet", row(5)))).GetBoolean());
        Assert.False((await Json(client.PutAsJsonAsync("api/payroll/timesheet", row(99)))).GetBoolean());
        // Each int is cast because SQL Server's + between an int and a varchar would attempt a
        // numeric addition.
        Assert.Equal("2 4 45 edited", _f.Scalar<string>(WS, "SELECT CAST(TSPrjId AS varchar) + ' ' + CAST(ModdatHour AS varchar) + ' ' + CAST(ModdatMinute AS varchar) + ' ' + MDesc FROM __TSTimeSheet__ WHERE Id = 5"));
    }

    [Fact]
    public async Task DeleteRemovesTheRowOnce()
    {
        var client = await As();
        Assert.True((await Json(client.DeleteAsync("api/payroll/timesheet?selectedTimesheet=6&wsId=1"))).GetBoolean());
        // The row is already gone, so the second delete reports false rather than failing.
        Assert.False((await Json(client.DeleteAsync("api/payroll/timesheet?selectedTimesheet=6&wsId=1"))).GetBoolean());
        Assert.Equal(0, _f.Scalar<int>(WS, "SELECT COUNT(*) FROM __TSTimeSheet__ WHERE Id = 6"));
    }

    [Fact]
    public async Task ClockRecordsOfTheCallerInTimeOrder()
    {
        var rows = await Json((await As()).GetAsync("api/payroll/ts-io?from=2026-12-06&to=2026-12-06&wsId=1"));
        // Ordered by IOTime, not by Id: the 10:00 mission record (Id 5) falls between 08:00 and
        // 12:30.
        Assert.Equal("1,5,2,3,4", string.Join(",", rows.EnumerateArray().Select(r => r.GetProperty("id").GetInt32())));
    }

    // Dec 6: 08:00-12:30 and 13:15-17:00 = 495 min, lunch 30, timesheets 330. Dec 7: 09:00-16:00 = 420, lunch 60, timesheet 420
    // exceeds 420 - 60, so nothing is used. Dec 8: 08:00-13:00 and 14:00-17:00 = 480, lunch 60 (ends at 13:00), no timesheet.
    // Dec 5 has no record and Dec 9 an unpaired one: no rows. Figures are hours.minutes.
    [Fact]
    public async Task UnusedHoursFromClockRecordsLunchAndTimesheets()
    {
        var rows = await Json((await As()).GetAsync("api/payroll/ts-unused-hours?from=2026-12-05&to=2026-12-09&wsId=1"));
        // Dec 6: used 495 - 30 = 465 min = 7.45, unused 465 - 330 = 135 min = 2.15, and 0.3 means
        // 30 minutes. The type 2 record at 10:00 does not break the in/out pairs.
        Assert.Equal(new[] { "6 8.15 7.45 2.15 0.3 5.3 True", "7 7 0 0 1 7 False", "8 8 7 7 1 0 True" }, rows.EnumerateArray().Select(r => string.Join(" ",
            DateTime.Parse(r.GetProperty("dDate").GetString()).Day, r.GetProperty("allHours"), r.GetProperty("usedHours"), r.GetProperty("unUsedHours"),
            r.GetProperty("lunchMin"), r.GetProperty("tsHours"), r.GetProperty("comment").GetString() == "")));
    }

    [Theory]
    [InlineData("reza", 1, -1, 0, "1,2,3,4,9")]
    [InlineData("reza", 1, 1, 0, "2")]
    [InlineData("sara", 1, -1, 0, "")]
    [InlineData("sara", 2, -1, 0, "1,4")]
    [InlineData("maryam", 3, -1, 0, "1,2,3,9")]
    [InlineData("maryam", 3, 1, 0, "3")]
    [InlineData("ali", -1, 1, 0, "2,3")]
    [InlineData("ali", -1, -1, 3, "3,9")]
    public async Task ConfirmListFollowsRoleStatusAndPage(string user, int roleType, int reportStatus, int rowOffset, string ids)
    {
        // The status filter reads the calling role's own column: role 1 with status 1 gives only
        // row 2 (Taeed1), and role 3 gives only row 3 (Taeed3). rowOffset skips rows in the
        // server's order, and Ids sorts only the returned page.
        var rows = await Json((await As(user)).GetAsync(
            $"api/payroll/ts-confirm?from=2026-12-01&to=2026-12-31&reportStatus={reportStatus}&roleType={roleType}&rowOffset={rowOffset}&pageSize=5&wsId=1"));
        Assert.Equal(ids, Ids(rows));
    }

    [Fact]
    public async Task EachRoleApprovesItsOwnColumn()
    {
        // Each role writes only its own Taeed and Desc column. Sara's later rejection clears
        // Taeed2 and replaces DescT2, leaving columns 1 and 3 as they were.
        foreach (var (user, role) in new[] { ("reza", 1), ("sara", 2), ("maryam", 3) })
            Assert.Equal(HttpStatusCode.OK, (await (await As(user)).PutAsync("api/payroll/ts-confirm",
                Body($@"{{""Confirm"":true,""RoleType"":{role},""TimeSheetIds"":[7],""Descs"":""ok {role}"",""WorkspacesId"":""1""}}"))).StatusCode);
        await (await As("sara")).PutAsync("api/payroll/ts-confirm", Body(@"{""Confirm"":false,""RoleType"":2,""TimeSheetIds"":[7],""Descs"":""no"",""WorkspacesId"":""1""}"));
        Assert.Equal("1 0 1 ok 1 no ok 3", _f.Scalar<string>(WS,
            "SELECT CAST(Taeed1 AS varchar) + ' ' + CAST(Taeed2 AS varchar) + ' ' + CAST(Taeed3 AS varchar) + ' ' + DescT1 + ' ' + DescT2 + ' ' + DescT3 FROM __TSTimeSheet__ WHERE Id = 7"));
    }

    [Fact]
    public async Task DetailsOfAProjectForTheAdmin()
    {
        // Replace must match the text in Filters exactly, or the project filter silently stays -1.
        var rows = await Json((await As("reza")).PostAsync("api/payroll/ts-Details", Body("{" + Filters.Replace(@"""TSPrjId"":-1", @"""TSPrjId"":2")
            + @",""RoleType"":1,""UserId"":-1}")));
        Assert.Equal("2,3,8,9", Ids(rows));
        Assert.Equal("Tunnel", rows[0].GetProperty("prjEngName").GetString());
        // A project manager's role is checked for the caller, for every user.
        Assert.Equal("1,4", Ids(await Json((await As("sara")).PostAsync("api/payroll/ts-Details", Body("{" + Filters + @",""RoleType"":2,""UserId"":-1}")))));
    }

    // Per project and person: minutes and share of the person's minutes. Roles are checked for the caller; the body's
    // UserId filters the rows to that person.
    [Theory]
    [InlineData("ali", -1, -1, 0, "1:10:210:28 1:11:60:100 2:10:540:72 2:12:60:100 2:13:120:100")]
    [InlineData("ali", -1, -1, 1, "1:11:60:100 2:10:540:72")]
    [InlineData("reza", 1, -1, 0, "1:10:210:28 1:11:60:100 2:10:540:72 2:12:60:100 2:13:120:100")]
    [InlineData("reza", 1, 12, 0, "2:12:60:100")]
    [InlineData("ali", 1, 12, 0, "")]
    [InlineData("sara", 2, -1, 0, "1:10:210:28 1:11:60:100")]
    [InlineData("maryam", 3, -1, 0, "1:10:210:28 2:10:540:72 2:13:120:100")]
    public async Task GroupReportFollowsRoleAndPage(string user, int roleType, int userId, int rowOffset, string expected)
    {
        // Worked numbers for person 10 in December: 210 + 120 + 420 = 750 minutes, so project 1 is
        // 210 / 750 = 28% and project 2 is 540 / 750 = 72%. PageSize 0 returns every row. With
        // offset 1 and size 2, the second and third rows are returned.
        var rows = await Json((await As(user)).PostAsync("api/payroll/ts-GroupReport-prj",
            Body("{" + Filters + $@",""RoleType"":{roleType},""UserId"":{userId},""RowOffset"":{rowOffset},""PageSize"":{(rowOffset > 0 ? 2 : 0)}}}")));
        // GetString throws on a JSON number, so these also pin the project, person and share to
        // strings and the sum to a number.
        Assert.Equal(expected, string.Join(" ", rows.EnumerateArray().Select(r => string.Join(":", r.GetProperty("tsPrjId").GetString(),
            r.GetProperty("prsId").GetString(), r.GetProperty("sumHourMin").GetInt32(), r.GetProperty("prjPercentHourMin").GetString()))));
    }

    [Fact]
    public async Task IOReportFiltersByPersonAndType()
    {
        // Of Ali's December records, only the type 2 mission record matches.
        var rows = await Json((await As("reza")).GetAsync("api/payroll/ts-io-report?from=2026-12-01&to=2026-12-31&userId=10&roleType=1&ioType=2&rowOffset=0&pageSize=0&wsId=1"));
        Assert.Equal("mission", Assert.Single(rows.EnumerateArray()).GetProperty("ioDesc").GetString());
    }

    [Fact]
    public async Task EndedSessionIsUnauthorized()
    {
        var client = await As("sara");
        // Removing the session rows turns the token the client still holds into a 401.
        _f.Exec("__sys__", "DELETE __UserSession__ WHERE UserId = 3");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/payroll/ts-io?from=2026-12-06&to=2026-12-06&wsId=1")).StatusCode);
    }
}
