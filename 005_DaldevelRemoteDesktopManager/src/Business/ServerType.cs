namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ServerType
    {
        DataBase,
        MySQL,
        SQLServer
    }
}
