/*
 * Calls the view screens' jobs, and routes no screen uses, over HTTP through the client's service
 * or the host's raw GET helpers. Each test instance opens a fresh "A" model with its floor plan
 * active. The tests cover renaming, parent views with rotated or uncropped children, changing a
 * plan's level, the viewport offset helper, the extra routes, and two concurrent requests while
 * the Revit thread is busy.
 */
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Shared.Models;
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using GaltaTo.Shared.Models.ParentViews;
using GaltaTo.Shared.Models.RefactorNames;
using GaltaTo.Toolbar.Helpers;
using GaltaTo.Toolbar.Models;

namespace GaltaTo.Tests.ToolbarJobs;

/// <summary>
/// The view screens' jobs and the routes no screen calls, over HTTP as the client calls them.
/// </summary>
[Collection("Toolbar")]
public class ViewJobTests
{
    private readonly ToolbarHost _host;
    private readonly RevitModel _model = new(@"C:\Jobs\Arch.rvt");

    public ViewJobTests(ToolbarHost host)
    {
        _host = host;
        _host.Open(_model.Doc, _model.Plan);
    }

    [Fact]
    public async Task Refactor_data_lists_sheets_and_views_and_the_run_renames_what_was_asked()
    {
        // A French Revit names the title on sheet in French.
        _model.Plan.AddParameter("Titre sur la feuille", "MAIN PLAN", BuiltInParameter.VIEW_DESCRIPTION);

        var data = await _host.Data.RequestRefactorData();

        var items = new[]
        {
            data.RefactorableItems.Single(i => i.ItemType == RefactorType.SheetName),
            data.RefactorableItems.Single(i => i.ItemType == RefactorType.SheetNumber),
            data.RefactorableItems.Single(i => i.ItemType == RefactorType.ViewName && i.PropertyName == "A Level 1"),
            data.RefactorableItems.Single(i => i.ItemType == RefactorType.ViewTitleOnSheet),
        };
        // Hover texts pair each item with its counterpart: a sheet name with its number, a number
        // with its name, a title on sheet with its view name, and a view name with nothing.
        Assert.Equal(new[] { ("Floor Plans", "A101"), ("A101", "Floor Plans"), ("A Level 1", ""), ("MAIN PLAN", "A Level 1") }, items.Select(i => (i.PropertyName, i.HoverText)));
        var newValues = new[] { "Level Plans", "M101", "M Level 1", "KEY PLAN" };
        // New values are assigned in the same order as the items, so the check after the run lines
        // up one to one.
        for (var i = 0; i < items.Length; i++)
        {
            items[i].FutureValue = newValues[i];
        }

        var after = await _host.Data.RunRefactor(new RefactorRequest { RefactorItems = items.ToList() });

        Assert.Equal(newValues, new[] { _model.Sheet.Name, _model.Sheet.SheetNumber, _model.Plan.Name, _model.Plan.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString() });
        // The run returns the list read again after renaming, so the new sheet number is already
        // in it.
        Assert.Contains(after.RefactorableItems, i => i.ItemType == RefactorType.SheetNumber && i.PropertyName == "M101");
    }

