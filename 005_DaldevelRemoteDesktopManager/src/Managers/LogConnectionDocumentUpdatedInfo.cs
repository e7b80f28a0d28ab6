/*
 * Logs a document update as a kind of edit. The base constructor first sets the edit message, and
 * then this constructor overwrites it with the document-updated text through FormatMessage.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public class LogConnectionDocumentUpdatedInfo : LogConnectionEditedInfo
	{
		#region ctor

        public LogConnectionDocumentUpdatedInfo(Connection connection, string dataSourceId, string repositoryId) : base(connection, dataSourceId, repositoryId)
        {
            this.Message = FormatMessage(BusinessResources.ConnectionLogMessage_DocumentUpdated, connection); 
        }
        #endregion
    }
}
