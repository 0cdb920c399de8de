/*
 * Tests HttpManager against an HttpListener that each test instance starts on a free loopback
 * port. A background loop answers every request with 200 and writes "send <path>" into the same
 * _log that the Step helpers write to, so one list shows the order of configuration, send, handler
 * and exception calls. Step implements every extension interface and logs each call under its
 * name. Setting runs caller-supplied actions. The tests cover configuration order, configurations
 * that change the address or client, a synchronous Send under a blocking context, handler chaining
 * on a request clone, and the exception handlers with and without throwing.
 */
using System.Net;
using System.Net.Sockets;
using HttpClientLite;
using HttpClientLite.Configurations.interfaces;
using HttpClientLite.Handlers.interfaces;

namespace GaltaTo.Tests.HttpClientLite;

public class HttpManagerTests : IDisposable
{
    /// <summary>
    /// Written by both the listener loop and the Step callbacks. The listener adds its entry before
    /// closing the response, so by the time a send returns, its "send" entry is already in the
    /// list.
    /// </summary>
    private readonly List<string> _log = new();
    private readonly HttpListener _listener = new();
    private readonly string _address;

    public HttpManagerTests()
    {
        // HttpListener prefixes must end with "/". The base address also resolves relative request
        // URIs such as "ping" to "/ping".
        _address = "http://127.0.0.1:" + FreePort() + "/";
        _listener.Prefixes.Add(_address);
        _listener.Start();
        // The loop answers each request with an empty 200 response, and closing the response lets
        // the client's send complete. It stops when Dispose closes the listener.
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // AbsolutePath drops host and query, so a request for "ping" is logged as "send
                // /ping".
                lock (_log) { _log.Add("send " + context.Request.Url!.AbsolutePath); }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();

    /// <summary>
    /// Binding port 0 lets the OS choose a free port; stopping the probe frees it for the caller.
    /// The failure test also uses it to get an address where nothing listens.
    /// </summary>
    internal static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// One object serves every stage, so a test registers it for a given stage by casting it to
    /// that interface. Returns is what HandleAsync passes on, either to the next handler or back to
    /// the caller.
    /// </summary>
    private class Step : IHttpManagerConfiguration, IHttpClientConfiguration, IRequestMessageConfiguration, IResponseMessageHandler, IHttpManagerExceptionHandler
    {
        public readonly List<string> Log;
        public readonly string Name;
        public readonly List<(HttpRequestMessage Clone, HttpResponseMessage Given, string Body)> Seen = new();
        public HttpResponseMessage Returns = new(HttpStatusCode.Accepted);
        public Step(List<string> log, string name) { Log = log; Name = name; }

        public void Configure(HttpManagerBase manager) => Log.Add(Name + " manager");
        public void Configure(HttpClient client) => Log.Add(Name + " client");
        public void Configure(HttpRequestMessage request) => Log.Add(Name + " request");

        public async Task<HttpResponseMessage> HandleAsync(HttpManagerBase httpManager, HttpClient httpClient, HttpRequestMessage cloneHttpRequest, HttpResponseMessage httpResponseMessage, CancellationToken? cancellationToken = default)
        {
            Log.Add(Name + " response");
            // Reading the clone's body checks that the clone carries the content. Content is
            // dereferenced without a check, so handler tests must send a request that has a body.
            Seen.Add((cloneHttpRequest, httpResponseMessage, await cloneHttpRequest.Content!.ReadAsStringAsync()));
            return Returns;
        }

        /// <summary>
        /// The final flag is "True" when no response exists, as when the connection itself fails.
        /// </summary>
        public void Handle(Exception exception, HttpResponseMessage responseMessage) => Log.Add(Name + " exception " + exception.GetType().Name + " " + (responseMessage == null));
    }

    [Fact]
    public async Task Configurations_run_manager_then_client_then_request_before_the_send()
    {
        var step = new Step(_log, "a");
        var manager = new HttpManager(_address)
            .Configuration((IRequestMessageConfiguration)step)
            .Configuration((IHttpClientConfiguration)step)
            .Configuration((IHttpManagerConfiguration)step);

        var response = await manager.SendAsync(new HttpRequestMessage(HttpMethod.Get, "ping"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // "send /ping" coming last shows that every configuration has run before the request
        // reaches the server.
        Assert.Equal(new[] { "a manager", "a client", "a request", "send /ping" }, _log);
    }

    /// <summary>
    /// Both delegates default to no-ops, so a test sets only the stage it needs.
    /// </summary>
    private class Setting : IHttpManagerConfiguration, IHttpClientConfiguration
    {
        public Action<HttpManagerBase> Manager = _ => { };
        public Action<HttpClient> Client = _ => { };
        public void Configure(HttpManagerBase manager) => Manager(manager);
        public void Configure(HttpClient client) => Client(client);
    }

    [Fact]
    public async Task Configurations_that_set_the_address_or_a_client_property_leave_every_send_working()
    {
        // The manager is built without an address, so the request can only reach the listener
        // through the BaseAddress that the manager configuration sets. SetThrowException makes a
        // failure surface as its exception rather than as a null response.
        var setsAddress = new HttpManager().Configuration((IHttpManagerConfiguration)new Setting { Manager = m => m.BaseAddress = _address }).SetThrowException();
        Assert.Equal(HttpStatusCode.OK, (await setsAddress.SendAsync(new HttpRequestMessage(HttpMethod.Get, "one"))).StatusCode);

        // HttpClient refuses property changes such as Timeout once it has sent a request. The
        // second send checks that a client configuration setting Timeout still lets a later send
        // through.
        var setsTimeout = new HttpManager(_address).Configuration((IHttpClientConfiguration)new Setting { Client = c => c.Timeout = TimeSpan.FromSeconds(30) }).SetThrowException();
        await setsTimeout.SendAsync(new HttpRequestMessage(HttpMethod.Get, "two"));
        Assert.Equal(HttpStatusCode.OK, (await setsTimeout.SendAsync(new HttpRequestMessage(HttpMethod.Get, "three"))).StatusCode);
    }

    /// <summary>
    /// A context that drops every posted callback, so any continuation that tries to resume on it
    /// never runs.
    /// </summary>
    private class UnpumpedContext : SynchronizationContext
    {
        // A blocked UI thread: what is posted to it never runs.
        public override void Post(SendOrPostCallback d, object? state) { }
    }

    [Fact]
    public void Send_returns_on_a_thread_whose_single_threaded_context_it_blocks()
    {
        HttpResponseMessage? response = null;
        // Runs the call on its own background thread with the blocking context installed, so a
        // deadlock leaves only that thread stuck and the test process can still exit.
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new UnpumpedContext());
            response = new HttpManager(_address).Send(new HttpRequestMessage(HttpMethod.Get, "ui"));
        }) { IsBackground = true };
        thread.Start();

        // The 10-second Join turns a hang into a test failure instead of a stalled run.
        Assert.True(thread.Join(TimeSpan.FromSeconds(10)));
        Assert.Equal(HttpStatusCode.OK, response!.StatusCode);
    }

