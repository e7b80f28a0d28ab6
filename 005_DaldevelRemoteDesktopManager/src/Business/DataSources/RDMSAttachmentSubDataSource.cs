/*
 * Stores and retrieves connection attachments for the RDMS connection data source by passing each
 * operation to the parent data source's Client. Listing methods copy the client's results into a
 * sortable binding list. Document download and upload run inside a cancellable wait dialog whose
 * cancel callback cancels a CancellationTokenSource shared with the client call. Saving with
 * content takes two steps: the metadata is saved first, and the bytes are uploaded only when that
 * save reports Overwritten; other outcomes are shown to the user as a warning or an error.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSAttachmentSubDataSource : AttachmentSubDataSource
    {
        public override bool IsPrivateAttachmentSupported => true;

        public override bool IsSupported => true;

        /// <summary>
        /// Parent is cast with "as", so if it is not an RDMSConnectionDataSource this is null and
        /// every client call below throws NullReferenceException.
        /// </summary>
        protected RDMSConnectionDataSource DataSource => Parent as RDMSConnectionDataSource;

        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) { return; }

            DataSource.Client.DeleteAttachment(attachmentItem);
        }

        public override void DeleteAttachments(Connection connection, object transaction)
        {

        }

        /// <summary>
        /// A null connection yields null, but a null client result yields an empty list, so callers
        /// must tell these two cases apart.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            if (connection == null) { return null; }

            var result = DataSource.Client.GetAttachments(connection.ID.ToString());

            var sortableResult = new SortableBindingList<AttachmentItem>();
            if (result != null)
            {
                foreach (var attachment in result)
                {
                    sortableResult.Add(attachment);
                }
            }

            return sortableResult;
        }

        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) { return null; }
            
            var source = new CancellationTokenSource();
            byte[] data = null;
            // Any dialog result other than OK, such as a cancel, returns null even if bytes
            // arrived; on OK, data may still be null when the download threw.
            if (UIManager.ShowCancellableWaitProgress(MsgResources.DownloadingDocument, () =>
            {
                try
                {
                    data = DataSource.Client.DownloadAttachmentDocument(attachmentItem.ID, source.Token);
                }
                catch (Exception ex)
                {
                    // Offline-transition exceptions are swallowed without logging; all other
                    // exceptions are logged and also swallowed, leaving data null.
                    if (!ErrorManager.IsException<TryGoOfflineException>(ex))
                    {
                        LogManager.LogSilentError(ex, true);
                    }
                }
            }, () =>
            {
                source.Cancel();
            }) != DialogResult.OK)
            {
                return null;
            }
            return data;
        }

        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            if (string.IsNullOrEmpty(connectionID)) { return null; }
            // The indicator is hidden in the finally block, so it is removed even when the client
            // call or deserialization throws.
            WaitProgressManager.ShowWaitProgress(MsgResources.DownloadingDocument, 2000);
            try
            {
                // The client returns a serialized string that is turned back into an
                // AttachmentItem here.
                return SerializationManager.LoadObjectFromString<AttachmentItem>(DataSource.Client.GetEmbeddedAttachment(connectionID, privateSubType), false);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            if (connection == null) { return null; }

            var result = DataSource.Client.GetPrivateAttachments(connection.ID.ToString(), privateSubType);

            var sortableResult = new SortableBindingList<AttachmentItem>();
            if(result != null)
            {
                foreach (var attachment in result)
                {
                    sortableResult.Add(attachment);
                }
            }

            return sortableResult;
        }

        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) { return; }
            // HideWaitProgress sits in finally so a failed save does not leave the progress
            // indicator on screen.
            UIManager.ShowWaitProgress(MsgResources.UploadingDocument);
            try
            {
                DataSource.Client.SaveAttachment(attachmentItem);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public override void SaveAttachment(AttachmentItem attachmentItem, string attachmentPath, byte[] data)
        {
            if (attachmentItem == null) { return; }

            // Only the final path segment is kept, e.g. C:\docs\a.pdf gives a.pdf; Size is set
            // before the metadata save so the server sees it.
            attachmentItem.Filename = Path.GetFileName(attachmentPath);
            attachmentItem.Size = data.Length;
            var result = DataSource.Client.SaveAttachment(attachmentItem);

            // The document upload only happens when the metadata save reports Overwritten.
            if (result.Result == SaveResult.Overwritten)
            {
                var source = new CancellationTokenSource();
                Exception uploadError = null;
                
                UIManager.ShowCancellableWaitProgress(MsgResources.UploadingDocument, () =>
                {
                    try
                    {
                        DataSource.Client.UploadAttachmentDocument(attachmentItem.ID, data, source.Token);
                    }
                    catch (Exception ex)
                    {
                        if (!ErrorManager.IsException<TryGoOfflineException>(ex))
                        {
                            LogManager.LogSilentError(ex, true);
                            // Only non-offline failures are recorded, so an offline transition
                            // produces no message to the user.
                            uploadError = ex;
                        }
                    }
                }, () =>
                {
                    source.Cancel();
                });

                // A failure that happens after the user cancelled is logged but not shown.
                if (uploadError != null && !source.IsCancellationRequested)
                {
                    UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheDocumentErrorCode + uploadError.Message);
                }
            }
            else
            {
                if(result.Result == SaveResult.MaximumAttachmentSizeReached)
                {
                    UIManager.ShowWarningMessage(MsgResources.UnableToSaveTheDocumentMaximumAttachmentSizeReached);
                }
                else
                {
                    // The result is converted to text and appended to the error message.
                    UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheDocumentErrorCode + (string)result);
                }
            }
        }

        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            SaveAttachment(attachmentItem, attachmentPath);
        }
    }
}
