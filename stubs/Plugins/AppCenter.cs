// Stand-in for Microsoft.AppCenter (.Analytics, .Crashes), a telemetry service that no registry
// here serves: Start only notes that it was called and sends nothing anywhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Started { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Started = true;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
