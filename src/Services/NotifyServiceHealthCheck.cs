/*
 * Health check that probes every configured notify service URL in turn and reports Unhealthy with
 * the list of those that failed. A URL counts as failed on a non-success status or on an
 * HttpRequestException such as a refused connection.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using ShareService.Settings;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ShareService.Services
{
    /// <summary>
    /// Healthy when every notify service answers "/hc/ping" with a success status.
    /// </summary>
    public class NotifyServiceHealthCheck : IHealthCheck
    {
        /// <summary>
        /// A single client is shared by every instance and every call, so checks do not build a new
        /// client each time.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        private LinkConfiguration _linkSettings;

        public NotifyServiceHealthCheck(LinkConfiguration linkSettings)
        {
            _linkSettings = linkSettings;
        }

        public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            var failed = new List<string>();
            // The loop goes on after a failure, so the message names all failing URLs. An empty
            // list leaves nothing failed and gives Healthy.
            foreach (var url in _linkSettings.NotifyService)
            {
                try
                {
                    using (var response = await _client.GetAsync(url + "/hc/ping", cancellationToken))
                    {
                        if (!response.IsSuccessStatusCode)
                            failed.Add(url);
                    }
                }
                catch (HttpRequestException)
                {
                    failed.Add(url);
                }
            }

            // Example: with URLs a and b, where b refuses connections, the result is Unhealthy
            // with "Not answering: b".
            return failed.Count == 0
                ? HealthCheckResult.Healthy()
                : HealthCheckResult.Unhealthy("Not answering: " + string.Join(",", failed));
        }
    }
}
