/*
 * Contract for applying settings to an object of type T.
 */
namespace HttpClientLite.Common
{
    public interface IConfiguration<T>
    {
        void Configure(T configurationObject);
    }
}
