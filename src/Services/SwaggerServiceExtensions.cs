/*
 * Registers and serves the OpenAPI description and Swagger UI for the service; Startup calls both
 * methods only when EnableSwagger is set. The generator declares a bearer token scheme so the UI
 * can send an Authorization header. It also reads the XML documentation file so the UI shows the
 * summary comments written on the controllers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace ShareService.Services
{
    public static class SwaggerServiceExtensions
    {
        public static IServiceCollection AddSwaggerDocumentation(this IServiceCollection services)
        {
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "ShareService", Version = "v1" });
                // The scheme is declared as an API key in the Authorization header, so the UI
                // sends the typed text verbatim and the user must include the Bearer prefix.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = "JWT Authorization header using the Bearer scheme. Example: \"Authorization: Bearer {token}\" You can get dev {token} from https://auth-test.example/Home/About",
                    Scheme = "Bearer",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.ApiKey
                });

                // The requirement is global and lists no scopes, so every operation in the UI
                // shows the padlock and sends the token once it is entered.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement()
                {
                    { new OpenApiSecurityScheme()
                        {
                            Reference = new OpenApiReference()
                            {
                                Type = ReferenceType.SecurityScheme,
                                Id = "Bearer"
                            },
                            Scheme = "oauth2",
                            Name = "Bearer",
                            In = ParameterLocation.Header,
                        },
                        new List<string>() {}
                    }
                });

                //Set the comments path for the swagger json and ui.
                var basePath = AppContext.BaseDirectory;
                // The path is resolved next to the application binaries rather than the working
                // directory.
                var xmlPath = Path.Combine(basePath, "ShareService.xml");
                c.IncludeXmlComments(xmlPath);
            });

            return services;
        }

        public static IApplicationBuilder UseSwaggerDocumentation(this IApplicationBuilder app)
        {
            app.UseSwagger();

            app.UseSwaggerUI(c =>
            {
                // This path matches the default route at which UseSwagger serves the v1 document.
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "ShareService");
                //Traverses the API model, expanding elements by default. Valid values are "None", "List" and "Full"
                c.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.List);
            });

            return app;
        }
    }
}
