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
    private readonly RevitModel _model = new(@"C:\Jobs\Host.rvt", "H", "TB Host");
    private readonly RevitModel _arch = new(@"C:\Jobs\Arch.rvt");
    private readonly RevitLinkInstance _link;
    private readonly RevitLinkInstance _unloaded;

    public ProjectSetupJobTests(ToolbarHost host)
    {
        _host = host;
        _link = _model.Link(_arch);
        _unloaded = _model.Link(new RevitModel(@"C:\Jobs\Old.rvt", "X", "TB Old"), loaded: false);
        _host.Open(_model.Doc);
    }

    private LinkedModel ArchLink => new() { Name = "Arch.rvt", ElementId = _link.Id.ToString(), PathName = _arch.Doc.PathName };

    private static Element CropRegionOf(View view) => new FilteredElementCollector(view.Document).WherePasses(new ElementParameterFilter(new FilterElementIdRule(
        new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)), new FilterNumericEquals(), view.Id))).First(e => e.Id != view.Id);

    private SelectableViewSheet ArchSheet => new() { Name = "Floor Plans", SheetNumber = "A101", ElementId = _arch.Sheet.Id.ToString(), IsSelected = true };

    [Fact]
    public async Task Linked_models_list_my_model_first_then_each_loaded_link_with_its_sheets()
    {
        var models = await _host.Data.RequestLinkedModels();

        Assert.Equal(new[] { "< Use My Model >", "Arch.rvt" }, models.Select(m => m.Name));
        Assert.Equal(new[] { "INTERNAL", _link.Id.ToString() }, models.Select(m => m.ElementId));
        Assert.Equal(_arch.Doc.PathName, models[1].PathName);
        Assert.Equal(new[] { "H101" }, models[0].Sheets.Select(s => s.SheetNumber));
        var sheet = Assert.Single(models[1].Sheets);
        Assert.Equal(("Floor Plans", "A101", _arch.Sheet.Id.ToString()), (sheet.Name, sheet.SheetNumber, sheet.ElementId));
    }

    [Fact]
    public async Task Configured_setup_makes_a_sheet_per_selected_sheet_and_trade_with_its_plans()
    {
        var mechTemplate = _model.Plan.CreateViewTemplate();
        mechTemplate.Name = "Mech Plan";
        mechTemplate.Scale = 48;
        // The source ceiling plan is cropped and turned a quarter turn.
        _arch.Ceiling.CropBoxActive = true;
        ElementTransformUtils.RotateElement(_arch.Doc, CropRegionOf(_arch.Ceiling).Id, Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
        var request = new ConfigureProjectSetup
        {
            SelectedTrades = new List<TradeSetting>
            {
                new() { Name = "Mechanical", Abbreviation = "M", FloorPlan = true, FloorPlanViewTemplate = "Mech Plan", ReflectedCeilingPlan = true, HideReflectedCeilingPlanViewTitle = true },
                new() { Name = "Structural", Abbreviation = "S", StructuralPlan = true },
            },
            SelectedSheets = new List<SelectableViewSheet> { ArchSheet },
            InternalModel = false,
            LinkedModel = ArchLink,
        };

        var config = await _host.Data.ConfigureProjectSetupRequest(request);

        Assert.Equal((_arch.Doc.PathName, _model.Doc.PathName), (config.SourceRevitFile, config.TargetRevitFile));
        Assert.Equal(new[] { _link.GetTypeId().ToString() }, config.LoadedRevitLinkTypes);
        Assert.Equal(new[] { ("Mechanical", "A101"), ("Structural", "A101") }, config.ConfigurationSheets.Select(c => (c.TradeName, c.SourceViewSheetNumber)));

        GaltaTo.Toolbar.Toolbar.ProjectSetupStateBox.ResetState();
        await _host.Data.StartProjectSetupRequest(config);
        var state = await _host.WaitForComplete();

        Assert.Equal((100, _model.Doc.PathName), (state.PercentComplete, state.ProjectName));
        var sheets = _model.All<ViewSheet>().Where(s => s.Id != _model.Sheet.Id).ToList();
        Assert.Equal(new[] { ("M101", "Mechanical Floor Plans"), ("S101", "Structural Floor Plans") }, sheets.Select(s => (s.SheetNumber, s.Name)));
        Assert.All(sheets, s => Assert.Contains(_model.All<FamilyInstance>(), t => t.OwnerViewId == s.Id && t.Symbol.Name == "TB A1 Sheet"));

        // Each source plan gets the trade's plans on the source plan's level, where its viewport stood.
        var placed = _model.All<Viewport>().Where(v => v.SheetId == sheets[0].Id || v.SheetId == sheets[1].Id)
            .Select(v => (Vp: v, View: (ViewPlan)_model.Doc.GetElement(v.ViewId))).ToList();
        Assert.Equal(
            new[]
            {
                ("M101", ViewType.CeilingPlan, "Mechanical A Level 1", "101", "GaltaTo - No Title"),
                ("M101", ViewType.FloorPlan, "Mechanical A Level 1", "1", "Title w Line (Imported)"),
                ("M101", ViewType.CeilingPlan, "Mechanical A Level 1 RCP", "102", "GaltaTo - No Title"),
                ("M101", ViewType.FloorPlan, "Mechanical A Level 1 RCP", "2", "Title w Line (Imported)"),
                ("S101", ViewType.EngineeringPlan, "Structural A Level 1", "1", "Title w Line (Imported)"),
                ("S101", ViewType.EngineeringPlan, "Structural A Level 1 RCP", "2", "Title w Line (Imported)"),
            },
            placed.Select(p => (
                ((ViewSheet)_model.Doc.GetElement(p.Vp.SheetId)).SheetNumber,
                p.View.ViewType,
                p.View.Name,
                p.Vp.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(),
                _model.Doc.GetElement(p.Vp.GetTypeId()).Name)));
        Assert.All(placed, p => Assert.Equal(_model.Level1.Id, p.View.GenLevel.Id));

        var floor = placed[1];
        Assert.Equal((1.2, 0.9), (floor.Vp.GetBoxCenter().X, floor.Vp.GetBoxCenter().Y));
        Assert.Equal((mechTemplate.Id, 48), (floor.View.ViewTemplateId, floor.View.Scale));
        Assert.Equal((-20.0, -10.0, 40.0, 30.0), (floor.View.CropBox.Min.X, floor.View.CropBox.Min.Y, floor.View.CropBox.Max.X, floor.View.CropBox.Max.Y));
        Assert.Equal(96, placed[4].View.Scale);
        Assert.Equal(new[] { false, false, true, true, false, true }, placed.Select(p => p.View.RightDirection.IsAlmostEqualTo(XYZ.BasisY)));

        // The link is loaded again afterwards; the link that was unloaded before stays so.
        Assert.True(RevitLinkType.IsLoaded(_model.Doc, _link.GetTypeId()));
        Assert.False(RevitLinkType.IsLoaded(_model.Doc, _unloaded.GetTypeId()));
    }

    [Fact]
    public async Task Dependent_source_views_become_dependents_of_one_trade_parent_plan_per_trade_and_plan_type()
    {
        foreach (var x in new[] { -40.0, 10.0 })
        {
            var dependent = (ViewPlan)_arch.Doc.GetElement(_arch.Upper.Duplicate(ViewDuplicateOption.AsDependent));
            dependent.CropBox = new BoundingBoxXYZ { Min = new XYZ(x, -10, 0), Max = new XYZ(x + 30, 10, 0) };
            dependent.CropBoxActive = true;
            Viewport.Create(_arch.Doc, _arch.Sheet.Id, dependent.Id, new XYZ(x / 20 + 3, 2, 0));
        }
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

        GaltaTo.Toolbar.Toolbar.ProjectSetupStateBox.ResetState();
        await _host.Data.StartProjectSetupRequest(config);
        await _host.WaitForComplete();

        var parents = _model.All<ViewPlan>().Where(v => v.GetDependentViewIds().Count > 0);
        Assert.Equal(
            new[] { ("Mechanical A Level 2", ViewType.CeilingPlan, "Level 2", 2), ("Mechanical A Level 2", ViewType.FloorPlan, "Level 2", 2), ("Electrical A Level 2", ViewType.FloorPlan, "Level 2", 2) },
            parents.Select(p => (p.Name, p.ViewType, p.GenLevel.Name, p.GetDependentViewIds().Count)));
        var dependents = parents.SelectMany(p => p.GetDependentViewIds()).Select(id => (ViewPlan)_model.Doc.GetElement(id));
        Assert.Equal(
            new[] { ("Mechanical A Level 2 - Dependent 1", -40.0), ("Mechanical A Level 2 - Dependent 2", 10.0) },
            dependents.Take(2).Select(d => (d.Name, d.CropBox.Min.X)));
        Assert.All(dependents, d => Assert.Single(_model.All<Viewport>(), v => v.ViewId == d.Id));
    }

    [Fact]
    public async Task Setup_on_my_own_model_keeps_its_levels_and_site_plans_get_a_floor_plan_only()
    {
        var own = new RevitModel(@"C:\Jobs\Own.rvt");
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

        var sheet = Assert.Single(own.All<ViewSheet>(), s => s.SheetNumber == "E101");
        var placed = own.All<Viewport>().Where(v => v.SheetId == sheet.Id).Select(v => (Vp: v, View: (ViewPlan)own.Doc.GetElement(v.ViewId)))
            .Select(p => (p.View.ViewType, p.View.Name, p.View.GenLevel.Id, p.Vp.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(), own.Doc.GetElement(p.Vp.GetTypeId()).Name));
        Assert.Equal(
            new[]
            {
                (ViewType.CeilingPlan, "Electrical A Level 1", own.Level1.Id, "101", "GaltaTo - No Title"),
                (ViewType.FloorPlan, "Electrical A Level 1", own.Level1.Id, "1", "Title w Line"),
                (ViewType.FloorPlan, "Electrical A Site", own.Level1.Id, "2", "GaltaTo - No Title"),
            },
            placed);
    }

    [Fact]
    public async Task Copy_from_linked_model_recreates_the_selected_sheets_of_the_link()
    {
        GaltaTo.Toolbar.Toolbar.ProjectSetupStateBox.ResetState();
        var response = await _host.Data.BeginCopyFromLinkedModelRequest(
            new BeginCopyFromLinkedModel { LinkedModel = ArchLink, SelectedSheets = new List<SelectableViewSheet> { ArchSheet } });

        Assert.True(response.Success);
        await _host.WaitForComplete();
        var sheet = Assert.Single(_model.All<ViewSheet>(), s => s.SheetNumber == "A101");
        Assert.Equal("Floor Plans", sheet.Name);
        Assert.Contains(_model.All<FamilyInstance>(), t => t.OwnerViewId == sheet.Id && t.Symbol.Family.Name == "TB A1");
        var placed = _model.All<Viewport>().Where(v => v.SheetId == sheet.Id)
            .Select(v => (View: (ViewPlan)_model.Doc.GetElement(v.ViewId), Number: v.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(), Center: v.GetBoxCenter()))
            .Select(p => (p.View.ViewType, p.View.Name, p.View.GenLevel.Name, p.Number, p.Center.X)).ToList();
        Assert.Equal(new[] { (ViewType.FloorPlan, "A Level 1", "Level 1", "1", 1.2), (ViewType.CeilingPlan, "A Level 1 RCP", "Level 1", "2", 2.4) }, placed);
        Assert.True(RevitLinkType.IsLoaded(_model.Doc, _link.GetTypeId()));
    }
}
