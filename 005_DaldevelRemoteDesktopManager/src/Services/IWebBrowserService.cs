/*
 * Contract for opening URLs in browsers, adding basic credentials to URLs, one-time-password
 * lookup for web connections, and reading or writing web content.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IWebBrowserService : IService
    {
        string ExtractUrl(string url);
        Connection FindOTPPrivateVaultSearch(IWebConnection webConnection);
        OtpResult GetOtpResult(IWebConnection webConnection);
        string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode);
        ConnectionResult OpenBrowser(string url);
        ConnectionResult OpenBrowser(string url, WebBrowserApplication application);


        /// <summary>
        /// Fullest overload, taking the connection, its web settings, the browser application and
        /// the open mode alongside the URL.
        /// </summary>
        ConnectionResult OpenBrowser(Connection connection, WebConnection webConnection, string url, WebBrowserApplication webBrowserApplication, OpenConnectionMode openConnectionMode);
        ConnectionResult OpenBrowserDefault(string url);

        ModifiedSinceResponse ReadBytesFromWebIfModifiedSince(string url, DateTime lastModifiedUtc);
        void ResolveCustomAutoFillSettings(Connection connection);
        /// <summary>
        /// HttpWebResponse is IDisposable, so the caller receiving it must dispose it.
        /// </summary>
        HttpWebResponse SaveFileStreamToWeb(string url, string content);
    }
}
