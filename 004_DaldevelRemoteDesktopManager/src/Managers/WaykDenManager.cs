/*
 * Keeps one Credential per tenant GUID for the process lifetime, creating it on first request with
 * its own token store and wiring its events. When a credential initializes against a cloud
 * authority, the client ID from the cloud login parameters is filled in.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.WaykDen;
using Daldevel.WaykDen.Credentials;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class WaykDenManager
    {
        private static Dictionary<Guid, Credential> credentials;

        static WaykDenManager()
        {
            credentials = new Dictionary<Guid, Credential>();
        }

        public static Credential GetCredential(Guid id)
        {
            // The first lookup skips the lock for the common hit. The second, inside the lock,
            // stops two callers racing on a new ID from creating two credentials.
            if (credentials.TryGetValue(id, out var value))
                return value;

            lock (credentials)
            {
                if (credentials.TryGetValue(id, out value))
                    return value;

                value = new Credential(new WebAuthenticationProvider(), new TokenStore(id));
                value.Initializing += Credential_Initializing;
                value.Authenticated += Credential_Authenticated;

                credentials.Add(id, value);
            }

            return value;
        }

        public static bool IsCloudAuthority(LoginAuthenticationParameters parameters)
        {
            // Only an absolute URI whose lowercased host begins with the fixed prefix counts.
            // Relative or unparsable authorities return false.
            if (Uri.TryCreate(parameters.Authority, UriKind.Absolute, out var uri) && (uri.Host.ToLowerInvariant().StartsWith("login.daldevel")))
                return true;

            return false;
        }

        private static void Credential_Authenticated(bool success, string email)
        {

        }

        private static void Credential_Initializing(LoginAuthenticationParameters parameters)
        {
            if (IsCloudAuthority(parameters))
            {
                parameters.ClientId = CloudManager.GetLoginParameters().ClientID;
            }
        }
    }
}
