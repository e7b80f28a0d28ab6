using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Whether a password appears in the known breaches of the public Pwned Passwords service.
    /// Only the first five characters of the password's SHA-1 hash are sent; the service answers
    /// every hash with that prefix and the match is made here.
    /// </summary>
    public static class PwnedManager
    {
        private const string RANGE_URL = "https://api.pwnedpasswords.com/range/";

        private const int TIMEOUT = 10000;

        public static PasswordPwnedResult IsPasswordPwned(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordPwnedResult.NotPwned;
            }

            string hash;
            using (var sha1 = SHA1.Create())
            {
                hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
            }

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(RANGE_URL + hash.Substring(0, 5));
                request.Timeout = TIMEOUT;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line is the rest of a hash and its count: "SUFFIX:COUNT".
                        if (line.StartsWith(hash.Substring(5) + ":", StringComparison.OrdinalIgnoreCase))
                        {
                            return PasswordPwnedResult.Pwned;
                        }
                    }
                }

                return PasswordPwnedResult.NotPwned;
            }
            catch (WebException exception) when (exception.Status == WebExceptionStatus.Timeout)
            {
                return PasswordPwnedResult.TimedOut;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception.Message, false);
                return PasswordPwnedResult.Error;
            }
        }
    }
}
