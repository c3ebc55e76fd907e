// Stand-in for Microsoft.AppCenter.Analytics (App Center's analytics service is not served here):
// TrackEvent writes the event to the trace output instead of sending it, while enabled.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static bool IsEnabled { get; private set; }

        public static System.Threading.Tasks.Task SetEnabledAsync(bool enabled)
        {
            IsEnabled = enabled;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (IsEnabled) Trace.WriteLine("Analytics: " + name + (properties == null ? "" : " " + string.Join(", ", properties.Select(x => x.Key + "=" + x.Value))));
        }
    }
}
