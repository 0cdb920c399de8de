/*
 * Revit external-event handler that lists the document's view templates for floor, ceiling and
 * engineering plans as JSON. The constructor registers the handler, so a caller raises
 * ExternalEventInstance and Revit later runs Execute on its API thread. The caller then polls
 * Ready and reads Output. Templates are sorted by name and mapped to their name, element id string
 * and view type string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.TradeSettings.EventHandlers;

public class LoadViewTemplatesEventHandler : IWrappedExternalEvent, IExternalEventHandler
{
    public string RouteName { get; set; } = "LoadViewTemplates";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;


    public LoadViewTemplatesEventHandler()
    {
        // Each instance is bound to its own ExternalEvent, created once here, and Revit calls back
        // into this object's Execute when that event is raised.
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public void Execute(UIApplication app)
    {
        try
        {
            var doc = app.ActiveUIDocument.Document;
            var availableViewTypes = new List<ViewType>
            {
                ViewType.FloorPlan,
                ViewType.CeilingPlan,
                ViewType.EngineeringPlan
            };
            // OfClass(View) collects every view element; only templates whose type appears in
            // availableViewTypes pass the filter.
            var templates = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => v.IsTemplate && availableViewTypes.Contains(v.ViewType))
                .OrderBy(v => v.Name)
                .Select(v => new GardeniaViewTemplate
                {
                    Name = v.Name,
                    ElementId = v.Id.ToString(),
                    ViewType = v.ViewType.ToString()
                })
                .ToList();
            // Output stays at its previous value, initially empty, if collecting or serializing
            // throws.
            Output = JsonSerializer.Serialize(templates);
        }
        finally
        {
            // Ready is set after Output, so a poller that sees Ready reads the completed JSON; a run
            // that throws is answered with nothing.
            Ready = true;
        }
    }

    public string GetName()
    {
        return RouteName;
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; } = false;
    public string ResourceId { get; set; } = null;
}
