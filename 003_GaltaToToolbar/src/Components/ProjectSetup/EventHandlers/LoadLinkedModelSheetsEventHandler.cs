/*
 * Returns the selectable view sheets of one model as JSON. With ResourceId null it reads the
 * active document; otherwise it finds the linked model whose Id string equals ResourceId and reads
 * that link's document. ResourceId is cleared and Ready raised after every run.
 */
using System;
using System.Linq;
using System.Text.Json;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;

public class LoadLinkedModelSheetsEventHandler: IWrappedExternalEvent
{
    public LoadLinkedModelSheetsEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; }
    public string RouteName { get; set; } = "LoadLinkedModelSheetsEventHandler";
    public string Input { get; set; } = string.Empty;
    public string Output { get; set; }
    public string ResourceId { get; set; }
    public Type InputType { get; set; }

    public void Execute(UIApplication app)
    {
        try
        {
            var activeDoc = app.ActiveUIDocument.Document;
            var linkedModelDocument = activeDoc;
            // Callers set ResourceId before raising the event to pick a linked model; leaving it
            // null reads the host document's sheets.
            if (ResourceId != null)
            {
                // First throws InvalidOperationException when no link matches; finally still runs,
                // and Output keeps its previous value, initially null here.
                linkedModelDocument = RevitHelpers.LoadLinkedRevitModels(activeDoc)
                    .First(x => x.Id.ToString() == ResourceId)
                    .GetLinkDocument();
            }

            var viewSheets = RevitHelpers.GetSelectableViewSheets(linkedModelDocument);

            Output = JsonSerializer.Serialize(viewSheets);
        }
        finally
        {
            // Clearing ResourceId makes the next run default to the active document unless the
            // caller sets it again.
            ResourceId = null;
            Ready = true;
        }
    }

    public string GetName()
    {
        return "LoadLinkedModelSheetsEventHandler";
    }
}
