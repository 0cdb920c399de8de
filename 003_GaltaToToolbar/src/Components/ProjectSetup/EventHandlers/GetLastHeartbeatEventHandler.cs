/*
 * Serializes the shared ProjectSetupStateBox into Output for the GetLastHeartbeat route, exposing
 * the progress, heartbeat and completion state that StartProjectSetupEventHandler writes during a
 * setup run.
 */
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Toolbar.Components.Router;

namespace GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;

public class GetLastHeartbeatEventHandler: IWrappedExternalEvent
{
    public GetLastHeartbeatEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public string ResourceId { get; set; }
    public bool Ready { get; set; }
    public string RouteName { get; set; } = "GetLastHeartbeat";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;
    
    public void Execute(UIApplication app)
    {
        // Output is a snapshot taken when the event runs; later heartbeats need another call.
        Output = JsonSerializer.Serialize(Toolbar.ProjectSetupStateBox);
        Ready = true;
    }

    public string GetName() => RouteName;
}
