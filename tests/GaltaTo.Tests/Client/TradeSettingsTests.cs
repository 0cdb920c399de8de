/*
 * Tests the trade settings editor against a model whose plans carry view templates, with sets
 * stored in the test's own LiteDB file. One test loads the default set, edits a trade, adds a
 * blank set and deletes it, checking the store after each step. The others cover set actions with
 * no set and the duplication of a set stored without trades. The Menu helper opens a menu by its
 * aria-label and clicks one of its items.
 */
using Autodesk.Revit.DB;
using Bunit;
using GaltaTo.Shared.Models;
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
        // Floor templates come from the plan and the upper floor, and the ceiling template from
        // the ceiling plan, so the picker can be seen filtering by view type.
        model.Plan.CreateViewTemplate().Name = "Mech Floor";
        model.Ceiling.CreateViewTemplate().Name = "Ceiling Std";
        model.Upper.CreateViewTemplate().Name = "Elec Floor";
        Host.Open(model.Doc, model.Plan);

        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("Load Default GaltaTo Setting Set", screen.Markup));
        ClickButton(screen, "Load Default GaltaTo Setting Set");
        // Five rows on screen and five trades stored show the default set was both shown and
        // saved.
        screen.WaitForAssertion(() => Assert.Equal(5, screen.FindAll("tr.trade-setting-row").Count));
        Assert.Equal(5, Data.LoadTradeSettingSets().Single().TradeSettings.Count);

        // The floor plan picker offers the model's floor plan templates, not its ceiling ones.
        Open(screen.FindComponents<MudSelect<string>>()[0]);
        Popovers.WaitForAssertion(() => Assert.Contains("Mech Floor", Popovers.Markup));
        Assert.DoesNotContain("Ceiling Std", Popovers.Markup);
        Click(Popovers, () => Popovers.FindAll(".mud-list-item").Single(o => o.TextContent == "Mech Floor"));
        // The row's second input holds the abbreviation, changed here to "ME".
        screen.FindAll("tr.trade-setting-row")[0].QuerySelectorAll("input")[1].Change("ME");
        // The check retries because the edits reach the LiteDB store only after the screen has
        // handled them.
        screen.WaitForAssertion(() =>
        {
            var stored = Data.LoadTradeSettingSets().Single().TradeSettings[0];
            Assert.Equal(("Mechanical", "ME", "Mech Floor"), (stored.Name, stored.Abbreviation, stored.FloorPlanViewTemplate));
        });

        // The new set is listed after the default set and becomes the one shown, with no trades.
        Menu(screen, "New Trade Settings Set", "New Blank Set");
        Dialogs.WaitForElement("input").Input("Site");
        ClickButton(Dialogs, "Create");
        screen.WaitForAssertion(() => Assert.Contains("No trade settings have been added to this set yet.", screen.Markup));
        Assert.Equal(new[] { "GaltaTo Default", "Site" }, Data.LoadTradeSettingSets().Select(s => s.Name));

        // Delete acts on the current set, Site, leaving only the default set.
        Menu(screen, "Actions", "Delete");
        Dialogs.WaitForAssertion(() => Assert.Contains("Do you really want to delete", Dialogs.Markup));
        ClickButton(Dialogs, "Delete");
        screen.WaitForAssertion(() => Assert.Equal(new[] { "GaltaTo Default" }, Data.LoadTradeSettingSets().Select(s => s.Name)));

        // The reload after the delete keeps the model's templates that no set uses in the pickers.
        screen.WaitForAssertion(() => Assert.Equal(5, screen.FindAll("tr.trade-setting-row").Count));
        Open(screen.FindComponents<MudSelect<string>>()[0]);
        Popovers.WaitForAssertion(() => Assert.Contains("Elec Floor", Popovers.Markup));
    }

    [Fact]
    public void With_no_set_the_set_actions_do_nothing()
    {
        // A model with no set saved, opened without a view.
        Host.Open(new RevitModel(@"C:\Jobs\NoSets.rvt").Doc);
        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("No trade setting sets available.", screen.Markup));

        // Each action that needs a current set is tried, and the screen must still show the empty
        // message.
        foreach (var (menu, action) in new[] { ("Actions", "Rename"), ("Actions", "Delete"), ("Actions", "Export Current Set"), ("New Trade Settings Set", "Duplicate Current Set") })
        {
            Menu(screen, menu, action);
            screen.WaitForAssertion(() => Assert.Contains("No trade setting sets available.", screen.Markup));
        }

        // None of the actions may open a dialog.
        Assert.Empty(Dialogs.FindAll(".mud-dialog-container"));
    }

    [Fact]
    public void Duplicates_a_set_stored_without_trades_and_adds_a_row_to_the_copy()
    {
        // TradeSettings is left unset, so the set is stored without a trade list.
        Data.SaveTradeSettingSet(new TradeSettingSet { Name = "Empty" });
        Host.Open(new RevitModel(@"C:\Jobs\EmptySet.rvt").Doc);
        var screen = Ctx.Render<Screen>();
        screen.WaitForElement("#TradeSettingsMudGrid");

        Menu(screen, "New Trade Settings Set", "Duplicate Current Set");
        Dialogs.WaitForElement("input").Input("Copy");
        ClickButton(Dialogs, "Create");
        // The copy, named "Copy", is saved after the original and shows the empty-set message.
        screen.WaitForAssertion(() => Assert.Equal(new[] { "Empty", "Copy" }, Data.LoadTradeSettingSets().Select(s => s.Name)));
        screen.WaitForAssertion(() => Assert.Contains("No trade settings have been added to this set yet.", screen.Markup));

        ClickButton(screen, "Add One Now");
        // Adding a row to the copy must work even though its source had no trade list.
        Assert.Single(screen.FindAll("tr.trade-setting-row"));
    }

    /// <summary>
    /// The menu button is found by its aria-label, and the item is clicked only once the popover
    /// shows it.
    /// </summary>
    private void Menu(IRenderedComponent<Screen> screen, string menu, string item)
    {
        Click(screen, () => screen.Find($"button[aria-label='{menu}']"));
        Popovers.WaitForAssertion(() => Assert.Contains(item, Popovers.Markup));
        Click(Popovers, () => Popovers.FindAll(".mud-menu-item").Single(i => i.TextContent.Contains(item)));
    }
}
