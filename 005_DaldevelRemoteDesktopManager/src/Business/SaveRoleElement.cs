using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Flags]
    public enum SaveRoleElement
    {
        None = 0,
        Repositories = 1,
        All = Repositories
    }
}
