// Stand-in for WatsonWebserver.Core (the WatsonWebserver package isn't served here): settings,
// parameter routes and the request/response context, over System.Net.HttpListener.
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace WatsonWebserver.Core;

public enum HttpMethod
{
    GET,
    HEAD,
    PUT,
    POST,
    DELETE,
    PATCH,
    CONNECT,
    OPTIONS,
    TRACE
}

public class WebserverSettings
{
    public string Hostname { get; set; }
    public int Port { get; set; }
}

public class WebserverRoutes
{
    public RoutingGroup PreAuthentication { get; } = new();
}

public class RoutingGroup
{
    public ParameterRouteManager Parameter { get; } = new();
}

// Routes are tried in the order they were added; "{name}" segments fill Request.Url.Parameters.
public class ParameterRouteManager
{
    private readonly List<(HttpMethod Method, string[] Segments, Func<HttpContextBase, Task> Handler)> _routes = new();

    public void Add(HttpMethod method, string path, Func<HttpContextBase, Task> handler)
    {
        _routes.Add((method, path.Trim('/').Split('/'), handler));
    }

    internal Func<HttpContextBase, Task> Match(HttpContextBase ctx)
    {
        var segments = ctx.Request.Path.Trim('/').Split('/');
        foreach (var route in _routes)
        {
            if (route.Method != ctx.Request.Method || route.Segments.Length != segments.Length)
            {
                continue;
            }

            var parameters = new NameValueCollection();
            var matched = true;
            for (int i = 0; i < segments.Length && matched; i++)
            {
                if (route.Segments[i].StartsWith("{") && route.Segments[i].EndsWith("}"))
                {
                    parameters[route.Segments[i].Trim('{', '}')] = WebUtility.UrlDecode(segments[i]);
                }
                else
                {
                    matched = string.Equals(route.Segments[i], segments[i], StringComparison.OrdinalIgnoreCase);
                }
            }

            if (matched)
            {
                ctx.Request.Url.Parameters = parameters;
                return route.Handler;
            }
        }

        return null;
    }
}

public class HttpContextBase
{
    public HttpRequestBase Request { get; }
    public HttpResponseBase Response { get; }

    internal HttpContextBase(HttpListenerContext context)
    {
        Request = new HttpRequestBase(context.Request);
        Response = new HttpResponseBase(context.Response);
    }
}

public class UrlDetails
{
    public NameValueCollection Parameters { get; internal set; } = new();
}

public class HttpRequestBase
{
    private readonly HttpListenerRequest _request;
    private string _data;

    internal HttpRequestBase(HttpListenerRequest request)
    {
        _request = request;
        Method = Enum.Parse<HttpMethod>(request.HttpMethod, true);
    }

    internal string Path => _request.Url.AbsolutePath;

    public UrlDetails Url { get; } = new();

    public HttpMethod Method { get; }

    public string DataAsString
    {
        get
        {
            if (_data == null)
            {
                using var reader = new StreamReader(_request.InputStream, _request.ContentEncoding);
                _data = reader.ReadToEnd();
            }
            return _data;
        }
    }
}

public class HttpResponseBase
{
    private readonly HttpListenerResponse _response;

    internal HttpResponseBase(HttpListenerResponse response)
    {
        _response = response;
    }

    /// <summary>
    /// Internal here, so only stub code can set it; in WatsonWebserver StatusCode is public and
    /// handlers set it before sending.
    /// </summary>
    internal int StatusCode { get; set; } = 200;

    internal bool ResponseSent { get; private set; }

    public async Task<bool> Send(string data)
    {
        ResponseSent = true;
        var bytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
        _response.StatusCode = StatusCode;
        _response.ContentLength64 = bytes.Length;
        await _response.OutputStream.WriteAsync(bytes);
        _response.Close();
        return true;
    }
}
