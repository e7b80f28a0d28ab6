namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HandbookTemplateType
    {
        Default
    }
}
