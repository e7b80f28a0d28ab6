using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    /// <summary>
    /// The claims of an identity token, read once its issuer, audience, lifetime and signature
    /// (against the provider's key set) are checked.
    /// </summary>
    public class UserClaims
    {
        private readonly Dictionary<string, string> claims;

        private UserClaims(IEnumerable<System.Security.Claims.Claim> tokenClaims)
        {
            claims = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var claim in tokenClaims)
            {
                if (!claims.ContainsKey(claim.Type))
                {
                    claims.Add(claim.Type, claim.Value);
                }
            }
        }

        /// <summary>
        /// Null when the token is missing or does not validate.
        /// </summary>
        public static UserClaims FromIdentityToken(string identityToken, string clientId, Endpoints endpoints)
        {
            if (string.IsNullOrEmpty(identityToken) || endpoints == null)
            {
                return null;
            }

            try
            {
                var keySet = new JsonWebKeySet(JsonConvert.SerializeObject(endpoints.KeySet));
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = endpoints.Issuer,
                    ValidAudience = clientId,
                    IssuerSigningKeys = keySet.GetSigningKeys()
                };

                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                handler.ValidateToken(identityToken, parameters, out SecurityToken token);
                return new UserClaims(((JwtSecurityToken)token).Claims);
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// The value of the first claim of that type; null when there is none.
        /// </summary>
        public string GetClaimValue(string claimType)
        {
            return claims.TryGetValue(claimType, out var value) ? value : null;
        }
    }
}
