using AngleSharp.Dom;
using Bunit;
using GaltaTo.Client;
using GaltaTo.Tests.ToolbarJobs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace GaltaTo.Tests.Client;

/// <summary>
/// A screen as MainWindow hosts it: MudBlazor's services (with the providers its layout would
/// render) and GardeniaDataService on the toolbar's server. Trade settings go to a LiteDB file of
/// the test's own.
/// </summary>
public abstract class ScreenTest : IAsyncLifetime
{
    private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "galtato-" + Guid.NewGuid() + ".db");

    protected ScreenTest(ToolbarHost host)
    {
        Host = host;
        // The stand-in's one Revit thread may still be busy with an earlier test's job.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Ctx.Services.AddMudServices();
        Data = new GardeniaDataService(host.BaseAddress) { DbConn = "Filename=" + _dbFile + ";Connection=Shared;Password=Test" };
        Ctx.Services.AddSingleton(Data);
        Popovers = Ctx.Render<MudPopoverProvider>();
        Dialogs = Ctx.Render<MudDialogProvider>();
    }

    protected BunitContext Ctx { get; } = new();
    protected ToolbarHost Host { get; }
    protected GardeniaDataService Data { get; }
    protected IRenderedComponent<MudPopoverProvider> Popovers { get; }
    protected IRenderedComponent<MudDialogProvider> Dialogs { get; }

    /// <summary>
    /// Opens the select as a user does and returns its options.
    /// </summary>
    protected IReadOnlyList<IElement> Open<T>(IRenderedComponent<MudSelect<T>> select)
    {
        select.InvokeAsync(() => select.Find(".mud-input-control").MouseDown()).GetAwaiter().GetResult();
        return Popovers.WaitForElements(".mud-list-item");
    }

    /// <summary>
    /// Finds and clicks in one turn of the renderer, so that no render in between retires the
    /// element's handler.
    /// </summary>
    protected static void Click<T>(IRenderedComponent<T> cut, Func<IElement> find) where T : IComponent
        => cut.InvokeAsync(() => find().Click()).GetAwaiter().GetResult();

    protected static void ClickButton<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => Click(cut, () => cut.FindAll("button").Single(b => b.TextContent.Contains(text)));

    public Task InitializeAsync() => Task.CompletedTask;

    public virtual async Task DisposeAsync()
    {
        await Ctx.DisposeAsync();
        File.Delete(_dbFile);
    }
}
