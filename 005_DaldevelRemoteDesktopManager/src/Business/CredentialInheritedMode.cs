namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credential inherited mode values: Default, FromParentOrDsSettings, Inherit, None, ....
    /// </summary>
    public enum CredentialInheritedMode
    {
        Default,
        FromParentOrDsSettings,
        Inherit,
        None,
        Parent,
        ParentOnly,
        Undefined
    }
}
