namespace Daldevel.Utils
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Network helpers.
    /// </summary>
    public static class NetworkUtils
    {
        private const string PublicIPServiceUrl = "http://checkip.dyndns.org/";

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// The public (Internet-facing) IPv4 address of this machine, as the checkip.dyndns.org
        /// page reports it ("Current IP Address: x.x.x.x"). Empty when it cannot be found out
        /// (no network, service down); the address is looked up on every call.
        /// </summary>
        public static string GetPublicIPAddress()
        {
            try
            {
                var page = Http.GetStringAsync(PublicIPServiceUrl).GetAwaiter().GetResult();
                var match = Regex.Match(page ?? string.Empty, @"Address:\s*([0-9a-fA-F:.]+)");
                if (match.Success && IPAddress.TryParse(match.Groups[1].Value, out var address))
                {
                    return address.ToString();
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is InvalidOperationException)
            {
            }

            return string.Empty;
        }
    }
}
