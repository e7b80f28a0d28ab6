// Stand-in for Daldevel.IdentityModel, the maker's sign-in library for its login server: the
// sign-in settings (authority, client, redirect, scopes, proxy) and the browser window contract
// that the program's own WebAuthentication drives. Only the members the callers use.
using System;
using System.Net;
using System.Windows.Forms;

namespace Daldevel.IdentityModel
{
    public delegate void DaldevelAuthenticationBrowserClosingEventHandler(IDaldevelAuthenticationBrowser sender);

    public delegate void DaldevelAuthenticationBrowserNavigatingEventHandler(IDaldevelAuthenticationBrowser sender, Uri uri);

    public interface IDaldevelAuthenticationBrowser
    {
        event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;

        event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;

        void Open(string url);

        void Close();

        void AddDiagnostic(string log);

        void SetObjectForScripting(object forScripting);

        DialogResult ShowDialog();
    }

    public class DaldevelAuthenticationContext
    {
        public DaldevelAuthenticationContext(IDaldevelAuthenticationBrowser browser, string authority, string redirectUri, string clientId, string[] scope)
        {
            Browser = browser;
            Authority = authority;
            RedirectUri = redirectUri;
            ClientID = clientId;
            Scope = scope ?? new string[0];
        }

        public IDaldevelAuthenticationBrowser Browser { get; }

        public string Authority { get; }

        public string RedirectUri { get; }

        public string ClientID { get; }

        public string[] Scope { get; }

        public bool ForcePrompt { get; set; }

        public IWebProxy WebProxy { get; set; }
    }
}
