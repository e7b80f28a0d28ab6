// Stand-in for Daldevel.Hub.Lucid.Clients, the client of the maker's account server (not here):
// the one call the program makes, asked of that server over the caller's HttpClient (whose
// handler signs the request in), with its JSON reply read into EncryptionContext.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Daldevel.Hub.Lucid.Clients
{
    public class EncryptionContext
    {
        public string EncryptedPrivateKey { get; set; }

        public string DerivationParams { get; set; }

        public string PublicKey { get; set; }
    }

    public class LucidClient
    {
        private readonly string baseUrl;
        private readonly HttpClient httpClient;

        public LucidClient(string baseUrl, HttpClient httpClient)
        {
            this.baseUrl = baseUrl;
            this.httpClient = httpClient;
        }

        public EncryptionContext ApiV1AccountEncryptionContext()
        {
            // Off the caller's thread: the client's handler awaits on the caller's context.
            var response = Task.Run(() => httpClient.GetAsync(new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), "api/v1/account/encryption-context"))).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("The account server answered " + (int)response.StatusCode + ": " + body);
            }
            return JsonConvert.DeserializeObject<EncryptionContext>(body);
        }
    }
}
