/*
 * Wraps the Key Vault client calls used to read secrets. InitializeClient returns a client whose
 * authentication callback obtains tokens with a client ID and secret. The three retrieval methods
 * take that client and return a pair of result and error message, where an empty message means
 * success. Key Vault errors are logged and turned into that message alongside an empty placeholder
 * result, while any other exception reaches the caller.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Microsoft.Azure.KeyVault;
    using Microsoft.Azure.KeyVault.Models;
    using Microsoft.IdentityModel.Clients.ActiveDirectory;
    using Microsoft.Rest.Azure;
    using System;
    using System.Threading.Tasks;

    public static class AzureKeyVaultManager
    {
        public static KeyVaultClient InitializeClient(string clientID, string clientSecret)
        {
            // The callback runs whenever the client needs a token, using the authority and
            // resource the service asks for, and it builds a new authentication context each time.
            var kv = new KeyVaultClient(
                   async (string authority, string resource, string scope) =>
                   {
                       var clientCred = new ClientCredential(clientID, clientSecret);
                       var authenticationContext = new AuthenticationContext(authority, null);

                       var result = await authenticationContext.AcquireTokenAsync(resource, clientCred);

                       return result.AccessToken;
                   });

            return kv;
        }

        public static async Task<Tuple<IPage<SecretItem>, string>> RetrieveFirstPageSecrets(string url, KeyVaultClient client)
        {
            IPage<SecretItem> secretList = new Page<SecretItem>();

            try
            {
                // ConfigureAwait(false) lets the continuation resume on any thread instead of the
                // caller's synchronization context.
                secretList = await client.GetSecretsAsync(url).ConfigureAwait(false);
            }
            catch (KeyVaultErrorException kvex)
            {
                LogManager.LogError(kvex);
                return new Tuple<IPage<SecretItem>, string>(secretList, kvex.Message);
            }

            return new Tuple<IPage<SecretItem>, string>(secretList, string.Empty);
        }

        public static async Task<Tuple<IPage<SecretItem>, string>> RetrieveNextPageSecrets(string url, KeyVaultClient client)
        {
            IPage<SecretItem> secretList = new Page<SecretItem>();

            try
            {
                // Takes the next-page link returned with a previous page, not the vault address.
                secretList = await client.GetSecretsNextAsync(url).ConfigureAwait(false);
            }
            catch (KeyVaultErrorException kvex)
            {
                LogManager.LogError(kvex);
                return new Tuple<IPage<SecretItem>, string>(secretList, kvex.Message);
            }

            return new Tuple<IPage<SecretItem>, string>(secretList, string.Empty);
        }

        public static async Task<Tuple<SecretBundle, string>> RetrieveSecret(string url, KeyVaultClient client)
        {
            SecretBundle secret = new SecretBundle();

            try
            {
                secret = await client.GetSecretAsync(url).ConfigureAwait(false);
            }
            catch (KeyVaultErrorException kvex)
            {
                LogManager.LogError(kvex);
                return new Tuple<SecretBundle, string>(secret, kvex.Message);
            }

            return new Tuple<SecretBundle, string>(secret, string.Empty);
        }
    }
}
