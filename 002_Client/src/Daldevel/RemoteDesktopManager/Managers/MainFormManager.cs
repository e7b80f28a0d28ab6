/*
 * Checks the product's registration and asks for it where it is missing, but only when running as
 * the remote desktop manager application. Free editions register once. Other editions prompt when
 * the trial has expired or no enterprise registration exists.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class MainFormManager
    {
        #region Static Method

        public static void CheckRegistration()
        {
            if (!ApplicationManager.IsRemoteDesktopManager)
                return;

            if (RegistrationManager.IsFreeEdition)
            {
                //Register free version
                if (!RegistrationManager.IsRegisteredFree)
                    ActionManager.RegisterVersion();
            }
            else
            {
                var checkForLicense = true;

                // An expired trial is checked before the enterprise registration, so the user sees
                // the expiry warning before the registration prompt. A running trial that is
                // already registered as enterprise triggers no prompt.
                if (RegistrationManager.IsTrialExpired)
                {
                    UIManager.ShowWarningMessage(MsgResources.TrialIsExpired);
                    checkForLicense = ActionManager.RegisterVersion();
                }
                else if (!RegistrationManager.IsRegisteredEnterprise)
                {
                    checkForLicense = ActionManager.RegisterVersion();
                }
            }
        }

        #endregion
    }
}
