// Stand-in for the licence server, which can't be had here: it refuses every login and claim
// request with a JSON refusal message.
using System.Net;
using System.Text;

namespace GaltaTo.LicenseServer;

public class RefusingLicenseServer
{
    public const string RefusalMessage = "Refused: this licence server stand-in authorizes nothing.";

    private readonly HttpListener _listener = new();

    public void Start(string prefix)
    {
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes("{\"Message\":\"" + RefusalMessage + "\"}");
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    public void Stop()
    {
        _listener.Stop();
    }
}
