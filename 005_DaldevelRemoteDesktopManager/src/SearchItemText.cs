namespace Daldevel.RemoteDesktopManager
{
    public enum SearchItemText
    {
        Contains,
        Equal,
        StartsWith,
        EndsWith
    }
}
