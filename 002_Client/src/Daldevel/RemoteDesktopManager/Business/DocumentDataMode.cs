namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DocumentDataMode
    {
        LinkOnly,
        EmbeddedDataInAttachment,
        EmbeddedData,
        CustomData,
        Legacy,
        EmbeddedDataInConnection,
        Local,
        DataSource,
        FromFile
    }
}
