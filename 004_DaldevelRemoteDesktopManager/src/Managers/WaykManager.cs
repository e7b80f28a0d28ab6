/*
 * Initializes the native Wayk Now layer once and supplies it with access tokens on demand. The
 * token callback finds the matching credential, from the active data source or from
 * WaykDenManager, and returns its token.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;
using Daldevel.Wayk.Net.Linux;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class WaykManager
    {
        static object initLock = new object();
        static bool initialized;

        public static bool Init()
        {
            lock (initLock)
            {
                // A failed NowApi.Init leaves initialized false and subscribes nothing, so a later
                // call retries. After a success, the handlers are attached only once.
                if (initialized)
                    return initialized;

                if (!NowApi.Init(LocalizationManager.CurrentCulture.TwoLetterISOLanguageName, null, OptionManager.Options.WaykNowLogLevel, OptionManager.Options.WaykNowLogPath))
                {
                    return false;
                }

                NowDen.OnStateChange += NowDen_OnStateChange;
                NowDen.OnGetAccessToken += NowDen_OnGetAccessToken;
                initialized = true;
            }

            return initialized;
        }

        private static string NowDen_OnGetAccessToken(string url, string authContextId)
        {
            WaykDen.Credentials.Credential credential = null;

            // The active data source is used only when it is a Wayk source whose ID equals the
            // context ID. Otherwise the context ID must parse as a GUID, and anything else yields
            // a null token.
            if ((ConnectionManager.DataSource is WaykConnectionDataSource) && ConnectionManager.DataSourceID == authContextId)
            {
                credential = (ConnectionManager.DataSource as WaykConnectionDataSource)?.WebAuthentication.Credential;
            }
            else
            {
                if (Guid.TryParse(authContextId, out var tenantId))
                {
                    credential = Managers.WaykDenManager.GetCredential(tenantId);
                }
            }

            return credential?.GetAccessToken();
        }

        private static void NowDen_OnStateChange(string url, NowDenState state)
        {

        }
    }
}
