/*
 * Specializes the base type service for document types. It adds exporting a document connection to
 * bytes or to a string, looking up descriptors by file name or by connection, and getting file
 * filters as string arrays.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDocumentTypeService : IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>
    {
        byte[] ExportDocumentToBytes(Connection connection);
        string ExportDocumentToString(Connection connection);
        DocumentTypeDescriptor Find(string fileName);
        DocumentTypeDescriptor Find(Connection connection);
        string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType);
        /// <summary>
        /// File filters come either from a type and sub-type pair or directly from a connection.
        /// </summary>
        string[] GetFilter(Connection connection);
        string GetTypeID(DocumentConnectionType connectionType, string connectionSubType);
        bool IsEmbeddedDataInAttachment(Connection connection);
        /// <summary>
        /// TempDocumentReadOnly defaults to true, so callers that want a writable temporary
        /// document must pass false. The result is returned as a string.
        /// </summary>
        string PrepareDocument(Connection connection, bool tempDocumentReadOnly = true);
        /// <summary>
        /// Takes the file name and the OpenConnectionMode along with the connection, so the
        /// read-only state can depend on how the document is opened.
        /// </summary>
        void SetReadOnlyStateOnOpen(Connection connection, string filename, OpenConnectionMode openConnectionMode);
    }
}
