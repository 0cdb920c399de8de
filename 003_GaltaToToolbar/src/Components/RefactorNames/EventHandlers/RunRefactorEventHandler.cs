/*
 * Applies a batch of renames posted by the client and replies with refreshed rename data. Execute
 * deserializes a RefactorRequest from Input, logs usage with the document path, runs
 * RefactorHelpers.ProcessRefactor, and then re-reads GetRefactorData into Output. Ready is set in
 * finally so the router stops waiting even when a step throws.
 */
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models.RefactorNames;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;

namespace GaltaTo.Toolbar.Components.RefactorNames.EventHandlers;

public class RunRefactorEventHandler : IWrappedExternalEvent, IExternalEventHandler
{
    public string RouteName { get; set; } = "RunRefactor";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;

    public RunRefactorEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    public void Execute(UIApplication app)
    {
        try
        {
            var doc = app.ActiveUIDocument.Document;
            var inputData = JsonSerializer.Deserialize<RefactorRequest>(Input);

            // The usage log is sent before any rename runs, so the request is recorded even when a
            // later rename throws.
            UsageLogEntry.SendRefactorNamesLog(inputData, doc.PathName);

            RefactorHelpers.ProcessRefactor(doc, inputData);

            // Reading again after the renames gives the client the current names instead of the
            // values it sent.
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
