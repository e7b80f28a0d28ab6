/*
 * Base for two-factor descriptors. Subclasses set Name and AuthenticationType and override the
 * hooks they support. The defaults allow server mode only, refuse configuration and fail every
 * validation.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business;

public abstract class BaseTwoFactorDescriptor
{
    public TwoFactorAuthenticationType AuthenticationType { get; protected set; }

    public bool CanConfigureLater { get; set; }

    public virtual bool IsConfigurable => true;

    public string Name { get; protected set; }

    public virtual bool SupportApplicationMode => false;

    public virtual bool SupportDataSourceMode => false;

    public virtual bool SupportServerMode => true;

    protected BaseTwoFactorDescriptor()
    {
    }

    public virtual bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userID)
    {
        return false;
    }

    public virtual void InitializeDataSourceMode(BaseConnectionDataSource dataSource, TwoFactorInfo info)
    {
    }

    /// <summary>
    /// By default, server-mode setup only allows configuring later and ignores the user ID, the
    /// info and the manager.
    /// </summary>
    public virtual void InitializeServerMode(string userInfoID, TwoFactorInfo info, ISecurityManager manager)
    {
        CanConfigureLater = true;
    }

    /// <summary>
    /// Both validation methods return false unless overridden, which matches the default support
    /// flags.
    /// </summary>
    public virtual bool ValidateApplicationMode()
    {
        return false;
    }

    public virtual bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
    {
        return false;
    }
}
