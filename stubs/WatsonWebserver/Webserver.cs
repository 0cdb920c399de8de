// Stand-in for WatsonWebserver's Webserver (the WatsonWebserver package isn't served here):
// it hands every request on to System.Net.HttpListener on the configured host and port.
using System.Net;
using WatsonWebserver.Core;

namespace WatsonWebserver;

public class Webserver
{
    private readonly WebserverSettings _settings;
    private readonly Func<HttpContextBase, Task> _defaultRoute;
    private readonly HttpListener _listener = new();

    public WebserverRoutes Routes { get; } = new();

    public Webserver(WebserverSettings settings, Func<HttpContextBase, Task> defaultRoute)
    {
        _settings = settings;
        _defaultRoute = defaultRoute;
    }

    public void Start()
    {
        _listener.Prefixes.Add("http://" + _settings.Hostname + ":" + _settings.Port + "/");
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => HandleAsync(context));
            }
        });
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var ctx = new HttpContextBase(context);
        // Only pre-authentication parameter routes are tried here before the default route,
        // whereas WatsonWebserver also checks its static, content and dynamic routes.
        var handler = Routes.PreAuthentication.Parameter.Match(ctx) ?? _defaultRoute;
        try
        {
            await handler(ctx);
        }
        catch (Exception)
        {
            ctx.Response.StatusCode = 500;
        }
        finally
        {
            if (!ctx.Response.ResponseSent)
            {
                await ctx.Response.Send(string.Empty);
            }
        }
    }
}
