/*
 * Keeps the in-memory list of per-user sign-in records, which hub code searches by email. It
 * chooses the login authority, client ID and redirect URL for a host. It also resolves each user's
 * token endpoint through OpenID Connect discovery and caches it on that user's record.
 */
using Daldevel.Cryptography;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldevel.Hub.Core.Authentication
{
    public static class LucidAuthenticationManager
    {
        /// <summary>
        /// Every lookup in the shown code takes the first record whose email matches exactly, so
        /// when two records share an email, only the earlier one is ever used.
        /// </summary>
        public static List<LucidAuthenticationInformation> LucidAuthenticationInformations { get; set; } = new List<LucidAuthenticationInformation>();
        public static global::Hub.Core.IHubCoreService HubCoreService { get; set; }

        /// <summary>
        /// Returns a tuple of authority, client ID and redirect URL. Passing isStaging alone is not
        /// enough, because the machine-name test must also pass.
        /// </summary>
        public static (string authority, string clientId, string redirectUrl) GetLoginParameters(string host, bool isStaging = false)
        {
            // Staging is chosen only on a machine whose name contains DALDEVEL and for a .xyz,
            // localhost or staging host.
            if (Environment.MachineName.ToUpper().Contains("DALDEVEL") && (host.ToLower().Contains(".xyz") || host.ToLower().Contains("localhost") || isStaging))
            {
                return ("https://login.staging.example", "YOUR_STAGING_CLIENT_ID", "https://login.staging.example/op/success");
            }
            else
            {
                return ("https://login.example", "YOUR_CLIENT_ID", "https://login.example/op/success");
            }
        }

        /// <summary>
        /// Returns an empty string when the user has no record or discovery fails. Otherwise
        /// discovery runs only once per record, and later calls return the cached value without any
        /// network request.
        /// </summary>
        public static async Task<string> GetTokenEndpoint(string username)
        {
            var lucidAuthInformation = LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username);
            if (lucidAuthInformation == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(lucidAuthInformation.TokenEndpoint))
            {
                var client = new HttpClient();
                // Discovery runs against the record's Authority. A document that is unreachable or
                // rejected by the DiscoveryPolicy shows up as IsError.
                var response = await client.GetDiscoveryDocumentAsync(
                    new DiscoveryDocumentRequest
                    {
                        Address = lucidAuthInformation.Authority,
                        Policy = new DiscoveryPolicy()
                    });

                if (response == null || response.IsError)
                {
                    return string.Empty;
                }

                lucidAuthInformation.TokenEndpoint = response.TokenEndpoint;
            }

            return lucidAuthInformation.TokenEndpoint;
        }
    }
}
