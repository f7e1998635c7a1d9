/*
 * Reports whether the device currently has internet and location access.
 */
namespace Common
{
    public interface IConnectivityService
    {
        bool HasInternetConnection { get; }
        bool HasGpsAccess { get; }
    }
}
