// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: nothing is sent; tracked events stay in a list.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }

        public static void SetUserId(string userId) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        // What the app tracked, in order.
        public static readonly List<(string Name, IDictionary<string, string> Properties)> Events = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
                Events.Add((name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
