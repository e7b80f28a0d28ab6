/*
 * Fetches server information from a web server by sending one GET request to ServerInfo.ashx under
 * a base address. The body is deserialized into WebServerInfo when it is XML. A thrown exception
 * becomes a WebServerInfo marked Failed, and a non-OK status or non-XML body gives null.
 */
using System;
using System.IO;
using System.Net;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSClient
    {
        private const string Content = "text/xml";
        private readonly string baseAddress;

        public RDMSClient(string baseAddress)
        {
            baseAddress = baseAddress.TrimEnd(new[] { '/' });
            this.baseAddress = baseAddress;
        }

        public WebServerInfo GetServerInfo()
        {
            var httpWebRequest = CreateAshxRequest(String.Format("{0}/{1}", this.baseAddress, "ServerInfo.ashx"), "GET");

            try
            {
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var stream = response.GetResponseStream();

                    // GetResponse throws WebException for error status codes, and the catch below
                    // handles those. This check rejects other success codes and a null stream.
                    if (stream != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        var responseStr = ReadResponse(stream);

                        if (SerializationManager.IsXml(responseStr))
                        {
                            return SerializationManager.LoadObjectFromString<WebServerInfo>(responseStr, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are returned inside the result rather than thrown, so callers must check
                // Failed.
                return new WebServerInfo() { Failed = true, Exception = ex };
            }

            return null;
        }

        private static String ReadResponse(Stream stream)
        {
            if (stream == null) return null;
            using (var sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }

        private HttpWebRequest CreateAshxRequest(String url, String verb)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = Content;
            httpWebRequest.Method = verb;
            // DefaultCredentials supplies the current process identity when the server asks for
            // authentication.
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;

            return httpWebRequest;
        }
    }
}
