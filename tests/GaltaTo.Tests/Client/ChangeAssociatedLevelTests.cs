using Bunit;
using GaltaTo.Shared.Models.ChangeAssociatedLevel;
using GaltaTo.Tests.ToolbarJobs;
using MudBlazor;
using Screen = GaltaTo.Client.Components.ChangeAssociatedLevel.Main;

namespace GaltaTo.Tests.Client;

[Collection("Toolbar")]
public class ChangeAssociatedLevelTests : ScreenTest
{
    public ChangeAssociatedLevelTests(ToolbarHost host) : base(host)
    {
    }

    /// <summary>
    /// The Change Level click itself ends the WPF application, which can't load here, so the
    /// screen is run up to the user's choice of level.
    /// </summary>
    [Fact]
    public void Shows_the_active_view_and_its_level_and_offers_only_the_other_levels()
    {
        var model = new RevitModel(@"C:\Jobs\ChangeLevel.rvt");
        Host.Open(model.Doc, model.Plan);

        var screen = Ctx.Render<Screen>();
        screen.WaitForAssertion(() => Assert.Contains("A Level 1", screen.Markup));
        Assert.Matches(@"Level 1\s+\(0\.00\)", screen.Find(".mud-chip-color-secondary").TextContent);
        Assert.True(screen.Find("button").HasAttribute("disabled"));

        var options = Open(screen.FindComponent<MudSelect<ClientLevel>>());
        Assert.Equal(new[] { true, false }, options.Select(o => o.ClassList.Contains("mud-list-item-disabled")));
        Click(Popovers, () => Popovers.FindAll(".mud-list-item")[1]);
        Assert.False(screen.Find("button").HasAttribute("disabled"));
    }
}
