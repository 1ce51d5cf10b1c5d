// Replaces the AspNetCore.HealthChecks.UI library, which is not served here. Nothing is stored:
// the database name is accepted and unused, and at every request the page at UIPath fetches each
// endpoint listed under "HealthChecks-UI:HealthChecks" and shows what it answers.
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using static System.Net.WebUtility;

namespace HealthChecks.UI.Configuration
{
    public class Options
    {
        /// <summary>
        /// The library's Options also carries ApiPath, WebhookPath and other paths. This stub
        /// offers only UIPath, with the same default.
        /// </summary>
        public string UIPath { get; set; } = "/healthchecks-ui";
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HealthChecksUIServiceCollectionExtensions
    {
        public static IServiceCollection AddHealthChecksUI(this IServiceCollection services, string databaseName = "healthchecksdb")
        {
            // Unlike the library, no background service polls the configured endpoints on an
            // interval. Only the HTTP client factory is registered.
            return services.AddHttpClient();
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class HealthChecksUIApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseHealthChecksUI(this IApplicationBuilder app, Action<Options> setupOptions)
        {
            var options = new Options();
            setupOptions(options);
            return app.Map(options.UIPath, ui => ui.Run(async context =>
            {
                var client = context.RequestServices.GetRequiredService<IHttpClientFactory>().CreateClient();
                var endpoints = context.RequestServices.GetRequiredService<IConfiguration>().GetSection("HealthChecks-UI:HealthChecks").GetChildren();
                var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Health Checks</title></head><body><h1>Health Checks</h1>");
                foreach (var endpoint in endpoints)
                {
                    html.Append($"<h2>{HtmlEncode(endpoint["Name"])} ({HtmlEncode(endpoint["Uri"])}): ");
                    try
                    {
                        // An unhealthy endpoint answers 503 with the same report.
                        using var response = await client.GetAsync(endpoint["Uri"]);
                        using var report = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                        html.Append($"{HtmlEncode(report.RootElement.GetProperty("status").GetString())}</h2><table><tr><th>Name</th><th>Status</th><th>Description</th></tr>");
                        foreach (var entry in report.RootElement.GetProperty("entries").EnumerateObject())
                        {
                            var description = entry.Value.TryGetProperty("description", out var text) ? text.GetString() : "";
                            html.Append($"<tr><td>{HtmlEncode(entry.Name)}</td><td>{HtmlEncode(entry.Value.GetProperty("status").GetString())}</td><td>{HtmlEncode(description)}</td></tr>");
                        }
                        html.Append("</table>");
                    }
                    catch (Exception ex)
                    {
                        html.Append($"Down</h2><p>{HtmlEncode(ex.Message)}</p>");
                    }
                }
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(html.Append("</body></html>").ToString());
            }));
        }
    }
}
