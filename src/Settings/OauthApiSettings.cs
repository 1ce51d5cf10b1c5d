/*
 * Bound from the OAuthApi section, holding the Authority URL, the API name and MyUrl.
 */
namespace ShareService.Settings
{
    public class OauthApiSettings
    {
        public string Authority { get; set; }

        public string ApiName { get;set; }

        public string MyUrl { get; set; }
    }
}
