/*
 * Sends a request through a lazily created client. Configurations run first, then the client
 * sends. If any response handlers are registered, they run in a chain on a copy of the request. If
 * anything throws, the exception handlers are told, any response already received is disposed, and
 * the error is either rethrown or turned into a null result. Client configurations are applied
 * again only when the client object differs from the last one configured, for example after
 * BaseAddress replaced it.
 */
using HttpClientLite.Configurations.interfaces;
using HttpClientLite.Handlers.interfaces;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HttpClientLite
{
    /// <summary>
    /// Default manager: lazily creates its HttpClient and runs the configurations and handlers
    /// around every send (client configurations once for each client).
    /// </summary>
    public class HttpManager : HttpManagerBase
    {
        /// <summary>
        /// Guards the lazy creation in GetHttpClient, so concurrent first sends create only one
        /// client.
        /// </summary>
        private readonly object clientLock = new object();
        /// <summary>
        /// The client that last received the client configurations. It is compared by reference to
        /// spot a client that has been replaced.
        /// </summary>
        private HttpClient configuredHttpClient;

        public HttpManager()
        { }

        public HttpManager(string baseAddress) : base(baseAddress) { }

        /// <summary>
        /// Adopts a caller's client and copies its base address straight into the field, skipping
        /// the BaseAddress setter, which would replace the client. Disposing the manager disposes
        /// this client too.
        /// </summary>
        public HttpManager(HttpClient httpClient) : this()
        {
            this.httpClient = httpClient;
            baseAddress = httpClient.BaseAddress?.ToString();
        }

        /// <summary>
        /// Blocks the calling thread until the async send completes.
        /// </summary>
        public override HttpResponseMessage Send(HttpRequestMessage httpRequest)
            => SendAsync(httpRequest).GetAwaiter().GetResult();

        public override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest, CancellationToken? cancellationToken = default)
        {
            HttpRequestMessage cloneHttpRequest = null;
            HttpResponseMessage httpResponse = null;

            try
            {
                // Manager and request configurations run on every send; client configurations run
                // once for each new client.
                PreSendConfiguration(httpRequest);

                var httpClient = GetHttpClient();

                // A null token picks the overload that takes no token.
                if (cancellationToken != null)
                    httpResponse = await httpClient.SendAsync(httpRequest, cancellationToken.Value).ConfigureAwait(false);
                else
                    httpResponse = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);

                if (_responseMessageHandler.Any())
                {
                    // Handlers get a fresh copy of the request, taken after the send, in case they
                    // need to send it again.
                    cloneHttpRequest = await HttpHelper.CloneAsync(httpRequest).ConfigureAwait(false);

                    // Each handler receives the response returned by the one before it, and the
                    // last result is returned. With handlers A then B, B sees A's output.
                    foreach (var handler in _responseMessageHandler)
                        httpResponse = await handler.HandleAsync(this, httpClient, cloneHttpRequest, httpResponse, cancellationToken).ConfigureAwait(false);
                }

                return httpResponse;
            }
            catch (Exception ex)
            {
                // The response passed here is null when the failure came before a response
                // arrived.
                foreach (var handler in _httpManagerExceptionHandler)
                    handler.Handle(ex, httpResponse);

                // The caller never gets a response received before the failure, so it is released here.
                httpResponse?.Dispose();

                if (IsThrowException)
                    throw;

                // With IsThrowException left false, a failed send returns null instead of
                // throwing.
                return null;
            }
            finally
            {
                // The copy is disposed on every path, so handlers must not keep it after
                // HandleAsync returns.
                if (cloneHttpRequest != null)
                    cloneHttpRequest.Dispose();
            }

        }

        private HttpClient GetHttpClient()
        {
            lock (clientLock)
            {
                if (httpClient == null)
                {
                    httpClient = new HttpClient();

                    // A blank base address leaves the client without one, so requests then need
                    // absolute URIs.
                    if (!string.IsNullOrWhiteSpace(BaseAddress))
                        httpClient.BaseAddress = new Uri(BaseAddress);
                }

                return httpClient;
            }
        }

        private void PreSendConfiguration(HttpRequestMessage httpRequest)
        {
            // Manager configurations run before the client is fetched. If one of them sets
            // BaseAddress, the new client it creates fails the reference check below and is
            // configured.
            foreach (var configuration in _httpManagerConfiguration)
                configuration.Configure(this);

            var httpClient = GetHttpClient();

            // A client's properties can't change once it has sent, so each client is configured once.
            if (httpClient != configuredHttpClient)
            {
                foreach (var configuration in _httpClientConfiguration)
                    configuration.Configure(httpClient);

                configuredHttpClient = httpClient;
            }

            foreach (var configuration in _requestMessageConfiguration)
                configuration.Configure(httpRequest);
        }
    }
}
