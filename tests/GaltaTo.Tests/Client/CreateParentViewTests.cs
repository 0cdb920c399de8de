/*
 * Drives the create-parent-view screen over a model with a second cropped plan, "A Level 1 East",
 * beside its own plan. It picks A Level 1, then the one compatible plan offered with it, creates
 * the parent, and checks the parent's crop, the recreated child on the sheet and the renamed old
 * plan. A second attempt then shows that a parent whose name is taken is reported as not created.
 */
using Autodesk.Revit.DB;
using Bunit;
using GaltaTo.Tests.ToolbarJobs;
using Screen = GaltaTo.Client.Components.CreateParentView.CreateParentMain;

namespace GaltaTo.Tests.Client;

[Collection("Toolbar")]
public class CreateParentViewTests : ScreenTest
{
    public CreateParentViewTests(ToolbarHost host) : base(host)
    {
    }

    [Fact]
    public void Makes_a_parent_over_the_chosen_plans_recreates_them_from_it_and_lists_them_again()
    {
        var model = new RevitModel(@"C:\Jobs\Parent.rvt");
        // The East plan shares the first plan's type and level and is set to scale 96, with a crop
        // from X 30 to 80 and Y -10 to 30.
        var east = ViewPlan.Create(model.Doc, model.FloorType.Id, model.Level1.Id);
        east.Name = "A Level 1 East";
        east.Scale = 96;
        east.CropBox = new BoundingBoxXYZ { Min = new XYZ(30, -10, 0), Max = new XYZ(80, 30, 0) };
        east.CropBoxActive = true;
        Host.Open(model.Doc, model.Plan);

        var screen = Ctx.Render<Screen>();
        // The wait needs four rows and no loading bar together, so it can't pass on a list still
        // being loaded.
        screen.WaitForAssertion(() => Assert.Equal((4, 0), (screen.FindAll("tbody tr").Count, screen.FindAll(".mud-table-loading").Count)));
        Click(screen, () => screen.FindAll("tbody tr").Single(r => r.QuerySelector("td").TextContent.Trim() == "A Level 1"));
        // After the first pick, only plans that match it stay listed.
        screen.WaitForAssertion(() => Assert.Single(screen.FindAll("tbody tr")));
        Click(screen, () => screen.Find("tbody tr"));
        ClickButton(screen, "Create Parent View");

        // Only the plan of the same type, scale and level was offered with the first.
        Dialogs.WaitForAssertion(() => Assert.Contains("Parent view has been created", Dialogs.Markup));
        var parent = model.All<ViewPlan>().Single(v => v.Name == "A Level 1 - Parent");
        // X runs from -25 to 85, five beyond the union of the child's -20 to 40 checked below and
        // the East plan's 30 to 80.
        Assert.Equal((-25.0, -12.0, 85.0, 32.0), (parent.CropBox.Min.X, parent.CropBox.Min.Y, parent.CropBox.Max.X, parent.CropBox.Max.Y));
        var child = model.All<ViewPlan>().Single(v => v.Name == "A Level 1");
        // The sheet's viewport now shows the recreated child, and the old plan has been renamed.
        Assert.Equal(child.Id, model.PlanViewport.ViewId);
        Assert.Equal((-20.0, 40.0), (child.CropBox.Min.X, child.CropBox.Max.X));
        Assert.StartsWith("A Level 1_", model.Plan.Name);

        ClickButton(Dialogs, "Ok");
        screen.WaitForAssertion(() => Assert.Contains("A Level 1 - Parent", screen.Markup));

        // A second parent of the same plan can't take its name, and isn't reported as made.
        screen.WaitForAssertion(() => Assert.Empty(screen.FindAll(".mud-table-loading")));
        // The same plan is picked again, and the parent's name is already in use.
        Click(screen, () => screen.FindAll("tbody tr").Single(r => r.QuerySelector("td").TextContent.Trim() == "A Level 1"));
        ClickButton(screen, "Create Parent View");
        Dialogs.WaitForAssertion(() => Assert.Contains("could not be created", Dialogs.Markup));
    }
}
