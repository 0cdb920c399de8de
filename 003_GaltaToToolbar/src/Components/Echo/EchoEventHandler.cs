/*
 * Collects every plan view (ViewPlan) in the active document and returns each one's name and
 * element id as a JSON array in Output. The constructor registers the handler with Revit, so
 * raising ExternalEventInstance runs Execute on Revit's API thread. Execute sets Ready when it
 * finishes, whether or not the query succeeded.
 */
using System.Linq;
using System.Text.Json;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Components.Router;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.Echo;

public class EchoEventHandler: IWrappedExternalEvent
{
    public string RouteName { get; set; } = "EchoEventHandler";
    public EchoEventHandler()
    {
        // ExternalEvent.Create ties this object to the event, so each Raise() on
        // ExternalEventInstance later calls Execute inside a valid Revit API context.
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; }
    public string Input { get; set; } = string.Empty;
    public string Output { get; set; } = string.Empty;
    public string ResourceId { get; set; }
    public System.Type InputType { get; set; }

    public void Execute(UIApplication app)
    {
        try
        {
            // Each ElementId is sent as its string form, so a client receives ids as text, not
            // numbers.
            var planViews = new FilteredElementCollector(app.ActiveUIDocument.Document)
                .OfClass(typeof(ViewPlan))
                .ToElements()
                .Select(x => new GardeniaViewPlan
                {
                    Name = x.Name,
                    ElementId = x.Id.ToString(),
                })
                .ToList();

            Output = JsonSerializer.Serialize(planViews);
        }
        finally
        {
            // Ready is raised in finally, so a failed query still signals completion; Output then
            // keeps its previous value, initially the empty string.
            Ready = true;
        }
    }

    public string GetName()
    {
        return "EchoEventHandler";
    }
}
