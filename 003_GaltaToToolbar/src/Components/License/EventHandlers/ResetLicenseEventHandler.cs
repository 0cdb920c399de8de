/*
 * Handles the ResetLicense route: it asks the license service to destroy stored tokens, then
 * serializes the resulting license status to Output and raises Ready.
 */
using System.Text.Json;
using GaltaTo.Toolbar.Components.Router;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Components.License.EventHandlers;

public class ResetLicenseEventHandler: IWrappedExternalEvent
{
    public ResetLicenseEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    public ExternalEvent ExternalEventInstance { get; set; }
    public string RouteName { get; set; } = "ResetLicense";
    public string Output { get; set; } = string.Empty;
    
    public void Execute(UIApplication app)
    {
        // The success flag is ignored; if destruction fails, the state is untouched and Output
        // reports the unchanged status.
        Toolbar.LicenseService.DestroyTokens();
        Output = JsonSerializer.Serialize(Toolbar.LicenseService.GetLicenseStatus());
        Ready = true;
    }
    public string GetName() => RouteName;
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
    public string Input { get; set; }
}
