using System;
using System.Net;

namespace BaseFilterEngineFix.Telemetry
{
    /// <summary>
    /// Reports an outcome with one HTTP GET to the TelemetryUrl string; errors reach the caller.
    /// </summary>
    public static class Telemetry
    {
        public static void Ping(string shortName, bool checkPassed, bool fixApplied, bool fixSucceeded, string message)
        {
            var query = string.Format("?fix={0}&checkPassed={1}&fixApplied={2}&fixSucceeded={3}&message={4}",
                Uri.EscapeDataString(shortName), checkPassed, fixApplied, fixSucceeded, Uri.EscapeDataString(message));
            using (var client = new WebClient())
            {
                client.DownloadString(ResourceManager.GetResourceStringById("TelemetryUrl", false) + query);
            }
        }
    }
}
