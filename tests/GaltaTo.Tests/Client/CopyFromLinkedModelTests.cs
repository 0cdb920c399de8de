/*
 * Tests of the copy-from-linked-model screen and its request, each built on a host RevitModel with
 * linked models and opened in the shared ToolbarHost. Most tests render the screen with bUnit,
 * pick a link and its sheets, and read the result back from the host document once Host reports
 * the Revit-side job complete. One test skips the screen and sends the request through Data, then
 * checks the state the host returns and that the heartbeat stops. Other tests cover the
 * shift-click anchor and a model with no links.
 */
using Bunit;
using GaltaTo.Shared.Models;
using GaltaTo.Tests.ToolbarJobs;
using GaltaTo.Toolbar.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Autodesk.Revit.DB;
using Screen = GaltaTo.Client.Components.CopyFromLinkedModel.Main;

using AddIn = GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Tests.Client;

/// <summary>
/// Sharing the Toolbar collection makes xUnit run these tests one after another with the other
/// toolbar screen tests rather than in parallel.
/// </summary>
[Collection("Toolbar")]
public class CopyFromLinkedModelTests : ScreenTest
{
    public CopyFromLinkedModelTests(ToolbarHost host) : base(host)
    {
    }

    [Fact]
    public async Task Copies_the_chosen_sheet_of_the_loaded_link_and_goes_to_the_status_page()
    {
        var host = new RevitModel(@"C:\Jobs\CopyHost.rvt", "A", "TB Host");
        var linked = new RevitModel(@"C:\Jobs\CopyLinked.rvt", "B");
        var link = host.Link(linked);
        // The unloaded link is there so the checks below show it is kept out of both the link
        // select and the sheet table.
        host.Link(new RevitModel(@"C:\Jobs\Old.rvt", "X", "TB Old"), loaded: false);
        Host.Open(host.Doc, host.Plan);
        // The state box is static on the add-in and shared by every test, so it is cleared before
        // this run starts a copy.
        AddIn.ProjectSetupStateBox.ResetState();

        var screen = Ctx.Render<Screen>();
        // Both conditions are checked in one tuple so the wait retries until the single sheet row
        // and the source prompt are on screen together.
        screen.WaitForAssertion(() => Assert.Equal((1, true), (screen.FindAll("tr.cursor-pointer").Count, screen.Markup.Contains("Select Source Model"))));
        Assert.Equal(new[] { "CopyLinked.rvt" }, Open(screen.FindComponent<MudSelect<LinkedModel>>()).Select(o => o.TextContent));
        // Clicking the only row selects the linked sheet that the button then copies.
        Click(screen, () => screen.Find("tr.cursor-pointer"));
        ClickButton(screen, "Copy From Linked Model");

        // Navigation is read from bUnit's NavigationManager, whose Uri should end in the Status
        // route once the copy has started.
        screen.WaitForAssertion(() => Assert.EndsWith("/Status", Ctx.Services.GetRequiredService<NavigationManager>().Uri));
        await Host.WaitForComplete();
        // The linked sheet keeps its number B101 and its name in the host.
        var sheet = host.All<ViewSheet>().Single(s => s.SheetNumber == "B101");
        Assert.Equal("Floor Plans", sheet.Name);
        Assert.Contains(host.All<FamilyInstance>(), t => t.OwnerViewId == sheet.Id && t.Symbol.Family.Name == "TB A1");
        // Each viewport on the copied sheet becomes its view's type, name and level, its detail
        // number and its box centre X, in collector order.
        var placed = host.All<Viewport>().Where(v => v.SheetId == sheet.Id)
            .Select(v => (View: (ViewPlan)host.Doc.GetElement(v.ViewId), Number: v.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString(), Center: v.GetBoxCenter()))
            .Select(p => (p.View.ViewType, p.View.Name, p.View.GenLevel.Name, p.Number, p.Center.X));
        // The floor plan comes first as detail 1 at X 1.2, then the ceiling plan as detail 2 at X
        // 2.4, both on Level 1.
        Assert.Equal(new[] { (ViewType.FloorPlan, "B Level 1", "Level 1", "1", 1.2), (ViewType.CeilingPlan, "B Level 1 RCP", "Level 1", "2", 2.4) }, placed);
        Assert.True(RevitLinkType.IsLoaded(host.Doc, link.GetTypeId()));
    }

