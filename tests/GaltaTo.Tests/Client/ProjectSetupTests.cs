/*
 * Tests of the project setup screen, which makes trade sheets in the host from a sheet of a linked
 * model. A trade setting set is saved through Data, and a host with its links and view templates
 * is opened in the shared ToolbarHost. The first test runs setup end to end and checks the sheets,
 * viewports, views, templates, crops and rotations it produces. The second checks that shift-click
 * anchors left on another model or set don't shrink a select-all.
 */
using Autodesk.Revit.DB;
using Bunit;
using GaltaTo.Shared.Models;
using GaltaTo.Tests.ToolbarJobs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using AddIn = GaltaTo.Toolbar.Toolbar;
using Screen = GaltaTo.Client.Components.ProjectSetup.Main;

namespace GaltaTo.Tests.Client;

[Collection("Toolbar")]
public class ProjectSetupTests : ScreenTest
{
    public ProjectSetupTests(ToolbarHost host) : base(host)
    {
    }

    /// <summary>
    /// The filter keeps elements whose ID_PARAM equals the view's id, and First skips the view
    /// itself, leaving the element whose rotation turns the plan's crop.
    /// </summary>
    private static Element CropRegionOf(View view) => new FilteredElementCollector(view.Document).WherePasses(new ElementParameterFilter(new FilterElementIdRule(
        new ParameterValueProvider(new ElementId(BuiltInParameter.ID_PARAM)), new FilterNumericEquals(), view.Id))).First(e => e.Id != view.Id);

