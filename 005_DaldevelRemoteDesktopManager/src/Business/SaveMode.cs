namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SaveMode
    {
        Insert,
        Delete,
        Add,
        Edit
    }
}
