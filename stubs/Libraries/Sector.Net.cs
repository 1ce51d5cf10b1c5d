// Replaces the Sector.Net library, which is not served here: the user data read from token claims.
using System.Collections.Generic;
using System.Linq;

namespace Sector.Net.Models
{
    public class ClaimsData
    {
        public string Email { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Email comes from the "email" claim, Name from the "name" claim.
        /// </summary>
        public static ClaimsData Create(IEnumerable<KeyValuePair<string, string>> claims)
        {
            return new ClaimsData
            {
                Email = claims.FirstOrDefault(t => t.Key == "email").Value,
                Name = claims.FirstOrDefault(t => t.Key == "name").Value
            };
        }
    }
}
