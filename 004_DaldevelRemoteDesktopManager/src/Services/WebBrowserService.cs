/*
 * Gives the application its web helpers. URL extraction, OTP lookups, web reads and writes, and
 * auto-fill resolution go straight to WebBrowserManager, while building basic-auth URLs and
 * launching the browser are done here. Every OpenBrowser overload ends in the five-argument
 * version, which hands the URL to xdg-open and reports failures to the log and the UI.
 */
using System;
using System.Diagnostics;
using System.Net;
using Core;
using Daldevel.Analytics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class WebBrowserService : IWebBrowserService
    {
        private const string FIREFOX_APP_NAME = "Firefox";
        private const string GOOGLE_CHROME_APP_NAME = "Google Chrome";
        private const string OPERA_APP_NAME = "Opera";
        private const string SAFARI_APP_NAME = "Safari";

        public string ServiceName => "WebBrowserService";

        public string ExtractUrl(string url)
        {
            return WebBrowserManager.ExtractUrl(url);
        }

        public Connection FindOTPPrivateVaultSearch(IWebConnection webConnection)
        {
            return WebBrowserManager.FindOTPPrivateVaultSearch(webConnection);
        }

        public OtpResult GetOtpResult(IWebConnection webConnection)
        {
            return WebBrowserManager.GetOtpResult(webConnection);
        }

        public string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode)
        {
            // Without both a user name and a password, the URL is returned untouched.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return url;
            }

            Uri uri;
            try
            {
                uri = new Uri(url);
            }
            catch (UriFormatException ex)
            {
                // An unparsable URL is logged and returned as given instead of throwing.
                LogManager.LogError(ex);
                return url;
            }

            string user = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
            if (urlEncode)
            {
                user = Uri.EscapeDataString(user);
                password = Uri.EscapeDataString(password);
            }

            return uri.Scheme + "://" + user + ":" + password + "@" + uri.Authority + uri.PathAndQuery + uri.Fragment;
        }

        public ConnectionResult OpenBrowser(string url)
        {
            // These overloads pass no connection, so on success they return null as well.
            return OpenBrowser(null, null, url, OptionManager.Options.DefaultWebBrowserApplication, OpenConnectionMode.None);
        }

        public ConnectionResult OpenBrowser(string url, WebBrowserApplication application)
        {
            return OpenBrowser(null, null, url, application, OpenConnectionMode.None);
        }

        public ConnectionResult OpenBrowserDefault(string url)
        {
            return OpenBrowser(null, null, url, WebBrowserApplication.Default, OpenConnectionMode.None);
        }

        public ModifiedSinceResponse ReadBytesFromWebIfModifiedSince(string url, DateTime lastModifiedUtc)
        {
            return WebBrowserManager.ReadBytesFromWebIfModifiedSince(url, lastModifiedUtc);
        }

        public void ResolveCustomAutoFillSettings(Connection connection)
        {
            WebBrowserManager.ResolveCustomAutoFillSettings(connection);
        }

        public HttpWebResponse SaveFileStreamToWeb(string url, string content)
        {
            return WebBrowserManager.SaveFileStreamToWeb(url, content);
        }

        public ConnectionResult OpenBrowser(Connection connection, WebConnection webConnection, string url, WebBrowserApplication webBrowserApplication, OpenConnectionMode openConnectionMode)
        {
            // A null or empty URL returns null without launching anything.
            if (string.IsNullOrEmpty(url))
                return null;
            try
            {
                string fileNameFir = "xdg-open";
                var builder = new UriBuilder(url);
                Process.Start(fileNameFir, builder.Uri.AbsoluteUri);
                // A ConnectionResult is returned only when a connection was supplied.
                if (connection == null)
                {
                    return null;
                }
                else
                {
                    return new ConnectionResult(ConnectionType.WebBrowser, connection, openConnectionMode, null);
                }
            }
            catch (Exception exc)
            {
                // Failures, such as xdg-open being missing, are logged at info level and shown to
                // the user; the method then returns null.
                LogManager.LogInfo(exc.ToString());
                Kernel.Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToExecuteTheWebBrowserX, url), false);
            }

            return null;
        }
    }
}
