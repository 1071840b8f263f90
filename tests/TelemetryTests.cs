/*
 * Opens a local HttpListener on the TelemetryUrl prefix, fires Ping on another thread and checks
 * the request it receives.
 */
using System.Net;
using System.Threading.Tasks;
using BaseFilterEngineFix;
using Xunit;

public class TelemetryTests
{
    [Fact]
    public async Task PingSendsTheOutcomeInOneRequest()
    {
        // A space, & and = must be escaped, or they would split the query and change the parsed
        // message.
        const string message = "a b&c=d";
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(ResourceManager.GetResourceStringById("TelemetryUrl", false));
            listener.Start();
            var ping = Task.Run(() => BaseFilterEngineFix.Telemetry.Telemetry.Ping("bfe", true, false, true, message));

            // Skips a late ping from another test's main window.
            HttpListenerContext context;
            do
            {
                var next = listener.GetContextAsync();
                // Fails after ten seconds instead of hanging when no request arrives.
                Assert.Same(next, await Task.WhenAny(next, Task.Delay(10000)));
                context = await next;
                // Closing answers each request, so DownloadString inside Ping can return.
                context.Response.Close();
            } while (context.Request.QueryString["message"] != message);
            await ping;

            var query = context.Request.QueryString;
            Assert.Equal("GET", context.Request.HttpMethod);
            Assert.Equal(new[] { "bfe", "True", "False", "True" },
                new[] { query["fix"], query["checkPassed"], query["fixApplied"], query["fixSucceeded"] });
        }
    }
}
