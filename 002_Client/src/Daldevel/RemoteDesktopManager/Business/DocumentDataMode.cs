namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DocumentDataMode
    {
        LinkOnly,
        EmbeddedDataInAttachment,
        Legacy,
        EmbeddedDataInConnection,
        DataSource,
        FromFile,
        // The editors' names for the two embedded modes that the document manager reads; Local is
        // the document page's name for the attachment that it stores where the data source has one.
        EmbeddedData = EmbeddedDataInAttachment,
        CustomData = EmbeddedDataInConnection,
        Local = EmbeddedDataInAttachment
    }
}
