/*
 * Runs the licence screen against a RefusingLicenseServer on a free local port. The constructor
 * starts the server, sets its address in GALTATO_LICENSE_SERVER and swaps a fresh LicenseService
 * into the add-in. DisposeAsync stops the server, restores the previous service and deletes any
 * token file left behind. The test logs in, expects the refusal, then resets.
 */
using Bunit;
using GaltaTo.LicenseServer;
using GaltaTo.Shared.Licensing;
using GaltaTo.Tests.HttpClientLite;
using GaltaTo.Tests.ToolbarJobs;
using GaltaTo.Toolbar.Components.License;
using AddIn = GaltaTo.Toolbar.Toolbar;
using Screen = GaltaTo.Client.Components.Licensing.LicenseMain;

namespace GaltaTo.Tests.Client;

/// <summary>
/// The licence screen against the refusing licence server, from a fresh LicenseService.
/// </summary>
[Collection("Toolbar")]
public class LicenseMainTests : ScreenTest
{
    /// <summary>
    /// The token file sits under the user's local application data, and the test writes and removes
    /// it there.
    /// </summary>
    private static readonly string TokenPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaTo", "LicenseToken.json");
    private readonly RefusingLicenseServer _server = new();
    /// <summary>
    /// The add-in's service is static and shared, so the one in place is kept and restored on
    /// dispose.
    /// </summary>
    private readonly LicenseService _before = AddIn.LicenseService;

    public LicenseMainTests(ToolbarHost host) : base(host)
    {
        var address = "http://127.0.0.1:" + HttpManagerTests.FreePort() + "/";
        _server.Start(address);
        Environment.SetEnvironmentVariable("GALTATO_LICENSE_SERVER", address);
        AddIn.LicenseService = new LicenseService();
    }

    public override async Task DisposeAsync()
    {
        // The bUnit context and the LiteDB file go first, then the server is stopped and the
        // add-in's state is put back.
        await base.DisposeAsync();
        _server.Stop();
        AddIn.LicenseService = _before;
        if (File.Exists(TokenPath)) { File.Delete(TokenPath); }
    }

    [Fact]
    public void Shows_the_licence_then_a_refused_login_with_its_error_and_reset_signs_out()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
        // The token names the current Windows user with a placeholder access token, ahead of the
        // screen's first render.
        File.WriteAllText(TokenPath, "{\"User\":\"" + Environment.UserName + "\",\"AccessToken\":\"t\"}");
        AddIn.LicenseService.AuthorizedComponents = new List<AuthorizedComponent> { new() { ComponentName = "Project Setup", Authorized = true } };
        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("Project Setup: Authorized", screen.Markup));

        // The first input takes the user name and the second the password.
        screen.FindAll("input")[0].Change("user");
        screen.FindAll("input")[1].Change("password");
        ClickButton(screen, "Log In");
        // The refusal is the login's message and, as the claims are refused too, the licence's error.
        screen.WaitForAssertion(() => Assert.Equal(RefusingLicenseServer.RefusalMessage, screen.Find(".mud-alert").TextContent.Trim()));
        Assert.Contains(screen.FindAll("p"), p => p.TextContent == RefusingLicenseServer.RefusalMessage);
        Assert.Contains("Project Setup: Authorized", screen.Markup);
        // A refused login still leaves password login off while the token stands.
        Assert.False(AddIn.LicenseService.RequirePasswordLogin);

        ClickButton(screen, "Reset");
        screen.WaitForAssertion(() => Assert.DoesNotContain("Project Setup", screen.Markup));
        Assert.Empty(screen.FindAll(".mud-alert"));
        // Reset removes the token file and turns password login back on.
        Assert.False(File.Exists(TokenPath));
        Assert.True(AddIn.LicenseService.RequirePasswordLogin);
    }
}
