using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// Timesheet login and sessions (api/authts) through HTTP against the stand-in.
public class LoginTests : IClassFixture<ServiceFixture>
{
    private readonly ServiceFixture _f;

    public LoginTests(ServiceFixture fixture) => _f = fixture;

    [Fact]
    public async Task LoginRenewChangePasswordEventsLogout()
    {
        _f.AddUser();
        var login = await _f.PostLogin();
        string body = await login.Content.ReadAsStringAsync();
        Assert.True(login.IsSuccessStatusCode, body);
        var res = JsonDocument.Parse(body).RootElement;
        Assert.Equal(ServiceFixture.PrsId, res.GetProperty("personnelId").GetInt32());
        string token = res.GetProperty("token").GetString();
        var sessionId = res.GetProperty("sessionId").GetGuid();

        var renew = await _f.Client().PutAsJsonAsync("api/authts/newsession", new { UserId = ServiceFixture.UgId, SessionId = sessionId });
        body = await renew.Content.ReadAsStringAsync();
        Assert.True(renew.IsSuccessStatusCode, body);
        string renewed = JsonDocument.Parse(body).RootElement.GetProperty("token").GetString();

        var client = _f.Client(renewed);
        var change = await client.PutAsJsonAsync("api/authts/changepassword", new { Password = "abcdef12" });
        Assert.True(change.IsSuccessStatusCode, await change.Content.ReadAsStringAsync());
        Assert.Equal(ServiceFixture.HashedPayStubPassword(ServiceFixture.PrsId, "abcdef12"),
            _f.Scalar<string>(ServiceFixture.Workspace, $"SELECT HashedPassword FROM __PrsOtherInfo__ WHERE PrsId = {ServiceFixture.PrsId}"));

        var events = await client.GetAsync("api/authts/events");
        body = await events.Content.ReadAsStringAsync();
        Assert.True(events.IsSuccessStatusCode, body);
        Assert.Contains(JsonDocument.Parse(body).RootElement.EnumerateArray(), e => e.GetProperty("eventDesc").GetString().Contains("ورود پرسنل"));

        var logout = await client.DeleteAsync("api/authts/logmeout");
        Assert.True(logout.IsSuccessStatusCode, await logout.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/authts/events")).StatusCode);
    }

    // Branches login rests on: each is refused with 400, the code and message of its step, and its text.
    [Theory]
    [InlineData(11, "wrongpass", 64, true, true, 1, 0, null)]
    [InlineData(-12, ServiceFixture.Password, 64, true, true, 1, 0, null)]
    [InlineData(13, ServiceFixture.Password, 2, true, true, 1, 2, null)]
    [InlineData(14, ServiceFixture.Password, 64, false, true, 1, 0, "کاربر به هیچ شرکتی دسترسی ندارد.")]
    [InlineData(15, ServiceFixture.Password, 64, true, false, 1, 12, "به پرسنلی متصل نیست")]
    [InlineData(16, ServiceFixture.Password, 64, true, true, 5, 12, "فعال نمی باشد")]
    public async Task LoginRefused(int ugId, string password, int access, bool wsAccess, bool linked, int hType, int code, string info)
    {
        // A negative ugId: its user is stored under another name, so the name logged in with is unknown.
        _f.AddUser(Math.Abs(ugId), Math.Abs(ugId) * 10, "user" + Math.Abs(ugId), serviceAccess: access, workspaceAccess: wsAccess, linked: linked, hType: hType);
        var response = await _f.PostLogin("user" + ugId, password);
        var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(code, body.GetProperty("code").GetInt32());
        Assert.Equal(code == 2 ? "کاربر مورد نظر به سرویس درخواست شده دسترسی ندارد." : "نام کاربری یا کلمهٔ عبور اشتباه است.",
            body.GetProperty("lanlafenAuthenticationResult").GetString());
        if (info == null) Assert.Equal(JsonValueKind.Null, body.GetProperty("additionalInformation").ValueKind);
        else Assert.Contains(info, body.GetProperty("additionalInformation").GetString());
    }

    // A wrong password leaves the user's stored last workspace and period as they were.
    [Fact]
    public async Task WrongPasswordLeavesTheLastPeriod()
    {
        _f.AddUser(18, 180, "user18");
        await _f.PostLogin("user18", "wrongpass", fpId: 7);
        Assert.Equal(ServiceFixture.FPId, _f.Scalar<int>("__sys__", "SELECT LastFPId FROM __UserServiceLogin__ WHERE ugId = 18"));
    }

    // The mail to the administrator about a failed login shows the client's application name as text.
    [Fact]
    public async Task AdminMailShowsTheAppNameAsText()
    {
        _f.AddUser(1, 1, "admin", email: "admin@example.test");
        _f.AddUser(20, 200, "user20");
        var mails = new Mails();
        using var factory = _f.Factory.WithWebHostBuilder(b => b
            .ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string> { ["Email:Configured"] = "true", ["Email:NotifyAdminOnLogin"] = "true" }))
            .ConfigureServices(s => s.AddSingleton<IEmailSender>(mails)));
        await _f.PostLogin("user20", "wrongpass", factory.CreateClient(), "<b>web</b>");
        Assert.Contains("برنامه &lt;b&gt;web&lt;/b&gt; و", Assert.Single(mails));
    }

    private sealed class Mails : List<string>, IEmailSender
    {
        public Task SendEmailAsync(string email, string subject, string htmlMessage) { Add(htmlMessage); return Task.CompletedTask; }
    }

    // A user name and password typed with Latin or Persian digits log in alike.
    [Fact]
    public async Task LoginWithLatinOrPersianDigits()
    {
        _f.AddUser(17, 170, "user17", "pass۱۷۱۷");
        Assert.True((await _f.PostLogin("user17", "pass1717")).IsSuccessStatusCode);
        Assert.True((await _f.PostLogin("user۱۷", "pass۱۷۱۷")).IsSuccessStatusCode);
    }

    // Two Persian pay-stub passwords are told apart.
    [Fact]
    public async Task ChangeToAnotherPersianPassword()
    {
        _f.AddUser(24, 240, "user24");
        var client = _f.Client(await _f.Login("user24"));
        foreach (string password in new[] { "رمزعبوری", "کلمهگذری" })
        {
            var response = await client.PutAsJsonAsync("api/authts/changepassword", new { Password = password });
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        }
        Assert.Equal(ServiceFixture.HashedPayStubPassword(240, "کلمهگذری"), _f.Scalar<string>(ServiceFixture.Workspace, "SELECT HashedPassword FROM __PrsOtherInfo__ WHERE PrsId = 240"));
    }

    // changepassword's rules: at least 6 characters, not the current password, only 123456 in demo mode.
    [Theory]
    [InlineData(21, "abc12", null, "طول رمز جدید می‌بایست حداقل ۶ نویسه باشد.")]
    [InlineData(22, ServiceFixture.PayStubPassword, null, "رمز جدید نمی‌تواند با رمز فعلی یکسان باشد.")]
    [InlineData(23, "abcdef12", "1", "امکان تغییر گذرواژه در دموی برنامه وجود ندارد.")]
    public async Task ChangePasswordRefused(int ugId, string password, string demoMode, string message)
    {
        _f.AddUser(ugId, ugId * 10, "user" + ugId);
        var client = _f.Client(await _f.Login("user" + ugId), demoMode == null ? null : new() { ["Payroll:DemoMode"] = demoMode });
        var response = await client.PutAsJsonAsync("api/authts/changepassword", new { Password = password });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(message, await response.Content.ReadFromJsonAsync<string>());
    }
}
