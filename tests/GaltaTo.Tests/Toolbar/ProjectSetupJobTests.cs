/*
 * Drives the project setup jobs through the client's GardeniaDataService over HTTP. Each test
 * instance builds a host model "H" with titleblock "TB Host", links the architect's model "A" into
 * it and opens the host. A setup is configured, the static state box is reset, the setup is
 * started and then WaitForComplete polls the state box. The tests then check the views,
 * dependents, viewports, sheets and titleblocks the setup made.
 */
using Autodesk.Revit.DB;
using GaltaTo.Shared.Models;
using GaltaTo.Toolbar.Models;

namespace GaltaTo.Tests.ToolbarJobs;

/// <summary>
/// The project setup screens' jobs, called over HTTP as the client calls them, on a host model
/// with the architect's model linked in.
/// </summary>
[Collection("Toolbar")]
public class ProjectSetupJobTests
{
    private readonly ToolbarHost _host;
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets fresh models and a fresh link.
    /// </summary>
    private readonly RevitModel _model = new(@"C:\Jobs\Host.rvt", "H", "TB Host");
    private readonly RevitModel _arch = new(@"C:\Jobs\Arch.rvt");
    private readonly RevitLinkInstance _link;

    public ProjectSetupJobTests(ToolbarHost host)
    {
        _host = host;
        _link = _model.Link(_arch);
        _host.Open(_model.Doc);
    }

    /// <summary>
    /// Describes the link as the client sends it, with element ids as strings.
    /// </summary>
    private LinkedModel ArchLink => new() { Name = "Arch.rvt", ElementId = _link.Id.ToString(), PathName = _arch.Doc.PathName };

    private SelectableViewSheet ArchSheet => new() { Name = "Floor Plans", SheetNumber = "A101", ElementId = _arch.Sheet.Id.ToString(), IsSelected = true };

    [Fact]
    public async Task Linked_models_offer_my_own_model_by_its_path_then_the_loaded_link()
    {
        var models = await _host.Data.RequestLinkedModels();

        // The own model comes first, under "INTERNAL" with the host's path, then the loaded link's
        // id with the architect's path.
        Assert.Equal(new[] { ("INTERNAL", _model.Doc.PathName), (_link.Id.ToString(), _arch.Doc.PathName) }, models.Select(m => (m.ElementId, m.PathName)));
    }

