/*
 * Attachment storage that hands each operation to the parent connection data source's client,
 * wrapping every client call in the parent's HandleWebException. The lookups take the Data from
 * each response and copy it into a SortableBindingList, returning null instead of a list when
 * nothing comes back. The downloads and the one-argument save show a wait indicator and hide it in
 * a finally block. Saving with file bytes takes two calls: the metadata goes first, and the
 * document follows only after an OK result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMOAttachmentSubDataSource : AttachmentSubDataSource
    {
        /// <summary>
        /// Not serialized to XML; both support properties below read it, so attachments and private
        /// attachments are switched on or off together.
        /// </summary>
        [XmlIgnore()]
        public bool DataSourceAllowAttachments { get; set; }
        public override bool IsPrivateAttachmentSupported => this.DataSourceAllowAttachments;
        public override bool IsSupported => this.DataSourceAllowAttachments;
        /// <summary>
        /// Null when Parent is not an RDMOConnectionDataSource, and then the methods below throw on
        /// their first use of it.
        /// </summary>
        protected RDMOConnectionDataSource DataSource => this.Parent as RDMOConnectionDataSource;


        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return;
            DataSource.HandleWebException(() => DataSource.Client.DeleteAttachment(attachmentItem));
        }

        public override void DeleteAttachments(Connection connection, object transaction) {}

        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            if (connection == null) return null;
            // The null-conditional gives null when the client returns no response, and that null
            // leads to the logged early return below.
            var attachments = DataSource.HandleWebException(() => DataSource.Client.GetAttachments(connection.ID.ToString())?.Data);
            if (attachments == null)
            {
                LogManager.LogDebug("An error occured when trying to export the attachements from your DODB data source");
                return null;
            }
            var result = new SortableBindingList<AttachmentItem>();
            foreach (var attachment in attachments)
                result.Add(attachment);
            return result;
        }

        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return null;
            // The indicator is hidden in the finally block, so it closes even when the download
            // throws.
            WaitProgressManager.ShowWaitProgress(MsgResources.DownloadingDocument, 2000);
            try
            {
                return DataSource.HandleWebException(() => DataSource.Client.GetAttachmentDocument(attachmentItem.ConnectionID.ToString(), attachmentItem.ID.ToString())?.Data);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            if (string.IsNullOrEmpty(connectionID)) return null;
            WaitProgressManager.ShowWaitProgress(MsgResources.DownloadingDocument, 2000);
            try
            {
                // Here Data is read after HandleWebException returns; a null or empty string ends
                // the call with null.
                var result = DataSource.HandleWebException(() => DataSource.Client.GetEmbeddedAttachment(connectionID, AttachmentManager.ToPrivateAttachmentTypeString(privateSubType)))?.Data;
                if (string.IsNullOrEmpty(result)) return null;
                // Renames the root element so the XML loads as an AttachmentItem, e.g.
                // <RDMOAttachmentItem><ID>..</ID></RDMOAttachmentItem> becomes
                // <AttachmentItem><ID>..</ID></AttachmentItem>; only tags written exactly like
                // this, with no attributes, are matched.
                result = result.Replace("<RDMOAttachmentItem>", "<AttachmentItem>");
                result = result.Replace("</RDMOAttachmentItem>", "</AttachmentItem>");
                return SerializationManager.LoadObjectFromString<AttachmentItem>(result);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            if (connection == null) return null;
            var attachments = DataSource.HandleWebException(() => DataSource.Client.GetPrivateAttachments(connection.ID.ToString(), privateSubType)?.Data);
            // Unlike GetAttachments, a missing response returns null without logging anything.
            if (attachments == null) return null;
            var result = new SortableBindingList<AttachmentItem>();
            foreach (var attachment in attachments)
                result.Add(attachment);
            return result;
        }

        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return;
            UIManager.ShowWaitProgress(MsgResources.UploadingDocument);
            try
            {
                DataSource.HandleWebException(() => DataSource.Client.SaveAttachment(attachmentItem));
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }
        
        public override void SaveAttachment(AttachmentItem attachmentItem, string attachmentPath, byte[] data)
        {
            if (attachmentItem == null) return;

            // Stamps the creator, the UTC creation time, the bare file name and the byte size
            // before saving, e.g. C:\docs\report.pdf is stored as report.pdf; data must not be
            // null, or reading Length throws.
            attachmentItem.CreatedBy = SecurityManager.CurrentWindowsUserName;
            attachmentItem.CreationDate = DateTime.UtcNow;
            attachmentItem.Filename = Path.GetFileName(attachmentPath);
            attachmentItem.Size = data.Length;
            BaseResultEntity result = DataSource.HandleWebException(() => DataSource.Client.SaveAttachment(attachmentItem));

            // The document bytes are uploaded in a second call, keyed by the connection and
            // attachment IDs, only once the metadata save reports OK.
            if (result.Result == SaveResult.OK)
            {
                DataSource.HandleWebException(() => DataSource.Client.SaveAttachmentDocument(attachmentItem.ConnectionID.ToString(), attachmentItem.ID.ToString(), data));
            }
            else if (result.Result == SaveResult.MaxSizeError)
            {
                UIManager.ShowWarningMessage(MsgResources.UnableToSaveTheDocumentMaximumAttachmentSizeReached);
            }
            else
            {
                // Any other result is shown as an error whose code text comes from converting the
                // result entity to a string.
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheDocumentErrorCode, (string)result, null);
            }
        }

        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            this.SaveAttachment(attachmentItem, attachmentPath);
        }
    }
}
