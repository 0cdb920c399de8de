using System.Net.Http;
using HttpClientLite.Common;

namespace HttpClientLite.Configurations.interfaces
{
    /// <summary>
    /// Adjusts the request before it is sent.
    /// </summary>
    public interface IRequestMessageConfiguration : IConfiguration<HttpRequestMessage>
    {
    }
}
