/*
 * Runs a full project setup into the active document. Execute parses the configuration, sets Ready
 * with an empty Output, then runs the setup synchronously on the Revit thread. The run marks
 * ProjectSetupStateBox started, updates its heartbeat every 500 ms from a timer, executes the
 * setup steps in a fixed order, mostly each inside its own transaction, and marks the state
 * complete or failed. After success the complete state is held for three seconds before it is
 * reset.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Timers;
using GaltaTo.Toolbar.Components.Router;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Timer = System.Timers.Timer;

namespace GaltaTo.Toolbar.Components.ProjectSetup.EventHandlers;

public class StartProjectSetupEventHandler: IWrappedExternalEvent
{
    public string RouteName { get; set; } = "StartProjectSetup";
    /// <summary>
    /// Static, so one timer is shared across instances; each run replaces it with a new one.
    /// </summary>
    private static Timer _heartbeat;
    public StartProjectSetupEventHandler()
    {
        ExternalEventInstance = ExternalEvent.Create(this);
    }
    
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so heartbeats keep updating
    /// while the Revit thread is busy with the setup.
    /// </summary>
    private void heart_Beat(object sender, EventArgs e)
    {
        Toolbar.ProjectSetupStateBox.UpdateHeartbeat();
    }

    // The document that invokes this command should be the document
    // that receives all imported stuff.
    public void Execute(UIApplication app)
    {
        Document targetDoc;
        ProjectSetupInstance setup;
        try
        {
            targetDoc = app.ActiveUIDocument.Document;
            // Invalid or empty Input throws here; Ready is still raised, and RunProjectSetup is
            // never reached.
            setup = ProjectSetupInstance.FromConfig(JsonSerializer.Deserialize<ProjectSetupConfiguration>(Input));

            Output = "";
        }
        finally
        {
            // Ready is raised before the long setup runs, so the caller gets its empty reply without
            // waiting for the setup to finish, and gets it too when no setup can start.
            Ready = true;
        }

        // The setup runs inside Execute, so Revit processes no other external event until it
        // returns.
        RunProjectSetup(targetDoc, setup);
    }

    private void StartHeartbeat()
    {
        // AutoReset defaults to true, so the heartbeat repeats about twice a second until Stop is
        // called.
        _heartbeat = new Timer(500);
        _heartbeat.Elapsed += heart_Beat;
        _heartbeat.Start();
    }

    private void RunProjectSetup(Document targetDoc, ProjectSetupInstance setup)
    {
        // The state is started before the timer so that the first heartbeat updates a run already
        // marked as started.
        Toolbar.ProjectSetupStateBox.Start(targetDoc.PathName);
        StartHeartbeat();
        UsageLogEntry.Send(setup);

        try
        {
            // ConfigureDocs and CopyTitleBlocks run here without a transaction opened around them.
            setup.ConfigureDocs(targetDoc);
            setup.CopyTitleBlocks();

            // Each step commits its own transaction, so earlier steps stay committed if a later
            // one fails; using var disposes a started, uncommitted transaction at the end of the
            // try block, which rolls it back.
            using var transGetOrCreateBlankViewPlanTemplate = new Transaction(targetDoc);
            transGetOrCreateBlankViewPlanTemplate.Start("Create duplicate view templates");
            setup.GetOrCreateBlankViewPlanTemplate();
            transGetOrCreateBlankViewPlanTemplate.Commit();

            using var transCreateViewFamilyTypes = new Transaction(targetDoc);
            transCreateViewFamilyTypes.Start("Create view family types");
            setup.CreateViewFamilyTypes();
            transCreateViewFamilyTypes.Commit();

            using var transLoadFamiliesAndLevels = new Transaction(targetDoc);
            transLoadFamiliesAndLevels.Start("Duplicate Levels");
            var options = transLoadFamiliesAndLevels.GetFailureHandlingOptions();
            // Only failures raised in this transaction go through the WarningSwallower
            // preprocessor before commit.
            options.SetFailuresPreprocessor(new WarningSwallower());
            transLoadFamiliesAndLevels.SetFailureHandlingOptions(options);
            setup.LoadFamiliesAndLevels();
            transLoadFamiliesAndLevels.Commit();

            using var transLoadSourceData = new Transaction(targetDoc);
            transLoadSourceData.Start("Load source data");
            setup.LoadSourceData();
            transLoadSourceData.Commit();

            // Source data is loaded before the source models are unloaded; sheets and views are
            // created while they are unloaded and the models are reloaded afterwards.
            setup.CreateProjectSetupViewPlans();
            setup.UnloadSourceModels();

            using var transCreateSheets = new Transaction(targetDoc);
            transCreateSheets.Start("Creating new sheets");
            setup.CreateSheets();
            transCreateSheets.Commit();

            using var transCreateNewViews = new Transaction(targetDoc);
            transCreateNewViews.Start("Create new views");
            setup.CreateViews();
            transCreateNewViews.Commit();
            setup.ReloadSourceModels();

            using var transResetShowTitleProperties = new Transaction(targetDoc);
            transResetShowTitleProperties.Start("Reset Show Title Properties");
            setup.ResetShowTitleProperties();
            // Regenerate runs before Commit so the reset title properties are applied within the
            // same transaction.
            setup.TargetDoc.Regenerate();
            transResetShowTitleProperties.Commit();
        }
        catch (Exception e)
        {
            // Not marked complete, which the client would show as success; the setup buttons work
            // again.
            Toolbar.ProjectSetupStateBox.MarkFailed(e.Message);
            // The rethrow leaves Execute with the exception; the client already has its reply
            // because Ready was raised earlier.
            throw;
        }
        finally
        {
            // The timer stops on success and on failure, so no heartbeat follows a finished run.
            _heartbeat.Stop();
        }
        Toolbar.ProjectSetupStateBox.MarkComplete();
        // Blocks the Revit thread for 3000 ms so that pollers can see the complete state before
        // ResetState clears it.
        Thread.Sleep(3000);
        Toolbar.ProjectSetupStateBox.ResetState();
    }

    public string GetName() => RouteName;
    public ExternalEvent ExternalEventInstance { get; set; }
    public bool Ready { get; set; }
    public string Output { get; set; }
    public string ResourceId { get; set; }
    public string Input { get; set; }
}