    [Fact]
    public async Task Link_setup_takes_the_link_titleblock_and_makes_dependent_source_views_dependents_of_one_trade_parent_per_plan_type()
    {
        // Another titleblock family of the host has a type named as the link's.
        _model.Doc.Add(new FamilySymbol(_model.Doc.Add(new Family("TB Other", BuiltInCategory.OST_TitleBlocks)), "TB A1 Sheet"));
        // Two dependents of the architect's Level 2 plan, cropped from x -40 to -10 and from 10 to
        // 40. They are placed on its sheet at x = x/20 + 3, which gives 1 and 3.5.
        foreach (var x in new[] { -40.0, 10.0 })
        {
            var dependent = (ViewPlan)_arch.Doc.GetElement(_arch.Upper.Duplicate(ViewDuplicateOption.AsDependent));
            dependent.CropBox = new BoundingBoxXYZ { Min = new XYZ(x, -10, 0), Max = new XYZ(x + 30, 10, 0) };
            dependent.CropBoxActive = true;
            Viewport.Create(_arch.Doc, _arch.Sheet.Id, dependent.Id, new XYZ(x / 20 + 3, 2, 0));
        }
        // Mechanical asks for a floor and a ceiling plan and Electrical for a floor plan only, so
        // three trade parents are expected, each with both dependents.
        var config = await _host.Data.ConfigureProjectSetupRequest(new ConfigureProjectSetup
        {
            SelectedTrades = new List<TradeSetting>
            {
                new() { Name = "Mechanical", Abbreviation = "M", FloorPlan = true, ReflectedCeilingPlan = true },
                new() { Name = "Electrical", Abbreviation = "E", FloorPlan = true },
            },
            SelectedSheets = new List<SelectableViewSheet> { ArchSheet },
            InternalModel = false,
            LinkedModel = ArchLink,
        });

        // Clears the static box so that WaitForComplete reads this setup's state.
        GaltaTo.Toolbar.Toolbar.ProjectSetupStateBox.ResetState();
        await _host.Data.StartProjectSetupRequest(config);
        await _host.WaitForComplete();

        // A parent is a plan that has dependents. Each one takes the trade name and the source
        // view name, "A Level 2", on Level 2.
        var parents = _model.All<ViewPlan>().Where(v => v.GetDependentViewIds().Count > 0);
        Assert.Equal(
            new[] { ("Mechanical A Level 2", ViewType.CeilingPlan, "Level 2", 2), ("Mechanical A Level 2", ViewType.FloorPlan, "Level 2", 2), ("Electrical A Level 2", ViewType.FloorPlan, "Level 2", 2) },
            parents.Select(p => (p.Name, p.ViewType, p.GenLevel.Name, p.GetDependentViewIds().Count)));
        var dependents = parents.SelectMany(p => p.GetDependentViewIds()).Select(id => (ViewPlan)_model.Doc.GetElement(id));
        // Dependents are numbered in the order of their crop boxes' x, -40 and then 10.
        Assert.Equal(
            new[] { ("Mechanical A Level 2 - Dependent 1", -40.0), ("Mechanical A Level 2 - Dependent 2", 10.0) },
            dependents.Take(2).Select(d => (d.Name, d.CropBox.Min.X)));
        // Every new dependent appears in exactly one viewport.
        Assert.All(dependents, d => Assert.Single(_model.All<Viewport>(), v => v.ViewId == d.Id));
        // The host's own sheet keeps "TB Host", and the two new sheets use the family "TB A1"
        // named after the link's titleblock, even though "TB Other" also has a type named "TB A1
        // Sheet".
        Assert.Equal(new[] { "TB Host", "TB A1", "TB A1" }, _model.All<FamilyInstance>().Select(i => i.Symbol.Family.Name));
    }

    [Fact]
    public async Task Setup_on_my_own_model_keeps_its_levels_and_site_plans_get_a_floor_plan_only()
    {
        var own = new RevitModel(@"C:\Jobs\Own.rvt");
        // The ceiling plan of Level 1 is renamed as a site plan, so it should yield a floor plan
        // only, still on Level 1.
        own.Ceiling.Name = "A Site";
        _host.Open(own.Doc);
        var config = await _host.Data.ConfigureProjectSetupRequest(new ConfigureProjectSetup
        {
            SelectedTrades = new List<TradeSetting> { new() { Name = "Electrical", Abbreviation = "E", FloorPlan = true, ReflectedCeilingPlan = true, HideReflectedCeilingPlanViewTitle = true } },
            SelectedSheets = new List<SelectableViewSheet> { new() { Name = "Floor Plans", SheetNumber = "A101", ElementId = own.Sheet.Id.ToString() } },
            InternalModel = true,
        });

        GaltaTo.Toolbar.Toolbar.ProjectSetupStateBox.ResetState();
        await _host.Data.StartProjectSetupRequest(config);
        await _host.WaitForComplete();

        // The new sheet's number is the source "A101" with the trade abbreviation in place of the
        // prefix.
        var sheet = Assert.Single(own.All<ViewSheet>(), s => s.SheetNumber == "E101");
        var placed = own.All<Viewport>().Where(v => v.SheetId == sheet.Id).Select(v => (Vp: v, View: (ViewPlan)own.Doc.GetElement(v.ViewId)))
            .Select(p => (p.View.ViewType, p.View.Name, p.View.GenLevel.Id, p.Vp.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(), own.Doc.GetElement(p.Vp.GetTypeId()).Name, p.View.CropBoxActive));
        // The site plan's source does not crop.
        Assert.Equal(
            new[]
            {
                (ViewType.CeilingPlan, "Electrical A Level 1", own.Level1.Id, "101", "GaltaTo - No Title", true),
                (ViewType.FloorPlan, "Electrical A Level 1", own.Level1.Id, "1", "Title w Line", true),
                (ViewType.FloorPlan, "Electrical A Site", own.Level1.Id, "2", "GaltaTo - No Title", false),
            },
            placed);
    }
}
