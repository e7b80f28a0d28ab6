namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security role override values: Allow, AllUsersAllowed, AllUsersProhibited, Authorized, ....
    /// </summary>
    public enum SecurityRoleOverride
    {
        Allow,
        AllUsersAllowed,
        AllUsersProhibited,
        Authorized,
        Custom,
        Deny,
        DenyAdministrators,
        Disabled,
        Enabled,
        EnableOverride,
        EveryoneAndRenamed,
        Forbidden,
        Hide,
        Inherit,
        Inherited,
        LockDown,
        LockedDown,
        Never,
        None,
        NoOverride,
        Override,
        Public,
        RootDefined,
        Select,
        SelectedUserAndGroup,
        Show,
        TemplateMaker,
        UseSpecificSecurity,
        UseTemplateSecurity,
        Yes
    }
}