    [Fact]
    public async Task Response_handlers_run_in_order_on_the_previous_response_and_a_clone_of_the_request()
    {
        var first = new Step(_log, "first");
        var second = new Step(_log, "second");
        var request = new HttpRequestMessage(HttpMethod.Post, "items") { Content = new StringContent("body") };
        request.Headers.Add("X-Test", "1");

        var response = await new HttpManager(_address).Handler((IResponseMessageHandler)first).Handler((IResponseMessageHandler)second).SendAsync(request);

        // The "send" entry comes before both handler entries, so the handlers run only after the
        // server has answered.
        Assert.Equal(new[] { "send /items", "first response", "second response" }, _log);
        Assert.Equal(HttpStatusCode.OK, first.Seen[0].Given.StatusCode);
        Assert.Same(first.Returns, second.Seen[0].Given);
        Assert.Same(second.Returns, response);
        var clone = first.Seen[0].Clone;
        Assert.Same(clone, second.Seen[0].Clone);
        Assert.NotSame(request, clone);
        Assert.Equal((HttpMethod.Post, request.RequestUri, "1", "body"), (clone.Method, clone.RequestUri, clone.Headers.GetValues("X-Test").Single(), first.Seen[0].Body));
    }

    [Fact]
    public async Task A_failed_send_calls_every_exception_handler_and_gives_null_unless_set_to_throw()
    {
        // The free port has no listener, so the connection fails with HttpRequestException and no
        // response, which is why each handler logs "True".
        var manager = new HttpManager("http://127.0.0.1:" + FreePort() + "/")
            .Handler((IHttpManagerExceptionHandler)new Step(_log, "a"))
            .Handler((IHttpManagerExceptionHandler)new Step(_log, "b"));

        // Without SetThrowException the failure reaches both handlers and SendAsync returns null.
        Assert.Null(await manager.SendAsync(new HttpRequestMessage(HttpMethod.Get, "x")));
        Assert.Equal(new[] { "a exception HttpRequestException True", "b exception HttpRequestException True" }, _log);

        manager.SetThrowException();
        await Assert.ThrowsAsync<HttpRequestException>(() => manager.SendAsync(new HttpRequestMessage(HttpMethod.Get, "x")));
        // Four entries: two from the first failed send and two from the second, so the handlers
        // still run when the exception is then thrown.
        Assert.Equal(4, _log.Count);
    }
}
