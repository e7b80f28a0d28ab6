namespace Daldevel.RemoteDesktopManager
{
    public enum SearchItemLogicalOperator
    {
        AND,
        OR
    }
}
