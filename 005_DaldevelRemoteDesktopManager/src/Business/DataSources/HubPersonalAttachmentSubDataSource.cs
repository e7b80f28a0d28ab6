/*
 * Attachment storage for a personal hub data source, delegating each read, write and delete to
 * DaldevelHubPersonalDataSourceManager with the parent's ID. Public and private attachments come
 * from one list per connection and are split by IsPrivate and PrivateSubType. Every API call
 * catches HubPersonalApiException and passes it to the parent when the parent implements
 * IHubPersonalApiExceptionHandler; otherwise it is swallowed. After a caught exception, list
 * methods return an empty list and single-item methods return null. The save paths fill in size
 * and user fields through PrepareAttachmentItemToSave before uploading.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalAttachmentSubDataSource : AttachmentSubDataSource
    {
        public override bool IsAttachmentHistorySupported
        {
            get { return false; }
        }

        public override bool IsPrivateAttachmentSupported
        {
            get { return true; }
        }

        public override bool IsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Null when Parent is not a HubPersonalConnectionDataSource; every manager call below
        /// reads DataSource.ID.
        /// </summary>
        protected HubPersonalConnectionDataSource DataSource
        {
            get { return Parent is HubPersonalConnectionDataSource dataSource ? dataSource : null; }
        }

        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null)
            {
                return;
            }

            try
            {
                DaldevelHubPersonalDataSourceManager.DeleteAttachment(DataSource.ID, attachmentItem.ConnectionID, attachmentItem.ID);
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
            }
        }

        /// <summary>
        /// Returns only the public attachments; private ones are served by GetEmbeddedAttachment
        /// and GetPrivateAttachments from the same list.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            try
            {
                return DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, connection)
                    .Where(att => !att.IsPrivate)
                    .ToSortableBindingList();
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
                return new SortableBindingList<AttachmentItem>();
            }
        }

        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null)
            {
                return null;
            }

            try
            {
                return DaldevelHubPersonalDataSourceManager.DownLoadAttachment(DataSource.ID, attachmentItem.ID);
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            // PrivateAttachmentType.None becomes an empty string, so it matches private
            // attachments whose PrivateSubType is empty; any other value matches by its enum name.
            var privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);
            privateSubTypeAsString = privateSubType == PrivateAttachmentType.None ? string.Empty : privateSubTypeAsString;

            try
            {
                // connectionID must be a GUID string, since Guid.Parse throws a FormatException on
                // other text, and that exception is not caught here.
                return DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, Guid.Parse(connectionID))
                .FirstOrDefault(attachment => attachment.IsPrivate && attachment.PrivateSubType.Equals(privateSubTypeAsString));
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            if (connection == null)
            {
                return null;
            }

            // None is not mapped to an empty string here, so it matches a PrivateSubType of "None"
            // by name.
            var privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);
            try
            {
                return new SortableBindingList<AttachmentItem>(DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, connection)
                    .Where(a => a.IsPrivate && a.PrivateSubType.Equals(privateSubTypeAsString)).ToList());
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
                return new SortableBindingList<AttachmentItem>();
            }
        }

        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null)
            {
                return;
            }

            try
            {
                // Sends the item with no file content, for saving the item's fields without new
                // data.
                DaldevelHubPersonalDataSourceManager.SaveAttachment(DataSource.ID, attachmentItem, null);
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
            }
        }

        public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            if (attachmentItem == null)
            {
                return;
            }

            var ai = PrepareAttachmentItemToSave(attachmentItem, fileName, data);
            try
            {
                DaldevelHubPersonalDataSourceManager.SaveAttachment(DataSource.ID, ai, data);
            }
            catch (HubPersonal.Clients.HubPersonalApiException e)
            {
                HandleApiException(e);
            }
        }

        /// <summary>
        /// Reads the content from attachmentPath, prepares the item without renaming it, then calls
        /// the three-argument SaveAttachment, which prepares it again and sets Filename from
        /// filename.
        /// </summary>
        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            byte[] bytes = Utils.FileUtils.ReadAllBytes(attachmentPath);
            var ai = PrepareAttachmentItemToSave(attachmentItem, filename, bytes, false);
            SaveAttachment(ai, filename, bytes);
        }

        private void HandleApiException(HubPersonal.Clients.HubPersonalApiException e)
        {
            if (Parent is IHubPersonalApiExceptionHandler handler)
            {
                handler.HandleApiException(e);
            }
        }

        /// <summary>
        /// Changes attachmentItem in place and returns the same object. Filename keeps only the
        /// name part of the path, so a path ending in "x.txt" stores "x.txt". CreatedBy is filled
        /// only when it is null or empty, which keeps the original creator on later saves, while
        /// both modified-by fields take the current user on every save.
        /// </summary>
        private AttachmentItem PrepareAttachmentItemToSave(AttachmentItem attachmentItem, string fileName, byte[] data, bool setName = true)
        {
            if (setName)
            {
                attachmentItem.Filename = Path.GetFileName(fileName);
            }

            attachmentItem.Size = data.Length;

            if (string.IsNullOrEmpty(attachmentItem.CreatedBy))
            {
                attachmentItem.CreatedBy = DataSource.UserName;
            }

            attachmentItem.ModifiedUsername = DataSource.UserName;
            attachmentItem.ModifiedLoggedUsername = DataSource.UserName;

            return attachmentItem;
        }
    }
}
