using GaltaTo.LicenseServer;
using GaltaTo.Shared.Licensing;
using GaltaTo.Tests.HttpClientLite;

namespace GaltaTo.Tests.Licence;

[Collection("Licence")]
public class TokenServiceTests : IDisposable
{
    private static readonly string TokenPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GaltaTo", "LicenseToken.json");
    private readonly RefusingLicenseServer _server = new();
    private readonly TokenService _tokens = new();

    public TokenServiceTests()
    {
        var address = "http://127.0.0.1:" + HttpManagerTests.FreePort() + "/";
        _server.Start(address);
        Environment.SetEnvironmentVariable("GALTATO_LICENSE_SERVER", address);
    }

    public void Dispose()
    {
        _server.Stop();
        if (File.Exists(TokenPath)) { File.Delete(TokenPath); }
    }

    [Fact]
    public async Task Refused_logins_report_the_server_message_and_keep_no_token()
    {
        var login = await _tokens.TryPasswordLogin(new LoginWithCredentialsRequest { Username = "user", Password = "password" });

        Assert.False(login.Success);
        Assert.Equal(RefusingLicenseServer.RefusalMessage, login.Message);
        Assert.False(await _tokens.TryAutodeskLogin("revit-user"));
        Assert.Equal(TokenResultType.NO_TOKEN, _tokens.HasToken().Status);
    }

    [Fact]
    public async Task Refused_or_unreachable_claims_fail_with_the_message_and_authorize_nothing()
    {
        var claims = await _tokens.LoadClaimsAsync();

        Assert.False(claims.Success);
        Assert.Equal(RefusingLicenseServer.RefusalMessage, claims.ErrorMessage);
        Assert.Empty(_tokens.AuthorizedComponents);

        _server.Stop();
        claims = await _tokens.LoadClaimsAsync();
        Assert.Equal((false, "The licence server could not be reached."), (claims.Success, claims.ErrorMessage));
    }

    [Fact]
    public void A_token_saved_for_another_user_is_wrong_user_until_destroyed()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!);
        File.WriteAllText(TokenPath, "{\"User\":\"someone-else\",\"AccessToken\":\"t\"}");

        Assert.Equal(TokenResultType.WRONG_USER, _tokens.HasToken().Status);
        Assert.True(_tokens.DestroyTokens());
        Assert.Equal(TokenResultType.NO_TOKEN, _tokens.HasToken().Status);
    }
}
