/*
 * Invokes the add-in's private CheckSeedTradeSettings twice against a fresh database file named by
 * the static DbConn. It then reads the file back through the client's service to check that
 * exactly one default trade set with five trades was seeded.
 */
using System.Reflection;
using GaltaTo.Client;
using AddIn = GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Tests.ToolbarJobs;

[Collection("Toolbar")]
public class StartupTests
{
    private readonly ToolbarHost _host;

    public StartupTests(ToolbarHost host)
    {
        _host = host;
    }

    [Fact]
    public void Start_up_seeds_the_default_trade_set_once_in_the_file_the_client_reads()
    {
        var file = Path.Combine(Path.GetTempPath(), "galtato-" + Guid.NewGuid() + ".db");
        AddIn.DbConn = "Filename=" + file + ";Connection=Shared;Password=Test";
        try
        {
            // OnStartup seeds before anything else reads the file; a later start finds it seeded.
            var seed = typeof(AddIn).GetMethod("CheckSeedTradeSettings", BindingFlags.NonPublic | BindingFlags.Instance);
            seed.Invoke(new AddIn(), null);
            // The second call must find the set already there and add nothing.
            seed.Invoke(new AddIn(), null);

            var client = new GardeniaDataService(_host.BaseAddress) { DbConn = AddIn.DbConn };
            var set = Assert.Single(client.LoadTradeSettingSets());
            Assert.Equal(("GaltaTo Default", 5, "<None>"), (set.Name, set.TradeSettings.Count, set.TradeSettings[0].FloorPlanViewTemplate));
        }
        finally
        {
            // The temporary database file is deleted whatever the outcome.
            File.Delete(file);
        }
    }
}
