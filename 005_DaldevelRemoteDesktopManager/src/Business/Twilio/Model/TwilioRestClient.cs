namespace Daldevel.RemoteDesktopManager.Business.Twilio.Model
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Minimal client of the Twilio REST API (2010-04-01): send an SMS and read the account.
    /// Calls are synchronous; failures do not throw but come back in the result's ErrorMessage.
    /// </summary>
    public class TwilioRestClient
    {
        private const string BaseUrl = "https://api.twilio.com/2010-04-01/Accounts/";

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private readonly string accountSid;
        private readonly string authToken;

        public TwilioRestClient(string accountSid, string authToken)
        {
            this.accountSid = accountSid;
            this.authToken = authToken;
        }

        public Message SendMessage(string from, string to, string body)
        {
            var form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("From", from ?? string.Empty),
                new KeyValuePair<string, string>("To", to ?? string.Empty),
                new KeyValuePair<string, string>("Body", body ?? string.Empty),
            });

            return this.Execute<Message>(HttpMethod.Post, Uri.EscapeDataString(this.accountSid ?? string.Empty) + "/Messages.json", form,
                (message, code, error) => { message.ErrorCode = code; message.ErrorMessage = error; });
        }

        public Account GetAccount()
        {
            return this.Execute<Account>(HttpMethod.Get, Uri.EscapeDataString(this.accountSid ?? string.Empty) + ".json", null,
                (account, code, error) => { account.ErrorCode = code; account.ErrorMessage = error; });
        }

        private T Execute<T>(HttpMethod method, string path, HttpContent content, Action<T, int?, string> setError)
            where T : new()
        {
            var result = new T();
            try
            {
                using (var request = new HttpRequestMessage(method, BaseUrl + path))
                {
                    request.Content = content;
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((this.accountSid ?? string.Empty) + ":" + (this.authToken ?? string.Empty)));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    using (var response = Http.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<T>(text) ?? result;
                        }

                        // Twilio errors: { "code": 20003, "message": "Authenticate", "status": 401, ... }
                        int? code = null;
                        string message = null;
                        try
                        {
                            var error = JObject.Parse(text);
                            code = (int?)error["code"];
                            message = (string)error["message"];
                        }
                        catch (JsonException)
                        {
                        }

                        setError(result, code, string.IsNullOrEmpty(message) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : message);
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is InvalidOperationException || e is UriFormatException)
            {
                setError(result, null, e.Message);
            }

            return result;
        }
    }
}
