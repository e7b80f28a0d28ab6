namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UserLicenceTypeMode
    {
        None,
        Remote,
        MultiUserOnly,
        Undefined
    }
}
