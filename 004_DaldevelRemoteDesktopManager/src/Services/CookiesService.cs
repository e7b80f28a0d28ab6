/*
 * Hands out a CookieContainer for a URL by forwarding to CookiesManager; no container is created
 * or kept here.
 */
using System.Net;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class CookiesService : ICookiesService
    {
        public string ServiceName => "CookiesService";

        public CookieContainer GetCookieContainer(string url)
        {
            return CookiesManager.GetCookieContainer(url);
        }
    }
}
