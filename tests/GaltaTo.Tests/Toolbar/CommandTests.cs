/*
 * Runs ribbon commands and button availability rules directly against the shared ToolbarHost's
 * UIApplication, with RevitModel building each document. The commands under test toggle a plan's
 * type, create a legacy parent view, import titleblocks from links and start the client process.
 * The availability test changes the static licence claims, the setup state box and the active
 * view, and restores them in finally. The tests share the add-in's static state through the
 * "Toolbar" collection, so they run one at a time.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Licensing;
using GaltaTo.Toolbar.Components.ChangeAssociatedLevel.Buttons;
using GaltaTo.Toolbar.Components.CopyFromLinkedModel.Buttons;
using GaltaTo.Toolbar.Components.CreateParentView.Buttons;
using GaltaTo.Toolbar.Components.ImportTitleblocks.Buttons;
using GaltaTo.Toolbar.Components.ProjectSetup.Buttons;
using GaltaTo.Toolbar.Components.RefactorNames.Buttons;
using GaltaTo.Toolbar.Components.ToggleViewPlanType.Buttons;
using AddIn = GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Tests.ToolbarJobs;

/// <summary>
/// Ribbon commands that work in the model themselves, and the rules that enable the buttons.
/// </summary>
[Collection("Toolbar")]
public class CommandTests
{
    private readonly ToolbarHost _host;

    public CommandTests(ToolbarHost host)
    {
        _host = host;
    }

    /// <summary>
    /// Passes an empty element set and throws the message away; tests that check the message call
    /// Execute themselves.
    /// </summary>
    private Result Run(IExternalCommand command)
    {
        string message = null;
        return command.Execute(new ExternalCommandData(_host.App), ref message, new ElementSet());
    }

    [Fact]
    public void Toggle_view_plan_type_puts_the_other_plan_type_in_the_viewport_and_toggles_back()
    {
        var model = new RevitModel(@"C:\Jobs\Arch.rvt");
        model.Doc.Add(new Element(BuiltInCategory.OST_TextNotes) { OwnerViewId = model.Plan.Id });
        _host.Open(model.Doc, model.Plan);

        Assert.Equal(Result.Succeeded, Run(new ToggleViewPlanTypeCommand()));

        var ceiling = (ViewPlan)_host.App.ActiveUIDocument.ActiveView;
        Assert.Equal((ViewType.CeilingPlan, "A Level 1", "Level 1", 96), (ceiling.ViewType, ceiling.Name, ceiling.GenLevel.Name, ceiling.Scale));
        Assert.Equal($"A Level 1__{ceiling.Id}", model.Plan.Name);
        Assert.Equal(ceiling.Id, model.PlanViewport.ViewId);
        Assert.Single(model.All<Element>(), e => e.OwnerViewId == ceiling.Id);

        Assert.Equal(Result.Succeeded, Run(new ToggleViewPlanTypeCommand()));

        Assert.Equal(model.Plan.Id, _host.App.ActiveUIDocument.ActiveView.Id);
        Assert.Equal(("A Level 1", $"A Level 1__{model.Plan.Id}"), (model.Plan.Name, ceiling.Name));
        Assert.Equal(model.Plan.Id, model.PlanViewport.ViewId);
        // Two ceiling plans: the model's own "A Level 1 RCP" and the one from the first toggle.
        // This shows the way back made no further view.
        Assert.Equal(2, model.All<ViewPlan>().Count(v => v.ViewType == ViewType.CeilingPlan));
    }

    [Fact]
    public void Toggle_view_plan_type_leaves_the_crop_off_on_the_new_view_of_an_uncropped_plan()
    {
        var model = new RevitModel(@"C:\Jobs\Arch.rvt");
        // With the crop off on the source, the new view must not crop either.
        model.Plan.CropBoxActive = false;
        _host.Open(model.Doc, model.Plan);

        Assert.Equal(Result.Succeeded, Run(new ToggleViewPlanTypeCommand()));

        var ceiling = _host.App.ActiveUIDocument.ActiveView;
        Assert.Equal((ViewType.CeilingPlan, false), (ceiling.ViewType, ceiling.CropBoxActive));
    }

    [Fact]
    public void Legacy_parent_view_refuses_no_selection_a_non_plan_and_a_second_run_on_the_same_plan()
    {
        var model = new RevitModel(@"C:\Jobs\Arch.rvt");
        _host.Open(model.Doc, model.Plan);
        // Four runs: no selection, the plan with a sheet, the plan alone, and the plan again.
        // ToList runs them once, in order, before the assertions; the lazy Select alone would
        // re-run the commands each time it is enumerated.
        var runs = new[] { new ElementId[0], new[] { model.Plan.Id, model.Sheet.Id }, new[] { model.Plan.Id }, new[] { model.Plan.Id } }.Select(ids =>
        {
            _host.App.ActiveUIDocument.Selection.SetElementIds(ids);
            string message = null;
            return (Result: new CreateParentViewCommandLegacy().Execute(new ExternalCommandData(_host.App), ref message, new ElementSet()), Message: message);
        }).ToList();

        Assert.Equal(new[] { Result.Failed, Result.Failed, Result.Succeeded, Result.Failed }, runs.Select(r => r.Result));
        Assert.All(runs.Where(r => r.Result == Result.Failed), r => Assert.NotEmpty(r.Message));
        // The one success leaves a single "A Level 1 - Parent", and the sheet's viewport now shows
        // a view named "A Level 1 - Child".
        Assert.Single(model.All<ViewPlan>(), v => v.Name == "A Level 1 - Parent");
        Assert.Equal("A Level 1 - Child", model.Doc.GetElement(model.PlanViewport.ViewId).Name);
    }

    [Fact]
    public void Import_titleblocks_loads_the_titleblock_families_of_the_loaded_links()
    {
        // A host with "TB Host", a loaded link with "TB Arch" and an unloaded link with "TB Old".
        // Only the loaded link's family is added, after the host's own.
        var model = new RevitModel(@"C:\Jobs\Host.rvt", "H", "TB Host");
        model.Link(new RevitModel(@"C:\Jobs\Arch.rvt", "A", "TB Arch"));
        model.Link(new RevitModel(@"C:\Jobs\Old.rvt", "X", "TB Old"), loaded: false);
        _host.Open(model.Doc);

        Assert.Equal(Result.Succeeded, Run(new ImportTitleblocksCommand()));

        Assert.Equal(new[] { "TB Host", "TB Arch" }, model.All<Family>().Select(f => f.Name));
        Assert.Contains(model.All<FamilySymbol>(), s => s.Name == "TB Arch Sheet" && s.Family.Name == "TB Arch");
    }

    [Fact]
    public void Window_commands_start_the_client_with_the_server_port_and_their_screen()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var client = Path.Combine(folder, "GaltaTo.Client.exe");
        // A shell script named as the client executable, which writes the arguments it gets to
        // args.txt beside it. The mode bits make it runnable.
        File.WriteAllText(client, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
        File.SetUnixFileMode(client, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var installPath = AddIn.AppFilePath;
        try
        {
            // AppFilePath is static, so it is pointed at the script's folder only for this test
            // and put back in finally.
            AddIn.AppFilePath = folder;

            Assert.Equal(Result.Succeeded, Run(new RefactorNamesCommand()));

            Assert.True(AddIn.ClientProcess.WaitForExit(10000));
            // The expected arguments are the Watson port, then the screen name.
            Assert.Equal($"{AddIn.WatsonPort} RefactorNames", File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());
        }
        finally
        {
            AddIn.AppFilePath = installPath;
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task Buttons_need_their_licence_claim_a_document_no_running_setup_and_for_view_tools_a_plan()
    {
        var model = new RevitModel(@"C:\Jobs\Host.rvt", "H");
        model.Link(new RevitModel(@"C:\Jobs\Arch.rvt"));
        // The order of the buttons matches the names below. The Import Titleblocks button is
        // licensed by the claim "Copy Titleblocks".
        IExternalCommandAvailability[] buttons =
        {
            new ChangeAssociatedLevelAvailability(), new CopyFromLinkedModelAvailability(), new CreateParentViewAvailability(),
            new ImportTitleblocksAvailability(), new ProjectSetupAvailability(), new RefactorNamesAvailability(), new ToggleViewPlanTypeAvailability(),
        };
        var names = new[] { "Change Associated Level", "Copy From Linked Model", "Create Parent View", "Copy Titleblocks", "Project Setup", "Refactor Names", "Toggle View Plan Type" };
        bool[] Available() => buttons.Select(b => b.IsCommandAvailable(_host.App, new CategorySet())).ToArray();
        // Kept so the shared licence claims can be restored whatever the outcome.
        var claims = AddIn.LicenseService.AuthorizedComponents;
        // A setup still finishing on the Revit thread would reset the state box under this test.
        await _host.GetString("/GetLastHeartbeat");
        try
        {
            _host.Open(model.Doc, model.Plan);
            // With every claim unauthorised, every button is off even with a plan open.
            AddIn.LicenseService.AuthorizedComponents = names.Select(n => new AuthorizedComponent { ComponentName = n, Authorized = false }).ToList();
            Assert.All(Available(), Assert.False);

            AddIn.LicenseService.AuthorizedComponents = names.Select(n => new AuthorizedComponent { ComponentName = n, Authorized = true }).ToList();
            Assert.All(Available(), Assert.True);

            // A setup running for this document turns off Copy From Linked Model, Project Setup
            // and Refactor Names, while the other four stay on.
            AddIn.ProjectSetupStateBox.Start(model.Doc.PathName);
            Assert.Equal(new[] { true, false, true, true, false, false, true }, Available());
            AddIn.ProjectSetupStateBox.ResetState();

            _host.Open(model.Doc, model.Sheet);
            // On a sheet, the view tools, Change Associated Level and Toggle View Plan Type, are
            // off, because they need a plan.
            Assert.Equal(new[] { false, true, true, true, true, true, false }, Available());

            // With no active document, every button is off.
            _host.Open(null);
            Assert.All(Available(), Assert.False);
        }
        finally
        {
            AddIn.LicenseService.AuthorizedComponents = claims;
            AddIn.ProjectSetupStateBox.ResetState();
        }
    }
}
