/*
 * Fetches a username and password from a CyberArk AIM web service. It first asks the user for a
 * reason through the UI service, then builds the query URL. When configured, it attaches a client
 * certificate found by thumbprint. The GET runs on a worker task, and the caller waits up to ten
 * seconds for the JSON reply. Failures, a cancelled prompt and timeouts end in null, except a
 * UserCancelConnectionException raised inside the try, which the filter lets through.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class CyberArkAimManager
    {
        /// <summary>
        /// {5} is either empty or a ready-made "&amp;Reason=..." fragment, so the reason parameter
        /// appears only when one was given.
        /// </summary>
        private const string GET_PASSWORD = "{0}/AIMWebService/api/Accounts?AppID={1}&Safe={2}&Folder={3}&Object={4}{5}";

        public static Business.CyberArkAimPassword GetPassword(CyberArkAimParameter parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            // The prompt comes before any network work, so cancelling it returns null without
            // sending a request.
            var reasonResult = Kernel.UIService.PromptCyberArkAIMReason();

            if (reasonResult.Canceled)
            {
                return null;
            }

            // An empty Folder becomes "Root". Object is escaped with EscapeUriString and the
            // reason with EscapeDataString, while the other values go in as given; for example,
            // reason "audit" appends "&Reason=audit".
            var fullurl = string.Format(GET_PASSWORD, parameters.AimUrl, parameters.AppID, parameters.Safe, string.IsNullOrEmpty(parameters.Folder) ? "Root" : parameters.Folder, Uri.EscapeUriString(parameters.Object), string.IsNullOrEmpty(reasonResult.Result) ? string.Empty : "&Reason=" + Uri.EscapeDataString(reasonResult.Result));

            try
            {
                var httpClientHandler = new HttpClientHandler();

                // A certificate is chosen by thumbprint only in Thumbprint mode with a non-empty
                // thumbprint; otherwise Automatic lets the handler pick one.
                if (parameters.CertificateMode == CyberArkAimCertificateMode.Thumbprint && !string.IsNullOrEmpty(parameters.CertificateThumbprint))
                {
                    httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;

                    var certConfiguration = new CertificateSecurityProviderConfiguration
                    {
                        Thumbprint = parameters.CertificateThumbprint
                    };

                    var certificate = Kernel.CertificateService.FindCertificate(certConfiguration);
                    if (certificate == null)
                    {
                        LogManager.LogDebug("CyberArkAIM: No matching certificate found.");
                        return null;
                    }

                    httpClientHandler.ClientCertificates.Add(certificate);
                }
                else
                {
                    httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                }

                var httpClient = new HttpClient(httpClientHandler);
                httpClient.Timeout = new TimeSpan(0, 0, 0, 10);

                CyberArkAimPassword result = null;

                // The task writes the captured result variable, and Wait(10000) blocks the caller;
                // if the wait runs out first, null is returned. A non-OK status is only logged,
                // and its body is still read.
                Task.Run(() => 
                {
                    HttpResponseMessage content = null;

                    try
                    {
                        content = httpClient.GetAsync(fullurl).Result;

                        if (content.StatusCode != HttpStatusCode.OK)
                        {
                            LogManager.LogDebug("CyberArkAIM: StatusCode not OK.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    if (content == null)
                    {
                        return;
                    }

                    var stream = content.Content.ReadAsStreamAsync().Result;

                    if (stream == null)
                    {
                        LogManager.LogDebug("CyberArkAIM: Empty stream.");
                    }

                    using (var streamReader = new StreamReader(stream))
                    {
                        var json = JObject.Parse(streamReader.ReadToEnd());

                        result = new Business.CyberArkAimPassword
                        {
                            Username = json["UserName"].Value<string>(),
                            Password = json["Content"].Value<string>()
                        };
                    }

                }).Wait(10000);

                return result;
            }
            catch (Exception ex) when (!(ex is UserCancelConnectionException))
            {
                // An AggregateException from a faulted task, such as a JSON parse error, is logged
                // here and ends in null.
                LogManager.LogDebug(ex);
            }

            return null;
        }
    }
}
