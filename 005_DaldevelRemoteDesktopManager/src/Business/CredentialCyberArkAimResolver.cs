/*
 * Resolves a credential by asking a CyberArk AIM service for it, and only when the registration is
 * at Site level or better. Execute builds a CyberArkAimParameter and passes it to
 * Kernel.CyberArkAimService.GetPassword. The application ID, certificate mode and thumbprint come
 * either from the user's account settings or from the connection's own fields. The URL, safe,
 * folder, object and reason-prompt flag always come from the connection. The returned username and
 * password become UserName and Password. Any failure other than a user cancel is logged silently
 * and returns false.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialCyberArkAimResolver : CredentialResolver
    {
        public CredentialCyberArkAimResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.EnforcePrompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                // Below a Site license the user sees a message with a help button that runs the
                // open command. The error is then logged against the connection found by the
                // owner's CredentialConnectionID, and false is returned before any request is
                // made.
                if (!Kernel.RegistrationService.IsSiteOrBetter(Kernel.RegistrationService.Serial))
                {
                    Kernel.UIService.ShowMessageWithAction(UIResources.FrmCyberArkInvalidLicense_WizardTitle, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense, UIResources.butHelp, (object sender, EventArgs args) =>
                    {
                        System.Diagnostics.Process.Start("open", "https://docs.example/redirection/cyberark-site-license");

                    });

                    CyberArkManager.LogInavalidLicenseError(EngineCurrencyManager.DataSourceEngine.FindConnection(owner.CredentialConnectionID));
                    return false;
                }

                CredentialsConnection connection = credConnection.Credentials;

                // With prompting disabled the resolver gives up before building the request.
                if (CredentialResolveMode == CredentialResolveMode.DisablePrompt)
                {
                    return false;
                }

                var param = new CyberArkAimParameter();
                if (connection.CyberArkAimUseMyAccountSettings)
                {
                    // If the user settings lack the application ID or the thumbprint, the
                    // account-settings dialog opens. Cancelling it returns false; otherwise the
                    // three values are read from the settings after the dialog closes.
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkAimApplicationID) ||
                        string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkAimCertificateThumbprint))
                    {
                        if (!Kernel.UIService.ShowCyberArkAimMyAccountSettings())
                        {
                            return false;
                        }
                    }

                    param.AppID = Kernel.DataSourceService.UserSettings.CyberArkAimApplicationID;
                    param.CertificateMode = Kernel.DataSourceService.UserSettings.CyberArkAimCertificateMode;
                    param.CertificateThumbprint = Kernel.DataSourceService.UserSettings.CyberArkAimCertificateThumbprint;
                }
                else
                {
                    param.AppID = connection.CyberArkAimApplicationId;
                    param.CertificateMode = connection.CyberArkAimCertificateMode;
                    param.CertificateThumbprint = connection.CyberArkAimCertificateThumbprint;
                }

                param.AimUrl = connection.CyberArkAimUrl;
                param.Safe = connection.CyberArkAimSafeName;
                param.Folder = connection.CyberArkAimFolder;
                param.Object = connection.CyberArkAimObject;
                param.PromptForReason = connection.CyberArkAimPromptForReason;

                CyberArkAimPassword cap = Kernel.CyberArkAimService.GetPassword(param);
                if (cap == null)
                {
                    LogManager.LogDebug("CyberArkAIM: GetPassword result is null.", DebugLevel.Debug);
                    Kernel.UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetTheCredentialPleaseCheckYourSettings, false);
                    // A null result becomes a UserCancelConnectionException. The catch filter lets
                    // that exception reach the caller instead of turning it into false.
                    throw new UserCancelConnectionException();
                }

                UserName = cap.Username;
                Password = cap.Password;

                CanUseInsecure = false;
                return true;
            }
            catch (Exception ex) when (!(ex is UserCancelConnectionException))
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }
    }
}
