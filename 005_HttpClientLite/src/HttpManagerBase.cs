/*
 * Base class that holds the manager's state. It keeps ordered lists of configurations and
 * handlers, filled through chainable methods that each return this, plus the shared client, the
 * base address and the rethrow flag. Subclasses supply Send and SendAsync and decide when and how
 * the lists run.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using HttpClientLite.Handlers.interfaces;
using HttpClientLite.Configurations.interfaces;

namespace HttpClientLite
{
    public abstract class HttpManagerBase : IDisposable
    {
        /// <summary>
        /// Each list keeps the order of registration. Adding the same object twice makes it run
        /// twice.
        /// </summary>
        protected readonly List<IHttpManagerConfiguration> _httpManagerConfiguration;
        protected readonly List<IHttpClientConfiguration> _httpClientConfiguration;
        protected readonly List<IRequestMessageConfiguration> _requestMessageConfiguration;
        protected readonly List<IResponseMessageHandler> _responseMessageHandler;
        protected readonly List<IHttpManagerExceptionHandler> _httpManagerExceptionHandler;


        /// <summary>
        /// May stay null until a subclass creates it. It is replaced by the BaseAddress setter and
        /// disposed by Dispose.
        /// </summary>
        protected HttpClient httpClient;
        protected string baseAddress;

        public abstract Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest, CancellationToken? cancellationToken = default);
        public abstract HttpResponseMessage Send(HttpRequestMessage httpRequest);

        protected HttpManagerBase()
        {

            _httpManagerConfiguration = new List<IHttpManagerConfiguration>();
            _httpClientConfiguration = new List<IHttpClientConfiguration>();
            _requestMessageConfiguration = new List<IRequestMessageConfiguration>();
            _responseMessageHandler = new List<IResponseMessageHandler>();
            _httpManagerExceptionHandler = new List<IHttpManagerExceptionHandler>();

        }

        protected HttpManagerBase(string baseAddress) : this()
        {
            // Goes through the setter, so a client with this base address is created at once.
            BaseAddress = baseAddress;
        }

        public string BaseAddress
        {
            get => baseAddress;
            set
            {
                // The field is stored before the URI is parsed. A null or relative value therefore
                // stays stored even though new Uri throws.
                baseAddress = value;

                // Every set disposes the current client, even one passed in by the caller, and
                // starts a new, unconfigured one.
                httpClient?.Dispose();
                httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(baseAddress);
            }
        }

        /// <summary>
        /// False by default, so failures are swallowed and a null response is returned.
        /// </summary>
        public bool IsThrowException { get; set; }

        /// <summary>
        /// Only the client is released. The registered configurations and handlers are left
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            httpClient?.Dispose();
        }

        public virtual HttpManagerBase SetThrowException(bool isThrow = true)
        {
            IsThrowException = isThrow;
            return this;
        }

        /// <summary>
        /// Returns this so calls can be chained, as in new
        /// HttpManager(url).Configuration(a).Handler(b).
        /// </summary>
        public virtual HttpManagerBase Configuration(IHttpManagerConfiguration configuration)
        {
            _httpManagerConfiguration.Add(configuration);
            return this;
        }

        public virtual HttpManagerBase Configuration(IHttpClientConfiguration configuration)
        {
            _httpClientConfiguration.Add(configuration);
            return this;
        }

        public virtual HttpManagerBase Configuration(IRequestMessageConfiguration configuration)
        {
            _requestMessageConfiguration.Add(configuration);
            return this;
        }
        public virtual HttpManagerBase Handler(IResponseMessageHandler handler)
        {
            _responseMessageHandler.Add(handler);
            return this;

        }

        public virtual HttpManagerBase Handler(IHttpManagerExceptionHandler handler)
        {
            _httpManagerExceptionHandler.Add(handler);
            return this;

        }
    }

}
