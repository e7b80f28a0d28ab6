/*
 * Gives access to document type descriptors and document handling by forwarding every call to the
 * static DocumentTypeManager. Descriptors are exposed twice: once as the concrete
 * DocumentTypeDescriptor array, and once through the explicit IBaseConnectionTypeService
 * implementation as IConnectionTypeDescriptor entries. Code that holds only the base interface
 * therefore sees the same descriptors. Descriptor lookups come in three overloads, keyed by file
 * name, by connection, or by type plus sub-type string.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DocumentTypeService : IDocumentTypeService
    {
        public DocumentTypeDescriptor[] Descriptors
        {
            get
            {
                return DocumentTypeManager.Descriptors;
            }
        }

        public string ServiceName
        {
            get
            {
                return "DocumentTypeService";
            }
        }

        /// <summary>
        /// The assignment converts DocumentTypeDescriptor[] to IConnectionTypeDescriptor[] through
        /// array covariance, so the same array object is returned, not a copy. Storing an element
        /// of another descriptor type through this view would throw ArrayTypeMismatchException.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors
        {
            get
            {
                IConnectionTypeDescriptor[] descriptors = Descriptors;
                return descriptors;
            }
        }

        /// <summary>
        /// One of two export forms for the same connection: this one returns raw bytes, and
        /// ExportDocumentToString returns a string.
        /// </summary>
        public byte[] ExportDocumentToBytes(Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToBytes(connection);
        }

        public string ExportDocumentToString(Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToString(connection);
        }

        public DocumentTypeDescriptor Find(string fileName)
        {
            return DocumentTypeManager.Find(fileName);
        }

        public DocumentTypeDescriptor Find(Connection connection)
        {
            return DocumentTypeManager.Find(connection);
        }

        public DocumentTypeDescriptor Find(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.Find(connectionType, connectionSubType);
        }

        /// <summary>
        /// Both overloads return a string array from the manager; one takes type and sub-type, the
        /// other a whole connection.
        /// </summary>
        public string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetFilter(documentConnectionType, connectionSubType);
        }

        public string[] GetFilter(Connection connection)
        {
            return DocumentTypeManager.GetFilter(connection);
        }

        public string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public bool IsEmbeddedDataInAttachment(Connection connection)
        {
            return DocumentTypeManager.IsEmbeddedDataInAttachment(connection);
        }

        /// <summary>
        /// tempDocumentReadOnly defaults to true and is passed through unchanged. The returned
        /// string comes directly from DocumentTypeManager.PrepareDocument.
        /// </summary>
        public string PrepareDocument(Connection connection, bool tempDocumentReadOnly = true)
        {
            return DocumentTypeManager.PrepareDocument(connection, tempDocumentReadOnly);
        }

        /// <summary>
        /// Hands the connection, the opened file name and the open mode to the manager together;
        /// nothing is returned to the caller.
        /// </summary>
        public void SetReadOnlyStateOnOpen(Connection connection, string filename, OpenConnectionMode openConnectionMode)
        {
            DocumentTypeManager.SetReadOnlyStateOnOpen(connection, filename, openConnectionMode);
        }
    }
}
