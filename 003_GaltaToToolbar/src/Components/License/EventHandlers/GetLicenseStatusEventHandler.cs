/*
 * Handles the GetLicenseStatus route by serializing the shared LicenseService's current status
 * into Output and raising Ready. It reports cached state only and does not reload claims or
 * tokens.
 */
using System.Text.Json;
using GaltaTo.Toolbar.Components.Router;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Components.License.EventHandlers;

public class GetLicenseStatusEventHandler: IWrappedExternalEvent, IExternalEventHandler
{
    public GetLicenseStatusEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    public ExternalEvent ExternalEventInstance { get; set; }
    public string RouteName { get; set; } = "GetLicenseStatus";
    public string Output { get; set; } = string.Empty;
    
    public void Execute(UIApplication app)
    {
        Output = JsonSerializer.Serialize(Toolbar.LicenseService.GetLicenseStatus());
        Ready = true;
    }
    /// <summary>
    /// GetName returns RouteName, so changing RouteName changes both values together.
    /// </summary>
    public string GetName() => RouteName;
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
    public string Input { get; set; }
}
