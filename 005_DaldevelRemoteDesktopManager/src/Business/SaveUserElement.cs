using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Flags]
    public enum SaveUserElement
    {
        None = 0,
        Repositories = 1,
        Serials = 2,
        Groups = 4,
        CustomSecurity = 8,
        UserPermission = 16,
        Profile = 32,
        All = Repositories | Serials | Groups | CustomSecurity | UserPermission | Profile
    }
}
