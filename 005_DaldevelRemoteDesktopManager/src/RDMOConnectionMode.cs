namespace Daldevel.RemoteDesktopManager
{
    public enum RDMOConnectionMode
    {
        None,
        Default,
        Demo,
        Account,
        ApplicationPassword
    }
}
