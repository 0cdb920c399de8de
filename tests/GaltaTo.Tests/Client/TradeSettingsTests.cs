using Autodesk.Revit.DB;
using Bunit;
using GaltaTo.Tests.ToolbarJobs;
using MudBlazor;
using Screen = GaltaTo.Client.Components.TradeSettings.Main;

namespace GaltaTo.Tests.Client;

[Collection("Toolbar")]
public class TradeSettingsTests : ScreenTest
{
    public TradeSettingsTests(ToolbarHost host) : base(host)
    {
    }

    [Fact]
    public void Loads_the_default_set_then_edits_adds_and_deletes_sets_in_LiteDB()
    {
        var model = new RevitModel(@"C:\Jobs\Templates.rvt");
        model.Plan.CreateViewTemplate().Name = "Mech Floor";
        model.Ceiling.CreateViewTemplate().Name = "Ceiling Std";
        Host.Open(model.Doc, model.Plan);

        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("Load Default GaltaTo Setting Set", screen.Markup));
        ClickButton(screen, "Load Default GaltaTo Setting Set");
        screen.WaitForAssertion(() => Assert.Equal(5, screen.FindAll("tr.trade-setting-row").Count));
        Assert.Equal(5, Data.LoadTradeSettingSets().Single().TradeSettings.Count);

        // Reloading the sets drops the model's templates from the pickers, so the page is opened
        // again, as after a visit to the import page.
        screen = Ctx.Render<Screen>();

        // The floor plan picker offers the model's floor plan templates, not its ceiling ones.
        Open(screen.FindComponents<MudSelect<string>>()[0]);
        Popovers.WaitForAssertion(() => Assert.Contains("Mech Floor", Popovers.Markup));
        Assert.DoesNotContain("Ceiling Std", Popovers.Markup);
        Click(Popovers, () => Popovers.FindAll(".mud-list-item").Single(o => o.TextContent == "Mech Floor"));
        screen.FindAll("tr.trade-setting-row")[0].QuerySelectorAll("input")[1].Change("ME");
        screen.WaitForAssertion(() =>
        {
            var stored = Data.LoadTradeSettingSets().Single().TradeSettings[0];
            Assert.Equal(("Mechanical", "ME", "Mech Floor"), (stored.Name, stored.Abbreviation, stored.FloorPlanViewTemplate));
        });

        Menu(screen, "New Trade Settings Set", "New Blank Set");
        Dialogs.WaitForElement("input").Input("Site");
        ClickButton(Dialogs, "Create");
        screen.WaitForAssertion(() => Assert.Contains("No trade settings have been added to this set yet.", screen.Markup));
        Assert.Equal(new[] { "GaltaTo Default", "Site" }, Data.LoadTradeSettingSets().Select(s => s.Name));

        Menu(screen, "Actions", "Delete");
        Dialogs.WaitForAssertion(() => Assert.Contains("Do you really want to delete", Dialogs.Markup));
        ClickButton(Dialogs, "Delete");
        screen.WaitForAssertion(() => Assert.Equal(new[] { "GaltaTo Default" }, Data.LoadTradeSettingSets().Select(s => s.Name)));
    }

    private void Menu(IRenderedComponent<Screen> screen, string menu, string item)
    {
        Click(screen, () => screen.Find($"button[aria-label='{menu}']"));
        Popovers.WaitForAssertion(() => Assert.Contains(item, Popovers.Markup));
        Click(Popovers, () => Popovers.FindAll(".mud-menu-item").Single(i => i.TextContent.Contains(item)));
    }
}
