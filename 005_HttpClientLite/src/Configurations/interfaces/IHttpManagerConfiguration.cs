using HttpClientLite.Common;

namespace HttpClientLite.Configurations.interfaces
{
    /// <summary>
    /// Adjusts the manager before each send; it may change BaseAddress.
    /// </summary>
    public interface IHttpManagerConfiguration : IConfiguration<HttpManagerBase>
    {
    }
}
