/*
 * Turns on attachments, attachment history and private attachments by overriding three flags to
 * true. The empty constructor adds no setup of its own.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerAttachmentSubDataSource : DatabaseAttachmentSubDataSource
    {
        public override bool IsAttachmentHistorySupported => true;
        public override bool IsPrivateAttachmentSupported => true;

        public override bool IsSupported => true;

        public SQLServerAttachmentSubDataSource()
        {

        }
    }
}
