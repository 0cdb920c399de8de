/*
 * Tests the add-in's licence check against a licence server that refuses every request. The calls
 * go through the toolbar's own HTTP server by way of the client service, and also straight to the
 * token service. Each test starts that server on a free local port, points the
 * GALTATO_LICENSE_SERVER variable at it and puts a fresh LicenseService into the add-in's static.
 * Dispose stops the server, restores the earlier service and deletes any saved token file. The
 * shared "Toolbar" collection keeps these tests from overlapping with others that use the same
 * statics.
 */
using Autodesk.Revit.UI;
using GaltaTo.Client;
using GaltaTo.LicenseServer;
using GaltaTo.Shared.Licensing;
using GaltaTo.Tests.HttpClientLite;
using GaltaTo.Tests.ToolbarJobs;
using GaltaTo.Toolbar.Components.License;
using GaltaTo.Toolbar.Components.License.EventHandlers;
using AddIn = GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Tests.Licence;

/// <summary>
/// The add-in's licence check against the refusing licence server, through the toolbar's own
/// server and router as the client calls them, and the licence client itself. Each test starts
/// from a fresh LicenseService.
/// </summary>
[Collection("Toolbar")]
public class LicenseRouteTests : IDisposable
{
    /// <summary>
    /// The token file sits in the user's local application data, outside the test's own folders, so
    /// Dispose deletes it to keep one test's token from reaching the next.
    /// </summary>
    private static readonly string TokenPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaTo", "LicenseToken.json");
    private readonly RefusingLicenseServer _server = new();
    /// <summary>
    /// Read as the field is initialised, before the constructor replaces the static, so Dispose can
    /// put the original back.
    /// </summary>
    private readonly LicenseService _before = AddIn.LicenseService;
    private readonly ToolbarHost _host;
    private readonly GardeniaDataService _client;

    public LicenseRouteTests(ToolbarHost host)
    {
        _host = host;
        var address = "http://127.0.0.1:" + HttpManagerTests.FreePort() + "/";
        _server.Start(address);
        // Set before the fresh LicenseService is made, so the service is created with this test's
        // server address already in place.
        Environment.SetEnvironmentVariable("GALTATO_LICENSE_SERVER", address);
        AddIn.LicenseService = new LicenseService();
        _client = new GardeniaDataService(host.BaseAddress);
    }

    public void Dispose()
    {
        _server.Stop();
        AddIn.LicenseService = _before;
        if (File.Exists(TokenPath)) { File.Delete(TokenPath); }
    }

    private static void SaveToken(string user)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
        // Writes a minimal token with the given user and a placeholder access token. The user name
        // goes in unescaped, so it must not contain quotes or backslashes.
        File.WriteAllText(TokenPath, "{\"User\":\"" + user + "\",\"AccessToken\":\"t\"}");
    }

    [Fact]
    public async Task Start_up_takes_the_Revit_user_and_ends_refused_with_the_server_message()
    {
        // Queues the start-up handler on the host's Revit thread instead of running it inline.
        ExternalEvent.Create(new GetRevitUserEventHandler()).Raise();

        // Raised events run one at a time in order, so this status is read after the start-up ran.
        var status = await _client.GetLicenseStatus();

        Assert.Equal(_host.App.Application.LoginUserId, AddIn.LicenseService.Username);
        Assert.True(status.HasErrors);
        Assert.Equal(new[] { RefusingLicenseServer.RefusalMessage }, status.Errors);
        Assert.Empty(status.AuthorizedComponents);
    }

    [Fact]
    public async Task A_wrong_user_token_tries_the_Autodesk_login_and_refused_requires_a_password_login()
    {
        SaveToken("someone-else");

        Assert.Null(await _client.RefetchLicenseClaims());

        // The claims were never asked for, so no error is recorded.
        Assert.True(AddIn.LicenseService.RequirePasswordLogin);
        Assert.False(AddIn.LicenseService.HasErrors);
        Assert.Empty(AddIn.LicenseService.ErrorMessages);
    }

    [Fact]
    public async Task Refused_logins_keep_no_token_and_an_unreachable_server_authorizes_nothing()
    {
        var tokens = new TokenService();

        Assert.False((await tokens.TryPasswordLogin(new LoginWithCredentialsRequest { Username = "user", Password = "password" })).Success);
        Assert.False(await tokens.TryAutodeskLogin("revit-user"));
        Assert.Equal(TokenResultType.NO_TOKEN, tokens.HasToken().Status);

        // Stopping the server first leaves nothing listening at the address, so the claims load
        // takes its unreachable-server path.
        _server.Stop();
        var claims = await tokens.LoadClaimsAsync();

        Assert.Equal((false, "The licence server could not be reached."), (claims.Success, claims.ErrorMessage));
        Assert.Empty(tokens.AuthorizedComponents);
    }
}
