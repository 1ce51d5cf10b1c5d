// Stand-in for the sign-in authority (OAuthApi:Authority) and the notify service
// (LinkConfiguration:NotifyService), which can't be had here. It serves https://localhost:5001
// with the ASP.NET Core development certificate: discovery, JWKS and a password grant that signs
// RS256 tokens for the users of its appsettings.json, and a mail endpoint that prints each mail.
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;

var app = WebApplication.CreateBuilder(args).Build();
var key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
var users = app.Configuration.GetSection("Users").Get<List<User>>();
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

// Lists only the issuer, JWKS and token endpoint. OpenID Connect Discovery requires more fields,
// such as authorization_endpoint and response_types_supported.
app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => new
{
    issuer = BaseUrl(request),
    jwks_uri = BaseUrl(request) + "/jwks",
    token_endpoint = BaseUrl(request) + "/connect/token"
});

app.MapGet("/jwks", () =>
{
    var rsa = key.Rsa.ExportParameters(false);
    return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = key.KeyId, n = Base64UrlEncoder.Encode(rsa.Modulus), e = Base64UrlEncoder.Encode(rsa.Exponent) } } };
});

app.MapPost("/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    // The client_id and client_secret sent in the form are never checked, unlike an OAuth 2.0
    // token endpoint serving a confidential client.
    var user = users.FirstOrDefault(u => u.UserName == form["username"] && u.Password == form["password"]);
    if (form["grant_type"] != "password" || user == null)
        return Results.BadRequest(new { error = "invalid_grant" });

    var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = BaseUrl(request),
        Expires = DateTime.UtcNow.AddHours(1),
        SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256),
        Claims = new Dictionary<string, object>
        {
            ["aud"] = form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries),
            ["sub"] = user.UserName,
            ["name"] = user.Name,
            ["email"] = user.Email
        }
    });
    return Results.Ok(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.MapPost("/api/email", (Mail mail) =>
{
    if (string.IsNullOrEmpty(mail.EmailTo))
        return Results.BadRequest(new { error = "no recipient" });
    var attachments = mail.Attachments.Select(a => $"{a.Name} ({a.MediaType}, {a.Value.Length} bytes)");
    Console.WriteLine($"mail to {mail.EmailTo} ({mail.Name}), subject \"{mail.Subject}\", body {mail.Html.Length} chars, attachments: {string.Join(", ", attachments)}");
    return Results.Ok();
});

app.MapGet("/hc/ping", () => "pong");

app.Run();

record User(string UserName, string Password, string Email, string Name);

record Attachment(string Name, string MediaType, byte[] Value);

record Mail(string EmailTo, string Name, string Subject, string Html, List<Attachment> Attachments);
