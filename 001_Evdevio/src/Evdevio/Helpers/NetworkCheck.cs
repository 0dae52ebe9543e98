/*
 * Returns true only for full internet access; constrained or local-only access gives false.
 */
using Xamarin.Essentials;

namespace Evdevio.Helpers
{
    public static class NetworkCheck
    {
        public static bool IsInternet()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
