using System.Net.Http;
using HttpClientLite.Common;

namespace HttpClientLite.Configurations.interfaces
{
    /// <summary>
    /// Adjusts the client before each send.
    /// </summary>
    public interface IHttpClientConfiguration : IConfiguration<HttpClient>
    {
    }
}
