/*
 * Configures the host. It binds settings once at construction, registers the email sender,
 * metrics, MVC, bearer token validation, health checks and optional Swagger, then builds the
 * request pipeline. Order in Configure matters, because each middleware sees only the requests
 * that earlier stages pass on.
 */
using IdentityServer4.AccessTokenValidation;
using ShareService.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Prometheus;
using ShareService.Settings;
using Sector.Notify;

namespace ShareService
{

    public class Startup
    {
        public IConfiguration Configuration { get; }

        private OauthApiSettings OauthSettings { get; }

        private LinkConfiguration LinkSettings { get; }

        private bool IsSwaggerEnabled { get; }

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
            // Get returns null for an absent section, so a missing OAuthApi or LinkConfiguration
            // section fails with a null reference here or in ConfigureServices.
            OauthSettings   = Configuration.GetSection("OAuthApi").Get<OauthApiSettings>();
            LinkSettings    = Configuration.GetSection("LinkConfiguration").Get<LinkConfiguration>();
            IsSwaggerEnabled = Configuration.GetValue<bool>("EnableSwagger"); 

            // Sets the notify service URLs through a static call before ConfigureServices
            // registers EmailSender.
            EmailSender.SetNotifyService(LinkSettings.NotifyService);
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // A single prebuilt instance is registered, so the counters are created only once for
            // the whole process.
            services.AddSingleton<IPrometheusMetrics>(new PrometheusMetrics());
            services.AddSingleton<IEmailSender, EmailSender>();

            // Endpoint routing is switched off because the pipeline ends in UseMvc. Newtonsoft
            // skips reference loops instead of throwing during serialization.
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson(options => options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore)
                             .SetCompatibilityVersion(CompatibilityVersion.Version_2_2); 

            // Bearer tokens are validated against the same Authority that the login action
            // requests tokens from.
            services.AddAuthentication("Bearer").AddIdentityServerAuthentication(options =>
            {
                options.Authority = OauthSettings.Authority;
                options.RequireHttpsMetadata = true;
                options.ApiName = OauthSettings.ApiName;
                options.ApiSecret = "API_SECRET_PLACEHOLDER";
            });


            // object for output to endpoint
            var dict = new Dictionary<string, object>
            {
                {"version", Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion}
            };

            services.AddHealthChecks()                               
                .AddUrlGroup(new Uri(OauthSettings.Authority + "/hc/ping"), name: "account: " + OauthSettings.Authority, tags: new string[] { "account" })
                .AddCheck("Notify: " + LinkSettings.PrintUrlsNotify(), new NotifyServiceHealthCheck(LinkSettings))
                .AddCheck("Version", () => HealthCheckResult.Healthy((dict.Values.First() as string), dict), new string[] { "version" });

            services.AddHealthChecksUI("healthchecksdb");

            if (IsSwaggerEnabled)
                services.AddSwaggerDocumentation();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseHsts();
            }

            // This is registered after the developer exception page, so exceptions from later
            // stages are caught here first and do not reach that page.
            app.UseLocalExceptionHandler();
            app.UseDefaultFiles();
            // Requests for existing static files are answered here, before HTTPS redirection and
            // authentication run.
            app.UseStaticFiles();
            app.UseHttpsRedirection();
            // This must come before UseMvc so that User and its claims are set when Authorize is
            // checked.
            app.UseAuthentication();


            if (IsSwaggerEnabled)
                app.UseSwaggerDocumentation();

            app.UseHealthChecks("/hc", new HealthCheckOptions()
            {
                Predicate = _ => true, 
                ResponseWriter = HealthChecks.UI.Client.UIResponseWriter.WriteHealthCheckUIResponse
            });

            app.UseHealthChecksUI(config => { config.UIPath = "/hc-ui"; });

            app.UseMetricServer("/metrics"); 
            // This sits after the health check, UI and metric endpoints, so requests answered by
            // those earlier endpoints are not measured.
            app.UseHttpMetrics();            

            app.UseMvc();

        }
    }
}
