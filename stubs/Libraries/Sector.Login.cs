// Replaces the Sector.Login library, which is not served here: the password grant against the
// authority, through IdentityModel.
using IdentityModel.Client;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sector.Login
{
    public class LoginDiscovery
    {
        private static readonly HttpClient _client = new HttpClient();

        private readonly string _authority;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public LoginDiscovery(string authority, string clientId, string clientSecret)
        {
            _authority = authority;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// Reads the authority's discovery document, then asks its token endpoint for a password
        /// grant; returns the access token and throws on any error.
        /// </summary>
        public async Task<string> RequestPassword(string userName, string password, string scope)
        {
            var discovery = await _client.GetDiscoveryDocumentAsync(_authority);
            if (discovery.IsError)
                throw new Exception(discovery.Error);

            var response = await _client.RequestPasswordTokenAsync(new PasswordTokenRequest
            {
                Address = discovery.TokenEndpoint,
                ClientId = _clientId,
                ClientSecret = _clientSecret,
                UserName = userName,
                Password = password,
                Scope = scope
            });
            if (response.IsError)
                throw new Exception(response.Error);

            return response.AccessToken;
        }
    }
}
