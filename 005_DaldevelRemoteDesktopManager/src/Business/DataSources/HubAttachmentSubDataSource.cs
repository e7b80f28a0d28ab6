/*
 * Stores and reads connection attachments on a hub service. Each call takes the data source ID
 * from Parent.ID and the repository from the connection's RepositoryID, then passes both to
 * DaldevelHubDataSourceManager. The IsPrivate flag separates public attachments from private ones,
 * and private ones are also matched on PrivateSubType against a PrivateAttachmentType name. An
 * ApiException is passed to the parent when the parent implements IHubApiExceptionHandler and is
 * otherwise ignored. After such an error, read methods return an empty list or null.
 */
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public class HubAttachmentSubDataSource : AttachmentSubDataSource
	{
		public override bool IsAttachmentHistorySupported => false;
		public override bool IsPrivateAttachmentSupported => true;

		public override bool IsSupported => true;

		public override bool IsUpdateSupported => true;

		public override void DeleteAttachment(AttachmentItem attachmentItem)
		{
			var dataSourceID = Parent.ID;
			// Only ApiException is caught below, so errors from finding the connection or parsing
			// its RepositoryID reach the caller.
			var repositoryId = Guid.Parse(GetConnectionFromID(attachmentItem.ConnectionID).RepositoryID);
			try
			{
				DaldevelHubDataSourceManager.DeleteAttachment(dataSourceID, repositoryId, attachmentItem.ConnectionID, attachmentItem.ID);
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
			}
		}

		public override void DeleteAttachments(Connection connection, object transaction)
		{
			var dataSourceID = Parent.ID;
			var repositoryId = Guid.Parse(connection.RepositoryID);
			try
			{
				// The whole list is fetched first and then deleted one item at a time. An
				// exception partway through ends the loop, and the deletions already made stay
				// done.
				DaldevelHubDataSourceManager.GetAttachments(dataSourceID, repositoryId, connection.ID)
					.ForEach(attachmentToDelete => DaldevelHubDataSourceManager.DeleteAttachment(dataSourceID, repositoryId, connection.ID, attachmentToDelete.ID));
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
			}
		}

		public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
		{
			var dataSourceID = Parent.ID;
			// A connection with no repository ID maps to Guid.Empty. The check below then returns
			// an empty list without calling the hub.
			var repositoryId = string.IsNullOrEmpty(connection.RepositoryID) ? Guid.Empty : Guid.Parse(connection.RepositoryID);

			var defaultId = Guid.Empty;
			if (defaultId.Equals(repositoryId))
			{
				return new SortableBindingList<AttachmentItem>();
			}

			try
			{
				return new SortableBindingList<AttachmentItem>(DaldevelHubDataSourceManager
					.GetAttachments(dataSourceID, repositoryId, connection.ID)
					.Where(x => x.IsPrivate == false)
					.ToList());
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
				return new SortableBindingList<AttachmentItem>();
			}
		}

		public override byte[] GetDocument(AttachmentItem attachmentItem)
		{
			var dataSourceID = Parent.ID;
			var repositoryId = Guid.Parse(GetConnectionFromID(attachmentItem.ConnectionID).RepositoryID);
			try
			{
				return DaldevelHubDataSourceManager.GetAttachmentContent(dataSourceID, repositoryId, attachmentItem.ConnectionID, attachmentItem.ID);
			}
			catch (ApiException e)
			{
				// A 404 means the content is missing. It returns an empty array, not null, and the
				// parent handler is not told. Any other error is handled and gives null.
				if (e.StatusCode == 404)
				{
					return new byte[0];
				}
				this.HandleApiException(e);
				return null;
			}
		}

		public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
		{
			var dataSourceID = Parent.ID;

			var tempConnectionID = Guid.Parse(connectionID);
			var connection = GetConnectionFromID(tempConnectionID);
			if (connection == null)
			{
				return null;
			}

			var repositoryId = Guid.Parse(connection.RepositoryID);

			var privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);
			// Default becomes an empty string, so it matches items whose PrivateSubType is empty.
			// Any other value is matched by its enum name.
			privateSubTypeAsString = privateSubType == PrivateAttachmentType.Default ? string.Empty : privateSubTypeAsString;
			try
			{
				return DaldevelHubDataSourceManager.GetAttachments(dataSourceID, repositoryId, tempConnectionID)
					.FirstOrDefault(attachment => attachment.IsPrivate && attachment.PrivateSubType.Equals(privateSubTypeAsString));
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
				return null;
			}
		}

		public override AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
		{
			// An empty list gives null.
			var attachments = this.GetPrivateAttachments(connection, AttachmentManager.ToPrivateAttachmentTypeEnum(privateSubType));
			// "Last" follows the order of the list the hub returns.
			return attachments.LastOrDefault();
		}

		public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
		{
			var dataSourceID = Parent.ID;
			var repositoryId = Guid.Parse(connection.RepositoryID);
			// Unlike GetEmbeddedAttachment, Default is not mapped to an empty string here and is
			// matched by its enum name.
			var privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);

			try
			{
				var attachments = new SortableBindingList<AttachmentItem>(DaldevelHubDataSourceManager
					.GetAttachments(dataSourceID, repositoryId, connection.ID)
					.Where(a => a.IsPrivate && a.PrivateSubType.Equals(privateSubTypeAsString))
					.ToList());
				return attachments;
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
				return new SortableBindingList<AttachmentItem>();
			}
		}

		public override void SaveAttachment(AttachmentItem attachmentItem)
		{
			// Passes the item's own Filename and no byte content.
			this.SaveAttachment(attachmentItem, attachmentItem.Filename, null);
		}

		public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
		{
			var dataSourceID = Parent.ID;
			var connection = this.GetConnectionFromID(attachmentItem.ConnectionID);
			// Falls back to the current data source's RepositoryID when the connection is not
			// found or has an empty RepositoryID.
			var repositoryId = Guid.Parse(string.IsNullOrEmpty(connection?.RepositoryID) ? DataSourceManager.GetCurrentDataSource().RepositoryID : connection.RepositoryID);

			try
			{
				DaldevelHubDataSourceManager.SaveAttachment(dataSourceID, repositoryId, attachmentItem.ConnectionID, attachmentItem.ID, attachmentItem, fileName, data);
			}
			catch (ApiException e)
			{
				this.HandleApiException(e);
			}
		}

		public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
		{
			// The content comes from the file at attachmentPath, and that path is passed on as the
			// file name.
			var bytes = FileUtils.ReadAllBytes(attachmentPath);
			this.SaveAttachment(attachmentItem, attachmentPath, bytes);
		}

		private Connection GetConnectionFromID(Guid connectionID)
		{
			// Looks the connection up in the current data source engine. It may be null, which
			// GetEmbeddedAttachment checks for.
			return EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
		}

		private void HandleApiException(ApiException e)
		{
			// If the parent does not implement the handler interface, the exception is silently
			// discarded.
			if (this.Parent is IHubApiExceptionHandler exceptionHandler)
			{
				exceptionHandler.HandleApiException(e);
			}
		}
	}
}
