/*
 * Handles the RefetchLicenseClaims route by rerunning license initialization and, on success,
 * serializing the refreshed license status to Output. Ready is raised whether or not the refresh
 * succeeded.
 */
using System.Text.Json;
using System.Threading.Tasks;
using GaltaTo.Toolbar.Components.Router;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Components.License.EventHandlers;

public class RefetchLicenseClaimsEventHandler: IWrappedExternalEvent
{
    public RefetchLicenseClaimsEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    public ExternalEvent ExternalEventInstance { get; set; }
    public string RouteName { get; set; } = "RefetchLicenseClaims";
    public string Output { get; set; } = string.Empty;
    
    public void Execute(UIApplication app)
    {
        var hasNoErrors = Task.Run(async () => await Toolbar.LicenseService.InitializeLicenseService()).GetAwaiter().GetResult();
        // On failure Output keeps its previous value, the empty string on a first call, so an
        // empty reply signals that the refresh failed.
        if (hasNoErrors)
        {
            Output = JsonSerializer.Serialize(Toolbar.LicenseService.GetLicenseStatus());
        }
        Ready = true;
    }
    public string GetName() => RouteName;
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
    public string Input { get; set; }
}
