/*
 * Integration tests that run the service in-process through WebApplicationFactory and call it over
 * HTTP, checking status codes, bodies, health reports, metrics and the Swagger document.
 * ServiceFactory lays in-memory settings over the app's configuration. Its public constructor
 * builds the fixture shared by the whole class, while one test builds its own factory whose notify
 * URL points at an unreachable port. Counters are read before and after an action and compared by
 * difference, so the asserts do not depend on counts left by earlier tests.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Sector.Notify;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// EmailSender's notify URLs and Console.Out are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShareService.Tests
{
    /// <summary>
    /// The service as Program and Startup join it, on loopback Kestrel (port 5010), talking to the
    /// stand-in server that run.sh starts on https://localhost:5001.
    /// </summary>
    public class ServiceFactory : WebApplicationFactory<Startup>
    {
        private readonly Dictionary<string, string> _settings;

        /// <summary>
        /// The health UI stub fetches this Uri over real HTTP, so the fixture's own /hc must be
        /// served by Kestrel on port 5010 for the UI page to show it.
        /// </summary>
        public ServiceFactory() : this(new() { ["HealthChecks-UI:HealthChecks:0:Uri"] = "http://localhost:5010/hc" })
        {
            // Only this constructor calls UseKestrel. Factories made with the internal constructor
            // serve in memory and do not claim port 5010.
            UseKestrel(5010);
        }

        internal ServiceFactory(Dictionary<string, string> settings)
        {
            _settings = settings;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Sources added here come after the app's own, so their keys override the same keys.
            // For example, "LinkConfiguration:NotifyService:0" replaces only element 0 of that
            // list.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(_settings));
        }
    }

    public class ServiceTests : IClassFixture<ServiceFactory>
    {
        private readonly HttpClient _client;

        public ServiceTests(ServiceFactory factory)
        {
            _client = factory.CreateClient();
        }

        private async Task<string> LoginAsync(string password)
        {
            // The body is returned whatever the status, so callers get either the token text or
            // the service's error string.
            var response = await _client.PostAsJsonAsync("/api/login", new { UserName = "alice", Password = password });
            return await response.Content.ReadAsStringAsync();
        }

        private static async Task<HttpResponseMessage> PostAsync(HttpClient client, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/post") { Content = JsonContent.Create(new { EmailTo = "x@example.com", Subject = "s" }) };
            // A null token sends no Authorization header, which the post test uses to expect 401.
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await client.SendAsync(request);
        }

        private static async Task<double> MetricAsync(HttpClient client, string name)
        {
            var text = await client.GetStringAsync("/metrics");
            // Takes the value after the metric name at the start of a line in the text exposition,
            // so "share_email_fail 3" gives 3. InvariantCulture lets a decimal point parse under
            // any locale. A missing metric gives an empty group, and double.Parse throws.
            return double.Parse(Regex.Match(text, $"^{name} (\\S+)$", RegexOptions.Multiline).Groups[1].Value, CultureInfo.InvariantCulture);
        }

        private static async Task<JsonElement> HealthEntriesAsync(HttpClient client)
        {
            var response = await client.GetAsync("/hc");
            // GetAsync does not throw on an error status, so an unhealthy report sent with 503 is
            // still parsed.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("entries");
        }

        [Fact]
        public async Task Ping_ExceptionIsWrittenToConsoleAndGives500()
        {
            var console = new StringWriter();
            var stdout = Console.Out;
            // Redirecting Console.Out captures what the service writes while it handles the
            // failing ping.
            Console.SetOut(console);
            try
            {
                var response = await _client.GetAsync("/api/ping/x");
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                // An empty body shows that the exception detail is not returned to the caller.
                Assert.Equal("", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                // Restored in finally, so a failed assert does not leave later tests writing into
                // this StringWriter.
                Console.SetOut(stdout);
            }
            Assert.Contains("Ping exception", console.ToString());
        }

        [Fact]
        public async Task Login_GivesJwt_WrongPasswordGivesError()
        {
            // A compact JWT has three dot-separated parts: header, payload and signature.
            Assert.Equal(3, (await LoginAsync("alice-pass")).Split('.').Length);
            Assert.Equal("Ошибка авторизации", await LoginAsync("wrong"));
        }

        [Fact]
        public async Task Post_WithTokenSendsMail_WithoutTokenIs401()
        {
            // The fixture's server lives across the class's tests, so the counters are read first
            // and only the increase of one is asserted.
            var toUser = await MetricAsync(_client, "share_touser_success");
            var toSupport = await MetricAsync(_client, "share_tosupport_success");

            var response = await PostAsync(_client, await LoginAsync("alice-pass"));

            Assert.Equal("hello", await response.Content.ReadAsStringAsync());
            Assert.Equal(toUser + 1, await MetricAsync(_client, "share_touser_success"));
            Assert.Equal(toSupport + 1, await MetricAsync(_client, "share_tosupport_success"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync(_client, null)).StatusCode);
        }

        [Fact]
        public async Task NotifyUnreachable_PostGives500WithMessage_HealthIsUnhealthy()
        {
            // Element 0 of the notify list is pointed at port 1, so both the mail post and the
            // notify health ping fail.
            using var factory = new ServiceFactory(new() { ["LinkConfiguration:NotifyService:0"] = "https://localhost:1" });
            var client = factory.CreateClient();
            try
            {
                var fails = await MetricAsync(client, "share_email_fail");

                var response = await PostAsync(client, await LoginAsync("alice-pass"));

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                // This is EmailSender's error with the one configured URL joined in.
                Assert.Equal("No notify service accepted the message: https://localhost:1", await response.Content.ReadAsStringAsync());
                Assert.Equal(fails + 1, await MetricAsync(client, "share_email_fail"));
                var notify = (await HealthEntriesAsync(client)).GetProperty("Notify: https://localhost:1");
                Assert.Equal("Unhealthy", notify.GetProperty("status").GetString());
            }
            finally
            {
                EmailSender.SetNotifyService(new List<string> { "https://localhost:5001" });
            }
        }

        [Fact]
        public async Task HCPing_AnswersAliveWithCallerIp()
        {
            // The upper-case path checks that routing matches regardless of case.
            var body = JsonDocument.Parse(await _client.GetStringAsync("/HC/Ping")).RootElement;
            Assert.Equal("Alive", body.GetProperty("result").GetString());
            Assert.True(IPAddress.IsLoopback(IPAddress.Parse(body.GetProperty("requestIpAddress").GetString())));
        }

        [Fact]
        public async Task Health_ReportsThreeHealthyEntries_AndUIShowsThem()
        {
            var entries = await HealthEntriesAsync(_client);
            foreach (var name in new[] { "account: https://localhost:5001", "Notify: https://localhost:5001", "Version" })
                Assert.Equal("Healthy", entries.GetProperty(name).GetProperty("status").GetString());

            var page = await _client.GetStringAsync("/hc-ui");
            // Only the Uri of entry 0 is set by the fixture, so the name ShareService comes from
            // the service's own configuration.
            Assert.Contains("ShareService (http://localhost:5010/hc): Healthy", page);
            Assert.Contains("<td>Notify: https://localhost:5001</td><td>Healthy</td>", page);
        }

        [Fact]
        public async Task Metrics_ListsShareCountersAndHttpMetrics()
        {
            var text = await _client.GetStringAsync("/metrics");
            foreach (var name in new[] { "share_touser_success", "share_tosupport_success", "share_email_fail", "http_requests_received_total" })
                Assert.Contains(name, text);
        }

        [Fact]
        public async Task Swagger_ListsOperationsWithSummariesAndBearer()
        {
            var document = JsonDocument.Parse(await _client.GetStringAsync("/swagger/v1/swagger.json")).RootElement;
            var paths = document.GetProperty("paths");
            Assert.Equal("Возвращает наш переданный параметр", paths.GetProperty("/api/ping/{seed}").GetProperty("get").GetProperty("summary").GetString());
            Assert.Equal("Авторизация", paths.GetProperty("/api/login").GetProperty("post").GetProperty("summary").GetString());
            Assert.Equal("Отправка писем", paths.GetProperty("/api/post").GetProperty("post").GetProperty("summary").GetString());
            // The document must declare a Bearer security scheme among its components.
            Assert.True(document.GetProperty("components").GetProperty("securitySchemes").TryGetProperty("Bearer", out _));
            Assert.Contains("swagger-ui", await _client.GetStringAsync("/swagger/index.html"));
        }
    }
}