    [Fact]
    public async Task Parent_view_turns_a_rotated_child_crop_again_on_its_new_view()
    {
        var east = ViewPlan.Create(_model.Doc, _model.FloorType.Id, _model.Level1.Id);
        east.Name = "A Level 1 East";
        east.Scale = 96;
        east.CropBox = new BoundingBoxXYZ { Min = new XYZ(30, -10, 0), Max = new XYZ(80, 30, 0) };
        east.CropBoxActive = true;
        // The handler finds a view's crop element by its ID_PARAM, as it is found here.
        var crop = new FilteredElementCollector(_model.Doc).WherePasses(new ElementParameterFilter(new FilterElementIdRule(
            new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)), new FilterNumericEquals(), east.Id))).First(e => e.Id != east.Id);
        // Turns the crop a quarter turn about the Z axis through the origin, which carries BasisX
        // onto BasisY.
        ElementTransformUtils.RotateElement(_model.Doc, crop.Id, Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
        var found = await _host.Data.GetAvailableChildSheets();

        var response = await _host.Data.RunCreateParentView(new CreateParentViewRequest
        {
            FirstItem = found.Items.Single(i => i.ViewName == "A Level 1"),
            AdditionalChildViews = found.Items.Where(i => i.ViewName == "A Level 1 East").ToList(),
        });

        Assert.True(response.Success);
        // RightDirection equal to BasisY shows that the quarter turn was applied again to the new
        // view.
        Assert.True(_model.All<ViewPlan>().Single(v => v.Name == "A Level 1 East").RightDirection.IsAlmostEqualTo(XYZ.BasisY));
    }

    [Fact]
    public async Task Parent_view_child_of_a_view_that_does_not_crop_does_not_crop()
    {
        var whole = ViewPlan.Create(_model.Doc, _model.FloorType.Id, _model.Level1.Id);
        whole.Name = "A Level 1 Whole";
        // Its crop box is set, but the view does not crop.
        whole.CropBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(30, 20, 0) };
        var found = await _host.Data.GetAvailableChildSheets();

        await _host.Data.RunCreateParentView(new CreateParentViewRequest
        {
            FirstItem = found.Items.Single(i => i.ViewName == "A Level 1"),
            AdditionalChildViews = found.Items.Where(i => i.ViewName == "A Level 1 Whole").ToList(),
        });

        // The first item keeps its crop on, and the uncropped child stays uncropped.
        Assert.Equal(new[] { true, false }, new[] { "A Level 1", "A Level 1 Whole" }.Select(n => _model.All<ViewPlan>().Single(v => v.Name == n).CropBoxActive));
    }

    [Fact]
    public async Task Change_associated_level_recreates_the_active_view_on_the_chosen_level_in_its_viewport()
    {
        _model.Doc.Add(new Element(BuiltInCategory.OST_TextNotes) { OwnerViewId = _model.Plan.Id });

        var data = await _host.Data.RequestChangeAssociatedLevelData();

        Assert.Equal(("A Level 1", _model.Plan.Id.ToString(), "Level 1"), (data.SelectedView.Name, data.SelectedView.ElementId, data.SelectedView.AssociatedLevel.Name));
        // Levels come back with their elevations in order, Level 1 at 0 and Level 2 at 12.
        Assert.Equal(new[] { ("Level 1", 0.0), ("Level 2", 12.0) }, data.AvailableLevels.Select(l => (l.Name, l.Elevation)));

        var response = await _host.Data.BeginChangeAssociatedLevel(new BeginChangeLevel
        {
            ViewElementId = data.SelectedView.ElementId,
            StartLevelElementId = data.SelectedView.AssociatedLevel.ElementId,
            TargetLevelElementId = data.AvailableLevels[1].ElementId,
        });

        Assert.True(response.Success);
        var moved = (ViewPlan)_host.App.ActiveUIDocument.ActiveView;
        Assert.Equal(("A Level 1", "Level 2", 96), (moved.Name, moved.GenLevel.Name, moved.Scale));
        // The old plan is renamed "A Level 1 __<Level 1 id>", with a space before the underscores,
        // unlike the toggle's rename.
        Assert.Equal($"A Level 1 __{_model.Level1.Id}", _model.Plan.Name);
        Assert.Equal(moved.Id, _model.PlanViewport.ViewId);
        Assert.Single(_model.All<Element>(), e => e.OwnerViewId == moved.Id);
    }

    [Fact]
    public void Viewport_offset_gives_the_centre_that_brings_a_widened_viewport_back_over_its_old_sheet_box()
    {
        // The helper must be made before the change so that it holds the old sheet box.
        var offset = new ViewportOffsetHelper(_model.Doc, _model.PlanViewport);
        _model.PlanViewport.LabelLineLength += 1;
        offset.SetNewViewport(_model.Doc, _model.PlanViewport);

        var center = offset.GetNewCenter();

        // The viewport sat at (1.2, 0.9). Widening its label by 1 moves the centre back by half of
        // that: 1.2 - 0.5 = 0.7, while Y stays 0.9.
        Assert.Equal((0.7, 0.9), (Math.Round(center.X, 9), Math.Round(center.Y, 9)));
    }

    [Fact]
    public async Task Routes_no_screen_calls_answer_and_an_unknown_route_says_so()
    {
        var arch = new RevitModel(@"C:\Jobs\Link.rvt", "L");
        var link = _model.Link(arch);

        // The echo route lists all three plans in the open document, with the active plan first.
        var plans = await _host.Get<List<GardeniaViewPlan>>("/EchoEventHandler");
        // With a link id the route lists that link's sheets; without one it lists the open
        // document's own sheets.
        var linkSheets = await _host.Get<List<SelectableViewSheet>>("/LoadLinkedModelSheetsEventHandler/" + link.Id);
        var ownSheets = await _host.Get<List<SelectableViewSheet>>("/LoadLinkedModelSheetsEventHandler");
        var heartbeat = await _host.GetString("/GetLastHeartbeat");
        var state = await _host.GetString("/ProjectSetupStateBox");

        Assert.Equal(new[] { "A Level 1", "A Level 1 RCP", "A Level 2" }, plans.Select(p => p.Name));
        Assert.Equal(_model.Plan.Id.ToString(), plans[0].ElementId);
        Assert.Equal(new[] { "L101" }, linkSheets.Select(s => s.SheetNumber));
        Assert.Equal(new[] { "A101" }, ownSheets.Select(s => s.SheetNumber));
        Assert.Equal(heartbeat, state);
        Assert.False(JsonSerializer.Deserialize<ProjectSetupStateBox>(state).InProgress);
        // GetStringAsync throws on a non-success status, so an unknown route answers with a
        // success status and this text.
        Assert.Equal("Event not found", await _host.GetString("/NoSuchEventHandler"));
    }

    [Fact]
    public async Task Two_requests_on_one_route_at_once_both_get_the_answer()
    {
        using var revitBusy = new ManualResetEventSlim();
        // Raised first, it occupies the single Revit thread, so both requests queue behind it.
        ExternalEvent.Create(new WaitingHandler(revitBusy)).Raise();
        var requests = Enumerable.Range(0, 2).Select(_ => _host.Get<List<GardeniaViewPlan>>("/EchoEventHandler")).ToList();
        // The delay gives both requests time to arrive while the thread is still busy.
        await Task.Delay(200);

        revitBusy.Set();

        // Both must get all three plans, not just the first request on the route.
        Assert.All(await Task.WhenAll(requests), plans => Assert.Equal(3, plans.Count));
    }

    /// <summary>
    /// Keeps the Revit thread busy until released.
    /// </summary>
    private class WaitingHandler(ManualResetEventSlim release) : IExternalEventHandler
    {
        /// <summary>
        /// Blocks the Revit thread until the test sets the event.
        /// </summary>
        public void Execute(UIApplication app) => release.Wait();

        public string GetName() => "Waiting";
    }
}
