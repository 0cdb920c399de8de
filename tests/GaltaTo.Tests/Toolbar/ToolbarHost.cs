using System.Reflection;
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GaltaTo.Client;
using GaltaTo.Toolbar.Components.Router;
using AddIn = GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Tests.ToolbarJobs;

/// <summary>
/// Toolbar tests share one host: the add-in's statics (router, state box, licence) and the
/// stand-in's one Revit thread allow one server per test run, and the tests must not overlap.
/// </summary>
[CollectionDefinition("Toolbar")]
public class ToolbarCollection : ICollectionFixture<ToolbarHost>
{
}

/// <summary>
/// The add-in as Revit starts it, minus what needs Windows (registry, ribbon images, LiteDB
/// seeding): the Revit version, the EventRouter and the Watson server on 127.0.0.1 with the
/// toolbar's own routes, all on the stand-in's UIApplication. Open a document with Open.
/// </summary>
public class ToolbarHost
{
    private static readonly JsonSerializerOptions ClientJson = new() { PropertyNameCaseInsensitive = true };

    public ToolbarHost()
    {
        App = new UIApplication(new Application("tester", "tester@example.com"));
        ExternalEvent.HostApplication = App;

        // What OnStartup does, in its order, without the registry, LiteDB and the ribbon.
        var startup = new AddIn();
        AddIn.RevitVersion = (AddIn.RevitVersionEnum)typeof(AddIn).GetMethod("GetRevitVersion", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(startup, new object[] { new UIControlledApplication(new ControlledApplication("2026")) });
        AddIn.WatsonPort = AddIn.FindOpenPort(AddIn.StartPort, AddIn.EndPort);
        AddIn.Router = new EventRouter();
        typeof(AddIn).GetMethod("StartWatsonServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(startup, null);

        BaseAddress = "http://127.0.0.1:" + AddIn.WatsonPort;
        Http = new HttpClient { BaseAddress = new Uri(BaseAddress), Timeout = TimeSpan.FromSeconds(20) };
        Data = new GardeniaDataService(BaseAddress);
    }

    public UIApplication App { get; }
    public string BaseAddress { get; }
    public HttpClient Http { get; }

    /// <summary>
    /// The client's own service, pointed at this host as MainWindow points it.
    /// </summary>
    public GardeniaDataService Data { get; }

    /// <summary>
    /// Makes the document the active one, with the given active view (or none open at all).
    /// </summary>
    public void Open(Document doc, View activeView = null)
    {
        App.ActiveUIDocument = doc == null ? null : new UIDocument(doc);
        if (activeView != null)
        {
            App.ActiveUIDocument.ActiveView = activeView;
        }
    }

    public Task<string> GetString(string route) => Http.GetStringAsync(route);

    public async Task<T> Get<T>(string route) => JsonSerializer.Deserialize<T>(await Http.GetStringAsync(route), ClientJson);

    /// <summary>
    /// Polls the state box as the client's status page does, until the running setup completes.
    /// </summary>
    public async Task<GaltaTo.Toolbar.Models.ProjectSetupStateBox> WaitForComplete()
    {
        for (var i = 0; i < 300; i++)
        {
            var state = await Data.GetProjectSetupState();
            if (state.Complete)
            {
                return state;
            }

            await Task.Delay(50);
        }

        throw new TimeoutException("The setup did not complete.");
    }
}

/// <summary>
/// A small project in the stand-in: two levels, plan types, a viewport type, a titleblock, a
/// cropped floor plan and a ceiling plan of Level 1 placed on sheet {prefix}101, and a floor plan
/// of Level 2 on no sheet.
/// </summary>
public class RevitModel
{
    public RevitModel(string pathName, string prefix = "A", string titleblockName = "TB A1")
    {
        Doc = new Document(pathName);
        Level1 = AddLevel("Level 1", 0);
        Level2 = AddLevel("Level 2", 12);
        FloorType = Doc.Add(new ViewFamilyType("Floor Plan", "Floor Plan", ViewType.FloorPlan));
        CeilingType = Doc.Add(new ViewFamilyType("Ceiling Plan", "Ceiling Plan", ViewType.CeilingPlan));
        Doc.Add(new ViewFamilyType("Structural Plan", "Structural Plan", ViewType.EngineeringPlan));
        ViewportType = Doc.Add(new ElementType("Viewport", "Title w Line"));
        ViewportType.AddParameter("Show Title", 1);

        var family = Doc.Add(new Family(titleblockName, BuiltInCategory.OST_TitleBlocks));
        Titleblock = Doc.Add(new FamilySymbol(family, titleblockName + " Sheet"));

        Plan = ViewPlan.Create(Doc, FloorType.Id, Level1.Id);
        Plan.Name = prefix + " Level 1";
        Plan.Scale = 96;
        Plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(-20, -10, 0), Max = new XYZ(40, 30, 0) };
        Plan.CropBoxActive = true;
        Ceiling = ViewPlan.Create(Doc, CeilingType.Id, Level1.Id);
        Ceiling.Name = prefix + " Level 1 RCP";
        Upper = ViewPlan.Create(Doc, FloorType.Id, Level2.Id);
        Upper.Name = prefix + " Level 2";

        Sheet = ViewSheet.Create(Doc, Titleblock.Id);
        Sheet.SheetNumber = prefix + "101";
        Sheet.Name = "Floor Plans";
        PlanViewport = Viewport.Create(Doc, Sheet.Id, Plan.Id, new XYZ(1.2, 0.9, 0));
        Viewport.Create(Doc, Sheet.Id, Ceiling.Id, new XYZ(2.4, 0.9, 0));
    }

    public Document Doc { get; }
    public Level Level1 { get; }
    public Level Level2 { get; }
    public ViewFamilyType FloorType { get; }
    public ViewFamilyType CeilingType { get; }
    public ElementType ViewportType { get; }
    public FamilySymbol Titleblock { get; }
    public ViewPlan Plan { get; }
    public ViewPlan Ceiling { get; }
    public ViewPlan Upper { get; }
    public ViewSheet Sheet { get; }
    public Viewport PlanViewport { get; }

    /// <summary>
    /// Places the other model in this one as a Revit link, loaded or not.
    /// </summary>
    public RevitLinkInstance Link(RevitModel linked, bool loaded = true)
    {
        var type = Doc.Add(new RevitLinkType(linked.Doc.PathName.Split('\\').Last()));
        if (!loaded)
        {
            type.Unload(null);
        }

        var instance = Doc.Add(new RevitLinkInstance(type, linked.Doc));
        instance.Name = type.Name;
        return instance;
    }

    public List<T> All<T>() where T : Element => new FilteredElementCollector(Doc).OfClass(typeof(T)).Cast<T>().ToList();

    public Viewport ViewportOf(View view) => All<Viewport>().Single(v => v.ViewId == view.Id);

    private Level AddLevel(string name, double elevation)
    {
        var level = Level.Create(Doc, elevation);
        level.Name = name;
        return level;
    }
}
