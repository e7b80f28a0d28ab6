/*
 * Delegates connector creation to the document type descriptor that DocumentTypeService finds for
 * the connection's document type and subtype.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class ConnectionDocumentConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var documentTypeDescriptor = Kernel.DocumentTypeService.Find(connection.Document.DocumentType, connection.Document.ConnectionSubType);
            // When no document type matches, no connector is built and the caller receives null.
            if (documentTypeDescriptor == null)
            {
                return null;
            }

            return documentTypeDescriptor.CreateConnector(connection, openConnectionMode);
        }
    }
}
