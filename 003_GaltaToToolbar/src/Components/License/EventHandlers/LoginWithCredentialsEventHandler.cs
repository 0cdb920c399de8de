/*
 * Handles the LoginWithCredentials route: Input is parsed as a LoginWithCredentialsRequest, passed
 * to the token service's password login, and the response is serialized to Output before Ready is
 * raised. The login does not update AuthorizedComponents, which change only through
 * InitializeLicenseService.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using GaltaTo.Shared.Licensing;
using GaltaTo.Toolbar.Components.Router;

namespace GaltaTo.Toolbar.Components.License.EventHandlers;

public class LoginWithCredentialsEventHandler: IWrappedExternalEvent
{
    public LoginWithCredentialsEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    public ExternalEvent ExternalEventInstance { get; set; }
    public string RouteName { get; set; } = "LoginWithCredentials";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;
    
    public void Execute(UIApplication app)
    {
        // Input must hold the request JSON before the event is raised; an empty string makes
        // Deserialize throw JsonException, and Ready then stays false.
        var request = JsonSerializer.Deserialize<LoginWithCredentialsRequest>(Input);
        // Blocks the Revit thread until the async login on the thread pool completes.
        var loginResult = Task.Run(async () => await Toolbar.LicenseService.LoginWithCredentials(request)).GetAwaiter().GetResult();
        Output = JsonSerializer.Serialize(loginResult);
        Ready = true;
    }
    public string GetName() => RouteName;

    public bool Ready { get; set; }
    public string ResourceId { get; set; }
}
