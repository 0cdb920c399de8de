/*
 * Starts copying sheets and views from a linked Revit model into the active document, run as a
 * routed external event. Execute reads the JSON Input and builds a ProjectSetupInstance from the
 * selected sheets and the link's transform. It then runs the setup steps in a fixed sequence, most
 * of them in their own transactions. A success response is written to Output and Ready is set
 * before any copy step runs. Progress and the final outcome go to ProjectSetupStateBox, which a
 * 500 ms timer heartbeats until the work ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace GaltaTo.Toolbar.Components.CopyFromLinkedModel.EventHandlers;

using System.Text.Json;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Components.Router;

public class BeginCopyFromLinkedModelEventHandler : IWrappedExternalEvent
{
    public string RouteName { get; set; } = "BeginCopyFromLinkedModel";
    public string Output { get; set; } = String.Empty;
    public string Input { get; set; } = String.Empty;
    
    public BeginCopyFromLinkedModelEventHandler()
    {
        // Registers this handler with Revit, so Execute runs on the API thread whenever
        // ExternalEventInstance is raised.
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    
    public void Execute(UIApplication app)
    {
        Console.WriteLine("Begin Copy From Linked Model Event");

        Document document;
        ProjectSetupInstance setup;
        try
        {
            document = app.ActiveUIDocument.Document;
            setup = CreateProjectSetupInstance(document);
        }
        catch
        {
            // A request no copy can start from is answered with nothing rather than left waiting.
            Ready = true;
            throw;
        }
        // Failures from here on are reported through ProjectSetupStateBox, because Ready and
        // Output are already set inside RunProjectSetup.
        RunProjectSetup(document, setup);

        return;
    }

    /// <summary>
    /// Static, so it is shared across instances; each StartHeartbeat replaces it, and the finally
    /// block stops only the most recent timer.
    /// </summary>
    private static System.Timers.Timer _heartbeat;
    private void heart_Beat(Object sender, EventArgs e)
    {
        Toolbar.ProjectSetupStateBox.UpdateHeartbeat();
    }

    private void StartHeartbeat()
    {
        // Elapsed fires on a thread-pool thread rather than Revit's API thread, so heart_Beat only
        // touches the state box.
        _heartbeat = new System.Timers.Timer(500);
        // Hook up the Elapsed event for the timer.
        _heartbeat.Elapsed += heart_Beat;
        _heartbeat.Start();
    }
    
    private void ReturnResponseOk()
    {
        BeginCopyFromLinkedModelResponse response = new ()
        {
            Success = true,
            Message = ""
        };
        Output = JsonSerializer.Serialize(response);
        Ready = true;
    }

    private void RunProjectSetup(Document targetDoc, ProjectSetupInstance setup)
    {
        Toolbar.ProjectSetupStateBox.Start(targetDoc.PathName);
        StartHeartbeat();
        // The response always reports success; any later failure is visible only through
        // MarkFailed, never through Output.
        ReturnResponseOk();
        
        try
        {
            // ConfigureDocs and CopyTitleBlocks run before any transaction is opened here.
            setup.ConfigureDocs(targetDoc);
            setup.CopyTitleBlocks();

            using Transaction createViewTemplates = new (targetDoc);
            createViewTemplates.Start("Create duplicate view templates");
            setup.GetOrCreateBlankViewPlanTemplate();
            createViewTemplates.Commit();

            using Transaction createViewFamilyTypes = new(targetDoc);
            createViewFamilyTypes.Start("Create view family types");
            setup.CreateViewFamilyTypes();
            createViewFamilyTypes.Commit();

            using Transaction copyLevels = new (targetDoc);
            copyLevels.Start("Duplicate Levels");
            // Access current failure handling options
            FailureHandlingOptions failOpt = copyLevels.GetFailureHandlingOptions();

            // Set preprocessor
            failOpt.SetFailuresPreprocessor(new WarningSwallower());

            // Commit the change of failure handling options
            copyLevels.SetFailureHandlingOptions(failOpt);
            // The preprocessor is attached before this step, so it handles the failures raised
            // when this transaction commits.
            setup.LoadFamiliesAndLevels();
            copyLevels.Commit();

            using Transaction loadDataTxn = new (targetDoc);
            loadDataTxn.Start("Load source data");
            setup.LoadSourceData();
            loadDataTxn.Commit();

            // These two calls run between transactions, and CreateViews runs while the sources are
            // unloaded, before ReloadSourceModels.
            setup.CreateProjectSetupViewPlansForCopy();
            setup.UnloadSourceModels();

            using Transaction copySheetsTxn = new (targetDoc);
            copySheetsTxn.Start("Creating new sheets");
            setup.CopyCreateSheets();
            copySheetsTxn.Commit();

            using Transaction createViewsTxn = new (targetDoc);
            createViewsTxn.Start("Create new views");
            setup.CreateViews();
            createViewsTxn.Commit();

            setup.ReloadSourceModels();

            using Transaction resetShowTitleOnViewPorts = new Transaction(targetDoc);
            resetShowTitleOnViewPorts.Start("Reset Show Title Properties");
            setup.ResetShowTitleProperties();
            // Regenerating inside the transaction applies the title changes before commit.
            setup.TargetDoc.Regenerate();
            resetShowTitleOnViewPorts.Commit();
        }
        catch (Exception e)
        {
            // Not marked complete, which the client would show as success; the setup buttons work
            // again.
            Toolbar.ProjectSetupStateBox.MarkFailed(e.Message);
            throw;
        }
        finally
        {
            // Stop the heartbeat
            _heartbeat.Stop();
        }
        // Reached only when every step above completed without throwing.
        Toolbar.ProjectSetupStateBox.MarkComplete();
    }
    
    private ProjectSetupInstance CreateProjectSetupInstance(Document targetDoc)
    {
        // Create the project setup instance - configure our project setup client
        BeginCopyFromLinkedModel inputData = JsonSerializer.Deserialize<BeginCopyFromLinkedModel>(Input)!;
        ProjectSetupInstance projectSetup = new()
        {
            CopyFromLinkedModel = true,
            TargetRevitFile = targetDoc.PathName,
            SourceRevitFile = inputData.LinkedModel.PathName,
            LinkedModelIsTranslated = false,
            LoadedRevitLinkTypes = RevitHelpers.GetLoadedRevitLinkTypes(targetDoc),
            ProjectSetupSheets = new List<ProjectSetupSheet>()
        };
        
        // Check for shared coordinate location translate
        bool linkedModelIsTranslated = !RevitHelpers.LoadLinkedRevitModels(targetDoc)
            .First(x => x.Id.ToString() == inputData.LinkedModel.ElementId).GetTransform().Origin
            .IsAlmostEqualTo(XYZ.Zero);
        // The link counts as translated when its transform origin is not at (0,0,0) within
        // tolerance. First throws if no loaded link's id matches the requested ElementId.
        projectSetup.LinkedModelIsTranslated = linkedModelIsTranslated;
        // Derived from the concatenated source and target paths, so it identifies this pair of
        // files.
        projectSetup.ProjectFingerprint = Hashing.GetHash(projectSetup.SourceRevitFile + projectSetup.TargetRevitFile);
        
        // Each selected sheet becomes one ProjectSetupSheet holding only its name, number and id.
        // An empty selection leaves the list empty.
        foreach (SelectableViewSheet selectableViewSheet in inputData.SelectedSheets)
        {
            SourceViewSheet sourceViewSheet = new()
            {
                Name = selectableViewSheet.Name,
                SheetNumber = selectableViewSheet.SheetNumber,
                ElementId = selectableViewSheet.ElementId,
            };
            
            ProjectSetupSheet pss = new()
            {
                SourceViewSheet = sourceViewSheet,
                SourceViewSheetElementId = sourceViewSheet.ElementId
            };

            projectSetup.ProjectSetupSheets.Add(pss);
        }
        
        // Send usage
        UsageLogEntry.Send(inputData, projectSetup);
        
        return projectSetup;
    }

    public string GetName()
    {
        return RouteName;
    }
    
    public ExternalEvent ExternalEventInstance { get; set; }
    /// <summary>
    /// Becomes true once Output holds the response, or with Output still empty when building the
    /// setup fails.
    /// </summary>
    public bool Ready { get; set; }
    public string ResourceId { get; set; }
}
