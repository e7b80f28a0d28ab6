/*
 * Provides the default attachment storage for a data source: every capability flag reports false,
 * reads return null or an empty list, and writes and deletes do nothing, so derived data sources
 * override only what they support. The path-based SaveAttachment reads the file and hands its
 * bytes to the virtual byte-array overload. EncryptAttachment and DecryptAttachment salt one fixed
 * key with the attachment's upper-cased ID, so both calls need the same item.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class AttachmentSubDataSource : SubDataSource
    {
        /// <summary>
        /// Callers can check these flags before using the related members, and the base class
        /// reports none of the features.
        /// </summary>
        public virtual bool IsAttachmentHistorySupported
        {
            get { return false; }
        }

        public virtual bool IsPrivateAttachmentSupported
        {
            get { return false; }
        }

        public virtual bool IsSupported
        {
            get { return false; }
        }

        public virtual bool IsUpdateSupported
        {
            get { return false; }
        }

        public virtual void DeleteAllAttachmentHistory(Guid connectionID, Guid attachmentID)
        {
        }

        public virtual void DeleteAttachment(AttachmentItem attachmentItem)
        {
        }

        public virtual void DeleteAttachmentHistory(int historyID)
        {
        }

        public virtual void DeleteAttachments(Connection connection, object transaction)
        {
        }

        public virtual void DoAfterSessionResurrected(Guid[] toArray)
        {
        }

        /// <summary>
        /// Returns null rather than an empty list, so callers of the base must handle null for
        /// history lookups, unlike GetAttachments.
        /// </summary>
        public virtual SortableBindingList<AttachmentItem> GetAttachmentHistory(Connection connection, string attachmentId)
        {
            return null;
        }

        public virtual SortableBindingList<AttachmentHistoryEntity> GetAttachmentHistory(Guid connectionID, Guid attachmentID)
        {
            return null;
        }

        public virtual SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        public virtual SortableBindingList<AttachmentHistoryEntity> GetAttachmentsHistoryDeleted(Guid connectionID)
        {
            return new SortableBindingList<AttachmentHistoryEntity>();
        }

        public virtual byte[] GetDeletedDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        public virtual byte[] GetDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        public virtual byte[] GetDocument(int? attachmentHistoryID)
        {
            return null;
        }

        public virtual AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            return null;

        }

        public virtual AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
        {
            return null;
        }

        public virtual SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        public virtual void SaveAttachment(AttachmentItem attachmentItem)
        {
        }

        /// <summary>
        /// Not virtual: derived classes change saving through the three-argument overload instead.
        /// </summary>
        public void SaveAttachment(AttachmentItem attachmentItem, string attachmentPath)
        {
            // A path that does not exist yields an empty array, so the overload is still called
            // with zero bytes rather than skipped.
            byte[] bytes = new byte[] { };

            if (File.Exists(attachmentPath))
            {
                bytes = FileUtils.ReadAllBytes(attachmentPath);
            }

            SaveAttachment(attachmentItem, attachmentPath, bytes);
        }

        public virtual void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
        }

        public virtual void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
        }

        /// <summary>
        /// When decryption throws a CryptographicException, the exception is only logged and the
        /// input is returned unchanged, so bytes that were never encrypted with this key and salt
        /// pass through as stored.
        /// </summary>
        protected virtual byte[] DecryptAttachment(AttachmentItem attachmentItem, byte[] bytes)
        {
            try
            {
                return UnsafeEncryptionManager.DecryptWithSalt(bytes, Key(), attachmentItem.ID.ToString().ToUpper());
            }
            catch (CryptographicException ex)
            {
                LogManager.LogDebug(ex, false, true);

                return bytes;
            }
        }

        protected virtual byte[] EncryptAttachment(AttachmentItem attachmentItem, byte[] bytes)
        {
            // The salt is the ID in its default Guid format, upper-cased, so DecryptAttachment
            // must get an item with the same ID to recover the data.
            return UnsafeEncryptionManager.EncryptWithSalt(bytes, Key(), attachmentItem.ID.ToString().ToUpper());
        }

        /// <summary>
        /// The same key serves every attachment, and only the per-item salt differs.
        /// </summary>
        private static string Key()
        {
            return "ATTACHMENT_ENCRYPTION_KEY_PLACEHOLDER";
        }
    }
}
