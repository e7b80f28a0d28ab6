/*
 * Azure sign-in contract. Initialize takes server info, a cache path, an always-prompt flag and an
 * interactive mode. Authenticate returns a string for a user name. AuthResult and Valid are
 * read-only, and LogOut takes no arguments.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAzureAuthService : IService
    {
        IAuthenticationResult AuthResult { get; }
        bool Valid {get;}
        string Authenticate(string username);
        void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode);
        void LogOut();
    }
}