    [Fact]
    public async Task A_copy_failing_on_the_way_ends_the_run_with_its_message_and_stops_the_heartbeat()
    {
        // The host already has plans of the names the linked sheet's views would take.
        var host = new RevitModel(@"C:\Jobs\CopyAgain.rvt", "B", "TB Host");
        var linked = new RevitModel(@"C:\Jobs\CopyLinked.rvt", "B");
        var link = host.Link(linked);
        Host.Open(host.Doc, host.Plan);

        // The request goes straight through the data service, with the link and the one selected
        // sheet given by their element ids.
        await Data.BeginCopyFromLinkedModelRequest(new BeginCopyFromLinkedModel
        {
            LinkedModel = new LinkedModel { Name = "CopyLinked.rvt", ElementId = link.Id.ToString(), PathName = linked.Doc.PathName },
            SelectedSheets = new List<SelectableViewSheet> { new() { Name = "Floor Plans", SheetNumber = "B101", ElementId = linked.Sheet.Id.ToString(), IsSelected = true } },
        });
        // Answered on the Revit thread once the copy has run.
        var state = await Host.Get<ProjectSetupStateBox>("/GetLastHeartbeat");

        // Neither in progress nor complete means the run ended on the failure, and its message
        // names the clashing view.
        Assert.Equal((false, false), (state.InProgress, state.Complete));
        Assert.Contains("B Level 1", state.LastMessage);
        // A wait of just over a second must leave LastHeartbeat unchanged, so a heartbeat still
        // ticking within that time would fail the test.
        await Task.Delay(1100);
        Assert.Equal(state.LastHeartbeat, (await Data.GetProjectSetupState()).LastHeartbeat);
    }

    [Fact]
    public void Shift_click_after_choosing_another_link_selects_from_the_first_row()
    {
        var host = new RevitModel(@"C:\Jobs\ShiftHost.rvt", "A", "TB Host");
        host.Link(new RevitModel(@"C:\Jobs\ShiftB.rvt", "B"));
        host.Link(new RevitModel(@"C:\Jobs\ShiftC.rvt", "C"));
        Host.Open(host.Doc, host.Plan);

        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("B101", screen.Find("tr.cursor-pointer").TextContent));
        // This click on ShiftB's sheet row leaves a shift-click anchor on a row of the other link.
        Click(screen, () => screen.Find("tr.cursor-pointer"));
        Open(screen.FindComponent<MudSelect<LinkedModel>>());
        Click(Popovers, () => Popovers.FindAll(".mud-list-item").Single(o => o.TextContent == "ShiftC.rvt"));
        // Select-all on the header checkbox sets no anchor of its own.
        screen.InvokeAsync(() => screen.Find("thead input").Change(true)).GetAwaiter().GetResult();
        screen.InvokeAsync(() => screen.Find("tr.cursor-pointer").Click(new MouseEventArgs { ShiftKey = true })).GetAwaiter().GetResult();

        // The yellow row must be C101, so the range started at the first row of ShiftC and not at
        // the stale anchor from ShiftB.
        Assert.Contains("C101", screen.Find("tr.yellow").TextContent);
    }

    [Fact]
    public void A_model_without_links_shows_no_sheets()
    {
        var host = new RevitModel(@"C:\Jobs\NoLinks.rvt");
        Host.Open(host.Doc, host.Plan);

        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("No available sheets found on this model.", screen.Markup));
        // With no links the source select is disabled as well as the table left empty.
        Assert.True(screen.FindComponent<MudSelect<LinkedModel>>().Instance.Disabled);
    }
}
