/*
 * Turns the client's JSON setup request into a project setup configuration for the active Revit
 * document and hands it back as JSON. The router writes the request body into Input and raises
 * ExternalEventInstance; Revit then calls Execute, which builds the configuration and stores the
 * serialized result in Output. Ready is set in a finally block, so the router's polling ends even
 * when building throws, and in that case Output is left unchanged.
 */
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Interfaces;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;

public class ConfigureProjectSetupEventHandler : IWrappedExternalEvent, IExternalEventHandler
{
    public string RouteName { get; set; } = "ConfigureProjectSetup";
    public string Output { get; set; } = string.Empty;
    public string Input { get; set; } = string.Empty;

    public ConfigureProjectSetupEventHandler()
    {
        // Creating the external event here lets the router raise it later, after which Revit calls
        // Execute for this handler.
        ExternalEventInstance = ExternalEvent.Create(this);
    }

    private ProjectSetupConfiguration CreateProjectSetupConfiguration(Document targetDoc)
    {
        // Input must hold ConfigureProjectSetup JSON. When InternalModel is true, the target
        // document is also the source; otherwise LinkedModel supplies the source path and the
        // link's element id.
        var inputData = JsonSerializer.Deserialize<ConfigureProjectSetup>(Input);

        var newProject = new ProjectSetupConfiguration
        {
            SourceRevitFile = inputData.InternalModel
                ? targetDoc.PathName
                : inputData.LinkedModel.PathName,
            TargetRevitFile = targetDoc.PathName,
            LinkedModelIsTranslated = false,
            LoadedRevitLinkTypes = RevitHelpers.GetLoadedRevitLinkTypes(targetDoc),
            ConfigurationSheets = new List<ConfigurationSheet>()
        };

        if (!inputData.InternalModel)
        {
            // The chosen link is found by comparing element id strings, and First throws
            // InvalidOperationException when no loaded link matches. A link whose transform origin
            // is not almost equal to (0,0,0) counts as translated.
            var isTranslated = !RevitHelpers.LoadLinkedRevitModels(targetDoc)
                .First(x => x.Id.ToString() == inputData.LinkedModel.ElementId)
                .GetTransform()
                .Origin.IsAlmostEqualTo(XYZ.Zero);
            newProject.LinkedModelIsTranslated = isTranslated;
        }

        // The fingerprint hashes the concatenated source and target paths. For an internal model
        // both paths are the same, so the input to the hash is that path written twice.
        newProject.ProjectFingerprint = Hashing.GetHash(newProject.SourceRevitFile + newProject.TargetRevitFile);

        // Produces one configuration sheet per sheet and trade pair, ordered by sheet and then by
        // trade. For example, 3 sheets and 2 trades give 6 entries, and an empty selection of
        // either kind gives none.
        foreach (var sheet in inputData.SelectedSheets)
        {
            foreach (var trade in inputData.SelectedTrades)
            {
                var thisSheet = new ConfigurationSheet
                {
                    TradeName = trade.Name,
                    Abbreviation = trade.Abbreviation,
                    FloorPlan = trade.FloorPlan,
                    FloorPlanViewTemplate = trade.FloorPlanViewTemplate,
                    HideFloorPlanViewTitle = trade.HideFloorPlanViewTitle,
                    ReflectedCeilingPlan = trade.ReflectedCeilingPlan,
                    ReflectedCeilingPlanViewTemplate = trade.ReflectedCeilingPlanViewTemplate,
                    HideReflectedCeilingPlanViewTitle = trade.HideReflectedCeilingPlanViewTitle,
                    StructuralPlan = trade.StructuralPlan,
                    StructuralPlanViewTemplate = trade.StructuralPlanViewTemplate,
                    HideStructuralPlanViewTitle = trade.HideStructuralPlanViewTitle,
                    SourceViewSheetName = sheet.Name,
                    SourceViewSheetNumber = sheet.SheetNumber,
                    SourceViewSheetElementId = sheet.ElementId
                };

                newProject.ConfigurationSheets.Add(thisSheet);
            }
        }

        return newProject;
    }

    public void Execute(UIApplication app)
    {
        try
        {
            System.Console.WriteLine("Begin Project Setup Event");

            var targetDoc = app.ActiveUIDocument.Document;

            var thisSetup = CreateProjectSetupConfiguration(targetDoc);
            // Output is only replaced once the whole configuration has been built, so a failure
            // partway through leaves the previous Output in place.
            Output = JsonSerializer.Serialize(thisSetup);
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
