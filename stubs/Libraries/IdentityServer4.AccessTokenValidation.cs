// Replaces the IdentityServer4.AccessTokenValidation library, which is not served here: the
// options are handed on to JwtBearer. ApiSecret is kept but unused, as only JWTs are validated.
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace IdentityServer4.AccessTokenValidation
{
    public class IdentityServerAuthenticationOptions
    {
        public string Authority { get; set; }

        public bool RequireHttpsMetadata { get; set; } = true;

        public string ApiName { get; set; }

        public string ApiSecret { get; set; }
    }

    public static class IdentityServerAuthenticationExtensions
    {
        public static AuthenticationBuilder AddIdentityServerAuthentication(this AuthenticationBuilder builder, Action<IdentityServerAuthenticationOptions> configureOptions)
        {
            return builder.AddJwtBearer("Bearer", jwt =>
            {
                var options = new IdentityServerAuthenticationOptions();
                configureOptions(options);
                jwt.Authority = options.Authority;
                jwt.RequireHttpsMetadata = options.RequireHttpsMetadata;
                jwt.Audience = options.ApiName;
                // Claim types stay as issued ("email", "name").
                jwt.MapInboundClaims = false;
            });
        }
    }
}
