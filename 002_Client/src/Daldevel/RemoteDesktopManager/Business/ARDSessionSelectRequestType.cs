namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ARDSessionSelectRequestType
    {
        AskOtherPersonLogin,
        ShareScreen,
        NewVirtualSession
    }
}
