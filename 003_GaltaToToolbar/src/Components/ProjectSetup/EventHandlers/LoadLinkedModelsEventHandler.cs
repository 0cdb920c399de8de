/*
 * Builds the model choices for project setup: the host model first, shown as "< Use My Model >"
 * with id INTERNAL, followed by every loaded Revit link instance, each with its name, element id,
 * path and selectable view sheets. The whole list is serialized to Output and Ready is raised even
 * on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;

public class LoadLinkedModelsEventHandler: IWrappedExternalEvent
{
    public string RouteName { get; set; } = "LoadLinkedModelsEventHandler";
    public LoadLinkedModelsEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; }
    public string Input { get; set; } = string.Empty;
    public string Output { get; set; } = string.Empty;
    public string ResourceId { get; set; }
    public Type InputType { get; set; }

    public void Execute(UIApplication app)
    {
        try
        {
            var activeDoc = app.ActiveUIDocument.Document;

            // Instances whose GetLinkDocument() is null, such as unloaded links, are dropped
            // before any sheet is read.
            var options = new FilteredElementCollector(activeDoc)
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance))
                .Cast<RevitLinkInstance>()
                .Where(rli => rli.GetLinkDocument() != null)
                .ToList()
                .Select(x => new LinkedModel
                {
                    Name = x.Name,
                    ElementId = x.Id.ToString(),
                    PathName = x.GetLinkDocument().PathName,
                    Sheets = LoadViewSheets(x)
                });

            var thisModelOption = new LinkedModel
            {
                Name = "< Use My Model >",
                ElementId = "INTERNAL",
                PathName = activeDoc.PathName,
                Sheets = RevitHelpers.GetSelectableViewSheets(activeDoc)
            };

            // Prepend returns a new sequence rather than changing options, so the reassignment is
            // what puts the host model first.
            options = options.Prepend(thisModelOption);

            Output = JsonSerializer.Serialize(options);
        }
        finally
        {
            Ready = true;
        }
    }
    
    private List<SelectableViewSheet> LoadViewSheets(RevitLinkInstance linkedModelInstance)
    {
        return RevitHelpers.GetSelectableViewSheets(linkedModelInstance.GetLinkDocument());
    }

    public string GetName()
    {
        return RouteName;
    }
}
