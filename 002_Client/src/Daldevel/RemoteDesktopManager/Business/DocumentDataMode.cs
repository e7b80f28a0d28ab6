namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DocumentDataMode
    {
        LinkOnly,
        EmbeddedDataInAttachment,
        Legacy,
        EmbeddedDataInConnection,
        Local,
        DataSource,
        FromFile,
        // The editors' names for the two embedded modes that the document manager reads.
        EmbeddedData = EmbeddedDataInAttachment,
        CustomData = EmbeddedDataInConnection
    }
}
