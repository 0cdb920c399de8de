/*
 * Gathers the active view's name, id and associated level, plus every Level in the document, and
 * serializes them as JSON into Output for the client window. Revit runs Execute on its API thread
 * when ExternalEventInstance is raised, and the caller waits for Ready before reading Output.
 * Input and ResourceId are not read here.
 */
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using GaltaTo.Toolbar.Components.Router;
using Autodesk.Revit.UI;
using System.Linq;
using System.Text.Json;
using DB = Autodesk.Revit.DB;

namespace GaltaTo.Toolbar.Components.ChangeAssociatedLevel.EventHandlers;
public class LoadChangeAssociatedLevelEventHandler : IWrappedExternalEvent
{
    public string RouteName { get; set; } = "LoadChangeAssociatedLevelEventHandler";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;

    public LoadChangeAssociatedLevelEventHandler()
    {
        // The constructor ties the ExternalEvent to this handler, so raising that event calls
        // Execute.
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public void Execute(UIApplication app)
    {
        try
        {
            DB.Document doc = app.ActiveUIDocument.Document;
            DB.View view = doc.ActiveView;

            SelectedView selectedView = new()
            {
                Name = view.Name,
                ElementId = view.Id.ToString(),
                AssociatedLevel = new()
                {
                    Name = view.GenLevel.Name,
                    Elevation = view.GenLevel.Elevation,
                    ElementId = view.GenLevel.Id.ToString(),
                },
            };

            // Every Level element in the document is collected in the collector's order; the list
            // is not sorted by elevation.
            var levels = new DB.FilteredElementCollector(doc)
                .OfClass(typeof(DB.Level))
                .OfCategory(DB.BuiltInCategory.OST_Levels)
                .Cast<DB.Level>()
                .ToList();

            InitialData initialData = new()
            {
                SelectedView = selectedView,
                AvailableLevels = levels.Select(x => new ClientLevel
                {
                    Name = x.Name,
                    Elevation = x.Elevation,
                    ElementId = x.Id.ToString(),
                }).ToList(),
            };

            // Default System.Text.Json options keep InitialData's property names, and element ids
            // are sent as strings.
            Output = JsonSerializer.Serialize(initialData);
        }
        finally
        {
            // Set last so a caller polling Ready sees Output written, or nothing when the run throws.
            Ready = true;
        }
    }

    public string GetName()
    {
        return RouteName;
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    /// <summary>
    /// Execute only ever sets Ready to true, so running the handler again relies on the caller
    /// clearing it first.
    /// </summary>
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
}
