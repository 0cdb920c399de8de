/*
 * Holds the process-wide license state reached through Toolbar.LicenseService: authorized
 * components, error messages and whether a password login is needed. InitializeLicenseService
 * checks the stored token, tries an Autodesk login for a WRONG_USER token, then loads claims and
 * copies the authorized components on success. DestroyTokens and LoginWithCredentials delegate to
 * the private TokenService, and GetLicenseStatus packages the current state for the event
 * handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaTo.Shared.Licensing;
using GaltaTo.Shared.Models;

namespace GaltaTo.Toolbar.Components.License;

public class LicenseService
{
    public LicenseService()
    {
    }

    public List<AuthorizedComponent> AuthorizedComponents { get; set; } = new();
    public List<string> ErrorMessages { get; private set; } = new();
    public bool HasErrors { get; private set; } = false;
    public string Username { get; set; }
    public bool RequirePasswordLogin { get; set; } = false;
    private TokenService _tokenService = new();

    /// <summary>
    /// The response holds the same list instances as this service, not copies, so changes made
    /// before serialization show through.
    /// </summary>
    public LicenseStatusResponse GetLicenseStatus()
    {
        return new LicenseStatusResponse
        {
            AuthorizedComponents = AuthorizedComponents,
            HasErrors = HasErrors,
            Errors = ErrorMessages
        };
    }
    public async Task<bool> InitializeLicenseService()
    {
        // Only a WRONG_USER token status triggers the Autodesk login; every other status goes
        // straight to claim loading.
        if (_tokenService.HasToken().Status == TokenResultType.WRONG_USER)
        {
            // Uses Username, which must be set beforehand; a failed login returns false without
            // touching HasErrors or ErrorMessages.
            var success = await _tokenService.TryAutodeskLogin(Username);
            if (!success)
            {
                RequirePasswordLogin = true;
                return false;
            }
        }

        var claimLoadResult = await _tokenService.LoadClaimsAsync();
        if (!claimLoadResult.Success)
        {
            // Messages accumulate across failed calls: two failed loads leave two entries, until a
            // successful load clears the list.
            HasErrors = true;
            ErrorMessages.Add(claimLoadResult.ErrorMessage);
            return false;
        }
        
        RequirePasswordLogin = false;
        HasErrors = false;
        ErrorMessages.Clear();
        // Replaces the list by reference with the token service's list instead of merging into it.
        AuthorizedComponents = _tokenService.AuthorizedComponents;
        return true;
    }
    
    public bool DestroyTokens()
    {
        // State is reset only when the token service reports success; afterwards
        // RequirePasswordLogin is true and no component is authorized.
        if (!_tokenService.DestroyTokens()) { return false; }
        
        AuthorizedComponents.Clear();
        HasErrors = false;
        ErrorMessages.Clear();
        RequirePasswordLogin = true;

        return true;
    }

    public async Task<LoginWithCredentialsResponse> LoginWithCredentials(LoginWithCredentialsRequest loginRequest)
    {
        // Returns the token service's response unchanged; license state here is not updated.
        var result = await _tokenService.TryPasswordLogin(loginRequest);
        return result;
    }
}
