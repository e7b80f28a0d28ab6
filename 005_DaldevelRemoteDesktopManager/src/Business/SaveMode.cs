namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SaveMode
    {
        Insert,
        Delete,
        Edit,
        Add = Insert
    }
}
