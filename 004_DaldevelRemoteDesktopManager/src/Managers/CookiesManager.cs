using System.Net;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The cookies the application's web requests receive, kept for the session; the container
    /// hands each request the cookies of its url.
    /// </summary>
    public static class CookiesManager
    {
        private static readonly CookieContainer cookieContainer = new CookieContainer();

        public static CookieContainer GetCookieContainer(string url)
        {
            return cookieContainer;
        }
    }
}
