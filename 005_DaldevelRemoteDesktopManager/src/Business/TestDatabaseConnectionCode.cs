namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TestDatabaseConnectionCode
    {
        Success
    }
}