    [Fact]
    public async Task Makes_a_sheet_per_chosen_trade_from_the_architects_sheet_and_goes_to_the_status_page()
    {
        // The Mechanical trade asks for floor and ceiling plans, with the floor plans under the
        // "Mech Plan" template and the ceiling view titles hidden; Structural asks for structural
        // plans only.
        Data.SaveTradeSettingSet(new TradeSettingSet
        {
            Name = "Office",
            TradeSettings = new List<TradeSetting>
            {
                new() { Name = "Mechanical", Abbreviation = "M", FloorPlan = true, FloorPlanViewTemplate = "Mech Plan", ReflectedCeilingPlan = true, HideReflectedCeilingPlanViewTitle = true },
                new() { Name = "Structural", Abbreviation = "S", StructuralPlan = true },
            },
        });
        var host = new RevitModel(@"C:\Jobs\Host.rvt", "H", "TB Host");
        var arch = new RevitModel(@"C:\Jobs\Arch.rvt");
        var link = host.Link(arch);
        // The template is matched by its name, "Mech Plan", and gives scale 48.
        var mechTemplate = host.Plan.CreateViewTemplate();
        mechTemplate.Name = "Mech Plan";
        mechTemplate.Scale = 48;
        // The source ceiling plan is cropped and turned a quarter turn.
        arch.Ceiling.CropBoxActive = true;
        ElementTransformUtils.RotateElement(arch.Doc, CropRegionOf(arch.Ceiling).Id, Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
        Host.Open(host.Doc, host.Plan);
        AddIn.ProjectSetupStateBox.ResetState();

        // The architect's model is chosen for its name; its sheet and both trades are picked.
        var screen = Ctx.Render<Screen>();
        // Three rows are the one architect sheet plus the Office set's two trades.
        screen.WaitForAssertion(() => Assert.Equal(3, screen.FindAll("tr.cursor-pointer").Count));
        Click(screen, () => screen.FindAll("tr.cursor-pointer").Single(r => r.TextContent.Contains("A101")));
        Click(screen, () => screen.FindAll("tr.cursor-pointer").Single(r => r.TextContent.Contains("Mechanical")));
        // Ctrl-click adds Structural to Mechanical rather than replacing it, giving one sheet per
        // trade.
        screen.InvokeAsync(() => screen.FindAll("tr.cursor-pointer").Single(r => r.TextContent.Contains("Structural")).Click(new MouseEventArgs { CtrlKey = true })).GetAwaiter().GetResult();
        Assert.Contains("Creating 2 Sheets", screen.Markup);
        ClickButton(screen, "Run Project Setup");

        screen.WaitForAssertion(() => Assert.EndsWith("/Status", Ctx.Services.GetRequiredService<NavigationManager>().Uri));
        var state = await Host.WaitForComplete();
        // Done means 100 percent, with the project name set to the host's path.
        Assert.Equal((100, host.Doc.PathName), (state.PercentComplete, state.ProjectName));
        var sheets = host.All<ViewSheet>().Where(s => s.Id != host.Sheet.Id).ToList();
        // A101 appears as M101 and S101, each named after its trade.
        Assert.Equal(new[] { ("M101", "Mechanical Floor Plans"), ("S101", "Structural Floor Plans") }, sheets.Select(s => (s.SheetNumber, s.Name)));
        Assert.All(sheets, s => Assert.Contains(host.All<FamilyInstance>(), t => t.OwnerViewId == s.Id && t.Symbol.Name == "TB A1 Sheet"));

        // Each source plan gets the trade's plans on the source plan's level, where its viewport stood.
        var placed = host.All<Viewport>().Where(v => v.SheetId == sheets[0].Id || v.SheetId == sheets[1].Id)
            .Select(v => (Vp: v, View: (ViewPlan)host.Doc.GetElement(v.ViewId))).ToList();
        // Each source plan gives Mechanical a ceiling and a floor plan and gives Structural an
        // engineering plan, all named after their trade and the source view. The ceiling viewports
        // are numbered 101 and 102 and use the no-title type.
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
                ((ViewSheet)host.Doc.GetElement(p.Vp.SheetId)).SheetNumber,
                p.View.ViewType,
                p.View.Name,
                p.Vp.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(),
                host.Doc.GetElement(p.Vp.GetTypeId()).Name)));
        Assert.All(placed, p => Assert.Equal(host.Level1.Id, p.View.GenLevel.Id));

        // placed[1] is the Mechanical floor plan made from A Level 1.
        var floor = placed[1];
        // It stands at the centre 1.2, 0.9, takes the template's scale 48, and keeps the source
        // crop from -20, -10 to 40, 30.
        Assert.Equal((1.2, 0.9), (floor.Vp.GetBoxCenter().X, floor.Vp.GetBoxCenter().Y));
        Assert.Equal((mechTemplate.Id, 48), (floor.View.ViewTemplateId, floor.View.Scale));
        Assert.Equal((-20.0, -10.0, 40.0, 30.0), (floor.View.CropBox.Min.X, floor.View.CropBox.Min.Y, floor.View.CropBox.Max.X, floor.View.CropBox.Max.Y));
        // The Structural plan from A Level 1 keeps scale 96, as its trade names no template.
        Assert.Equal(96, placed[4].View.Scale);
        // Only views made from the rotated ceiling plan (indexes 2, 3 and 5) have their right
        // direction along Y.
        Assert.Equal(new[] { false, false, true, true, false, true }, placed.Select(p => p.View.RightDirection.IsAlmostEqualTo(XYZ.BasisY)));
        Assert.True(RevitLinkType.IsLoaded(host.Doc, link.GetTypeId()));
    }

    [Fact]
    public void Shift_click_after_choosing_another_model_or_set_keeps_the_selection()
    {
        // Office has one trade and Site has two, so picking all of Site must give two sheets.
        Data.SaveTradeSettingSet(new TradeSettingSet { Name = "Office", TradeSettings = new List<TradeSetting> { new() { Name = "Mechanical", Abbreviation = "M" } } });
        Data.SaveTradeSettingSet(new TradeSettingSet { Name = "Site", TradeSettings = new List<TradeSetting> { new() { Name = "Civil", Abbreviation = "C" }, new() { Name = "Electrical", Abbreviation = "E" } } });
        var host = new RevitModel(@"C:\Jobs\ShiftSetup.rvt", "H", "TB Host");
        host.Link(new RevitModel(@"C:\Jobs\Arch.rvt"));
        host.Link(new RevitModel(@"C:\Jobs\Struct.rvt", "S"));
        Host.Open(host.Doc, host.Plan);

        var screen = Ctx.Render<Screen>();
        // The two rows are Arch's A101 sheet and Office's Mechanical trade.
        screen.WaitForAssertion(() => Assert.Equal(2, screen.FindAll("tr.cursor-pointer").Count));
        // These clicks leave anchors on rows of Arch and Office before both selects are switched
        // to Struct.rvt and Site.
        Click(screen, () => screen.FindAll("tr.cursor-pointer").Single(r => r.TextContent.Contains("A101")));
        Click(screen, () => screen.FindAll("tr.cursor-pointer").Single(r => r.TextContent.Contains("Mechanical")));
        Open(screen.FindComponent<MudSelect<LinkedModel>>());
        Click(Popovers, () => Popovers.FindAll(".mud-list-item").Single(o => o.TextContent == "Struct.rvt"));
        Open(screen.FindComponent<MudSelect<TradeSettingSet>>());
        Click(Popovers, () => Popovers.FindAll(".mud-list-item").Single(o => o.TextContent == "Site"));

        // The anchors are rows of the other model and set; select-all sets no new one.
        screen.InvokeAsync(() => screen.FindAll("thead input")[0].Change(true)).GetAwaiter().GetResult();
        screen.InvokeAsync(() => screen.FindAll("tr.cursor-pointer")[0].Click(new MouseEventArgs { ShiftKey = true })).GetAwaiter().GetResult();
        screen.InvokeAsync(() => screen.FindAll("thead input")[1].Change(true)).GetAwaiter().GetResult();
        screen.InvokeAsync(() => screen.FindAll("tr.cursor-pointer").Last().Click(new MouseEventArgs { ShiftKey = true })).GetAwaiter().GetResult();

        // Two sheets means both Site trades stayed selected after the shift-clicks.
        Assert.Contains("Creating 2 Sheets", screen.Markup);
    }
}
