using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

// The jobs that need no database, through the started program.
public class NoDatabaseTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;

    public NoDatabaseTests(WebApplicationFactory<Program> factory) => _factory = factory;

    private Task<string> Get(string url) => _factory.CreateClient().GetStringAsync(url);

    [Fact]
    public async Task VersionIsFive() => Assert.Equal("5", await Get("api/version"));

    [Fact]
    public async Task AssemblyVersionIsTheFileVersion()
    {
        var fileVersion = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location).FileVersion;
        Assert.Equal(fileVersion, JsonSerializer.Deserialize<string>(await Get("api/version/assembly/version")));
    }

    [Fact]
    public async Task RootRedirectsToSwagger()
    {
        var client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("swagger/index.html", response.Headers.Location.OriginalString);
    }

    [Fact]
    public async Task PingIsTrueWithoutToken() => Assert.Equal("true", await Get("api/authts/ping"));

    [Fact]
    public async Task KeepAliveIsTrueWithoutToken() => Assert.Equal("true", await Get("api/workspaces/keep-alive"));

    [Fact]
    public async Task SwaggerListsRoutesWithOAuth2OnAuthorizeActions()
    {
        using var doc = JsonDocument.Parse(await Get("swagger/v1/swagger.json"));
        var paths = doc.RootElement.GetProperty("paths");
        bool Secured(string path, string method) => paths.GetProperty(path).GetProperty(method).TryGetProperty("security", out var s)
            && s.EnumerateArray().Any(r => r.TryGetProperty("oauth2", out _));

        Assert.True(Secured("/api/payroll/paystublist", "get"));
        Assert.True(Secured("/api/workspaces", "get"));
        Assert.True(Secured("/api/authts/changepassword", "put"));
        Assert.False(Secured("/api/authts/perslogin", "post"));
        Assert.False(Secured("/api/version", "get"));
        Assert.True(doc.RootElement.GetProperty("components").GetProperty("securitySchemes").TryGetProperty("oauth2", out _));
        Assert.Equal(44, paths.EnumerateObject().Sum(p => p.Value.EnumerateObject().Count()));
    }
}
