/*
 * Tests the trade settings import screen through InputFile uploads to a LiteDB store. A file that
 * isn't a set leaves the screen and the store as they were. A set whose name is already stored
 * brings up an Overwrite dialog, and the test answers it while the upload runs on another thread.
 * An overwrite keeps the stored set's id and replaces its trades.
 */
using System.Text.Json;
using Bunit;
using GaltaTo.Shared;
using GaltaTo.Shared.Models;
using GaltaTo.Tests.ToolbarJobs;
using Microsoft.AspNetCore.Components.Forms;
using Screen = GaltaTo.Client.Components.TradeSettingsImport.Main;

namespace GaltaTo.Tests.Client;

[Collection("Toolbar")]
public class TradeSettingsImportTests : ScreenTest
{
    public TradeSettingsImportTests(ToolbarHost host) : base(host)
    {
    }

    [Fact]
    public async Task Ignores_a_file_that_is_not_a_set_then_overwrites_the_trades_of_the_set_of_that_name()
    {
        // The default set holds five trades, the count checked after the bad upload.
        var stored = Data.SaveTradeSettingSet(DataFixtures.DefaultTradeSettingSet());
        var screen = Ctx.Render<Screen>();

        screen.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("not json", "notes.json"));
        // The screen stays at the file picker, and the stored set keeps all five trades.
        screen.WaitForAssertion(() => Assert.Contains("Select Trade Setting File (.json)", screen.Markup));
        Assert.Equal(5, Data.LoadTradeSettingSets().Single().TradeSettings.Count);

        var upload = new TradeSettingSet { Name = stored.Name, TradeSettings = new List<TradeSetting> { new() { Name = "Civil", Abbreviation = "C" } } };
        // The upload waits for its handler, which waits for the answer to the duplicate prompt.
        var file = InputFileContent.CreateFromText(JsonSerializer.Serialize(upload), "set.json");
        // The upload runs off the test thread so the test can click Overwrite while the upload
        // waits.
        var uploading = Task.Run(() => screen.FindComponent<InputFile>().UploadFiles(file));
        Dialogs.WaitForAssertion(() => Assert.Contains("Overwrite", Dialogs.Markup));
        ClickButton(Dialogs, "Overwrite");
        await uploading;

        screen.WaitForAssertion(() => Assert.Contains("Import Complete!", screen.Markup));
        var imported = Data.LoadTradeSettingSets().Single();
        // The id stays the stored set's, while the five trades give way to the one Civil trade.
        Assert.Equal((stored.TradeSettingSetId, "Civil"), (imported.TradeSettingSetId, imported.TradeSettings.Single().Name));
    }

    [Fact]
    public async Task Importing_the_same_new_set_again_asks_before_overwriting_it()
    {
        var file = JsonSerializer.Serialize(new TradeSettingSet { Name = "Site", TradeSettings = new List<TradeSetting> { new() { Name = "Civil", Abbreviation = "C" } } });
        var screen = Ctx.Render<Screen>();
        // The first import of Site is new, so it completes with no prompt.
        screen.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(file, "site.json"));
        screen.WaitForAssertion(() => Assert.Contains("Import Complete!", screen.Markup));
        ClickButton(screen, "Import Another");

        // Import Another renders a fresh InputFile, hence WaitForComponent rather than
        // FindComponent.
        var uploading = Task.Run(() => screen.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(file, "site.json")));
        Dialogs.WaitForAssertion(() => Assert.Contains("Overwrite", Dialogs.Markup));
        ClickButton(Dialogs, "Overwrite");
        await uploading;

        screen.WaitForAssertion(() => Assert.Contains("Import Complete!", screen.Markup));
        // The overwrite replaces Site rather than adding a second set of that name.
        Assert.Equal("Site", Data.LoadTradeSettingSets().Single().Name);
    }
}
