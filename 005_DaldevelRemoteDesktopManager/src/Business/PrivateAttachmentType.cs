namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PrivateAttachmentType
    {
        None,
        Undefined,
        Default,
        Document,
        Html,
        History
    }
}
