/*
 * Exposes RDMOService's login state, web client and messaging calls as static members. These are
 * Login and Logout, IsLogged and LoggedUserName, the IRDMOClient WebProxy, message processing and
 * sending, save error display and a subscription type conversion. Every member forwards directly,
 * so IsLogged and LoggedUserName report the service's state at the moment they are read.
 */
using Daldevel.IdentityModel.OpenIDConnect;
using Daldevel.RDMOProxy.DataContract.Messages;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.IdentityModel.JsonWebTokens;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class RDMOManager
    {
        internal static bool DisableGoOfflineFromLucidLogin
        {
            get
            {
                return RDMOService.DisableGoOfflineFromLucidLogin;
            }
        }

        internal static bool IsLogged
        {
            get
            {
                return RDMOService.IsLogged;
            }
        }

        internal static string LoggedUserName
        {
            get
            {
                return RDMOService.LoggedUserName;
            }
        }

        internal static IRDMOClient WebProxy
        {
            get
            {
                return RDMOService.WebProxy;
            }
        }

        /// <summary>
        /// Neither flag has a default, so every caller states forcePromptLucid and isFirstLogin
        /// explicitly. The boolean result comes from the service.
        /// </summary>
        internal static bool Login(bool forcePromptLucid, bool isFirstLogin)
        {
            return RDMOService.Login(forcePromptLucid, isFirstLogin);
        }

        internal static void Logout(bool reset)
        {
            RDMOService.Logout(reset);
        }

        internal static void ProcessMessages(RDMOLoginEntity rdmoLoginInfo)
        {
            RDMOService.ProcessMessages(rdmoLoginInfo);
        }

        /// <summary>
        /// body defaults to null, so SendSchemaMessage(xml) forwards a null body.
        /// </summary>
        internal static bool SendSchemaMessage(string xml, string body = null)
        {
            return RDMOService.SendSchemaMessage(xml, body);
        }

        internal static void ShowSaveResultError(SaveResult result, string details)
        {
            RDMOService.ShowSaveResultError(result, details);
        }

        /// <summary>
        /// Converts a SubscriptionProductType to an RDMOSubscriptionType by calling the service; no
        /// mapping is done in this class.
        /// </summary>
        internal static RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType)
        {
            return RDMOService.ToRDMOSubscriptionType(subscriptionType);
        }
    }
}
