/*
 * Two-factor descriptor for Azure MFA push notifications. The account name comes from Initialize,
 * which must run before Configure, or from the user name passed in server mode. The actual
 * configuration is delegated to UIService.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class AzureMFATwoFactorDescriptor : BaseTwoFactorDescriptor
{
    public AzureMFATwoFactorDescriptor()
    {
        Name = BusinessResources.TwoFactorAuthenticationType_AzureMFA;
        AuthenticationType = TwoFactorAuthenticationType.AzureMFAPushNotification;
    }

    private string UserName { get; set; }

    public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
    {
        if (info is null)
            return false;

        // UserName is null unless Initialize was called first, and in that case the account name
        // is set to null.
        info.AccountName = UserName;

        var success = UIService.ConfigureAzureMFA(info, CanConfigureLater);

        return success;
    }

    public void Initialize(string userName)
    {
        UserName = userName;
    }

    public override void InitializeServerMode(string userName, TwoFactorInfo info, ISecurityManager manager)
    {
        // An empty user name returns early, so unlike the base version CanConfigureLater keeps its
        // current value.
        if (string.IsNullOrEmpty(userName))
            return;

        CanConfigureLater = true;

        info.AuthenticationType = TwoFactorAuthenticationType.AzureMFAPushNotification;
        info.AccountName = userName;
    }
}
