/*
 * Contract for one step in a response chain. It gets the manager, the client, a copy of the sent
 * request and the current response, and returns the response passed to the next step.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HttpClientLite.Handlers.interfaces
{
    public interface IResponseMessageHandler
    {
        Task<HttpResponseMessage> HandleAsync(HttpManagerBase httpManager, HttpClient httpClient,
            HttpRequestMessage cloneHttpRequest, HttpResponseMessage httpResponseMessage, 
            CancellationToken? cancellationToken = default);
    }
}
