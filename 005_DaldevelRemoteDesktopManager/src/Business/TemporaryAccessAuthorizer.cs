namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The temporary access authorizer values: Administrators, CustomAdminOrUser, CustomAuthorizers, InheritFromGroup, ....
    /// </summary>
    public enum TemporaryAccessAuthorizer
    {
        Administrators,
        CustomAdminOrUser,
        CustomAuthorizers,
        InheritFromGroup,
        InheritFromParent,
        OtherUserOrRole,
        RightsAdmin
    }
}
