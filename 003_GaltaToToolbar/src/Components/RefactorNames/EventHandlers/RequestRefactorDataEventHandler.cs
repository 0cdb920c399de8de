/*
 * Answers the "RequestRefactorData" route with the renamable sheet and view items of the active
 * document. The router raises the event, and Revit runs Execute, which collects the items through
 * RefactorHelpers.GetRefactorData and serializes them into Output; Input is never read. Ready is
 * set in finally so that the router's wait ends even when collection throws.
 */
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models.RefactorNames;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.RefactorNames.EventHandlers;

public class RequestRefactorDataEventHandler : IWrappedExternalEvent, IExternalEventHandler
{
    public string RouteName { get; set; } = "RequestRefactorData";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;

    public RequestRefactorDataEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public void Execute(UIApplication app)
    {
        try
        {
            var doc = app.ActiveUIDocument.Document;
            // Only reads the document, so no transaction is opened here; the RefactorHelpers
            // rename methods open their own.
            var resultData = RefactorHelpers.GetRefactorData(doc);

            Output = JsonSerializer.Serialize(resultData);
        }
        finally
        {
            Ready = true;
        }
    }

    public string GetName()
    {
        return RouteName;
    }

    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
}
