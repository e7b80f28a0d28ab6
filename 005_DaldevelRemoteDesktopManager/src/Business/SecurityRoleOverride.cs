namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security role override values. Inherit (0) takes the default or the parent's value;
    /// EnableOverride grants the roles and users listed; AllUsersAllowed and AllUsersProhibited
    /// grant everyone or no one. The other names are the views' and data sources' names for these.
    /// </summary>
    public enum SecurityRoleOverride
    {
        Inherit,
        AllUsersAllowed,
        AllUsersProhibited,
        DenyAdministrators,
        Disabled,
        EnableOverride,
        EveryoneAndRenamed,
        Hide,
        LockDown,
        LockedDown,
        None,
        NoOverride,
        Override,
        Public,
        RootDefined,
        SelectedUserAndGroup,
        Show,
        TemplateMaker,
        UseSpecificSecurity,
        UseTemplateSecurity,
        Yes,
        Inherited = Inherit,
        Select = EnableOverride,
        Custom = EnableOverride,
        Enabled = EnableOverride,
        Authorized = EnableOverride,
        Allow = AllUsersAllowed,
        Deny = AllUsersProhibited,
        Forbidden = AllUsersProhibited,
        Never = AllUsersProhibited
    }
}
