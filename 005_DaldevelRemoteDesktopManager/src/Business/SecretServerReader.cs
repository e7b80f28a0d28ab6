/*
 * Chooses a Secret Server adapter for a credential connection based on the global
 * SecretServerVersion option and exposes it as Proxy. Web URLs containing "sswinauthwebservice" in
 * any case get the Windows-authentication reader, and all others get the web reader. The time
 * taken to create the proxy is logged at vault debug level, and Dispose forwards to the proxy.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using System;
    using System.Diagnostics;
    using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
    using Daldevel.RemoteDesktopManager.Business.SecretServer;
    using Daldevel.RemoteDesktopManager.Managers;

    public class SecretServerReader : IDisposable
    {
        
        public SecretServerReader(CredentialsConnection credentialConnection)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            var secretServerVersion = Kernel.OptionService.Options.SecretServerVersion;
            // All four listed versions share one branch; any other value leaves Proxy null.
            switch (secretServerVersion)
            {
                case SecretServerVersion.v8:
                case SecretServerVersion.Cloud:
                case SecretServerVersion.v9: 
                case SecretServerVersion.v10:
                    
                    // Lower-casing makes the match case-insensitive, so a path containing
                    // "SSWinAuthWebService" selects the Windows-authentication reader.
                    if(credentialConnection.SecretServerWebUrl.ToLower().Contains("sswinauthwebservice"))
                    {
                        Proxy = new SecretServerWinAuthReader101(credentialConnection);
                    }
                    else
                    {
                        Proxy = new SecretServerWebReader101(credentialConnection);

                    }
                    break;
            }
            stopwatch.Stop();
            LogManager.LogDebug("SecretServerReader - Proxy Creation: " + stopwatch.ElapsedMilliseconds.ToString() + " milliseconds", level: DebugLevel.VaultDebug);
        }

        /// <summary>
        /// The public setter lets callers replace the adapter chosen in the constructor.
        /// </summary>
        public ISecretServerAdapter Proxy { get; set; }


        public void Dispose()
        {
            Proxy.Dispose();
        }
    }
}
