/*
 * Keeps a fixed, ordered registry of document type descriptors and turns a document connection's
 * content into bytes, a string or a local file path. The static constructor fills the registry
 * once, and every Find overload returns the first matching descriptor, so the order in Load
 * decides ties. Content comes from one of three places, chosen by the document's data mode: bytes
 * embedded in the connection, an attachment, or an external file name. For external files, an http
 * or https URL is first downloaded into the temp directory. Temp copies are usually marked
 * read-only, so the writers clear that flag before they overwrite a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    internal static class DocumentTypeManager
    {
        /// <summary>
        /// Filled only by Load in the static constructor; nothing else in this class adds or
        /// removes entries.
        /// </summary>
        private static readonly List<DocumentTypeDescriptor> descriptors = new List<DocumentTypeDescriptor>();

        static DocumentTypeManager()
        {
            Load();
        }

        /// <summary>
        /// Returns a new array on each read, so callers cannot change the registry through it.
        /// </summary>
        public static DocumentTypeDescriptor[] Descriptors => descriptors.ToArray();

        /// <summary>
        /// Download any web file in the current user temporary directory
        /// </summary>
        /// <returns>The local file path, or null when the download failed</returns>
        public static string DownloadWebFile(string httpFilename, bool useDefaultCredentials)
        {
            // Written inside the progress lambda and read after ShowWaitProgress returns. It stays
            // null on an empty file name, on an exception, or when no file appears after the
            // download.
            string returnValue = null;

            UIService.ShowWaitProgress("Downloading File ...", () =>
            {
                string filename = Path.GetFileName(httpFilename);
                if (string.IsNullOrEmpty(filename))
                {
                    return;
                }

                // The temp path depends only on the file name, so two URLs with the same last
                // segment write to the same local file.
                string localTarget = FileUtils.Combine(FileManager.TempDirectory, filename);
                // Clears the read-only flag that ExportDocumentToFile sets on an earlier download
                // of the same name, so that DownloadFile can overwrite it.
                FileUtils.SetFileReadOnly(localTarget, false);

                try
                {
                    WebClient webClient = new WebClient();
                    if (useDefaultCredentials)
                    {
                        webClient.Credentials = CredentialCache.DefaultCredentials;
                    }

                    webClient.DownloadFile(httpFilename, localTarget);
                    if (File.Exists(localTarget))
                    {
                        returnValue = localTarget;
                    }
                }
                catch (System.Exception e)
                {
                    // Download errors are logged and reported to the user, but not rethrown; the
                    // caller sees only the null result.
                    LogManager.LogSilentError(e, true);
                    UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveX, filename), false);
                }
            });

            return returnValue;
        }

        /// <summary>
        /// Web documents are downloaded, read into memory and then deleted, so no temp copy is left
        /// behind. Other external documents are read from the stored path as it stands.
        /// </summary>
        public static byte[] ExportDocumentToBytes(Connection connection)
        {
            switch (connection.Document.DocumentDataMode)
            {
                case DocumentDataMode.EmbeddedDataInConnection:
                    return ExportToBytesEmbeddedDataInConnection(connection);

                case DocumentDataMode.EmbeddedDataInAttachment:
                    return AttachmentManager.ExportToBytesEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.Document);

                default:
                    if (IsValidWebUrl(connection.Document.Filename))
                    {
                        string localTarget = DownloadWebFile(connection.Document.Filename, connection.Document.UseWebDefaultCredentials);
                        if (string.IsNullOrEmpty(localTarget))
                        {
                            return null;
                        }

                        byte[] content = FileUtils.ReadAllBytes(localTarget);
                        // This delete works because DownloadWebFile never sets the read-only flag
                        // on the file it creates.
                        File.Delete(localTarget);
                        return content;
                    }

                    return FileUtils.ReadAllBytes(connection.Document.Filename);
            }
        }

        /// <summary>
        /// Returns a path the caller can open. With webSupportedDirectly set, a web URL is returned
        /// unchanged instead of being downloaded. A local external file is returned by path and is
        /// not copied.
        /// </summary>
        public static string ExportDocumentToFile(Connection connection, bool tempDocumentReadOnly = true, bool webSupportedDirectly = false)
        {
            switch (connection.Document.DocumentDataMode)
            {
                case DocumentDataMode.EmbeddedDataInConnection:
                    return ExportToFileEmbeddedDataInConnection(connection, tempDocumentReadOnly, connection.Document.Filename);

                case DocumentDataMode.EmbeddedDataInAttachment:
                    // Offline embedded data, when present, is passed to the attachment export
                    // alongside the attachment key, which is the connection ID.
                    return AttachmentManager.ExportToFileEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.Document, tempDocumentReadOnly, connection.Document.Filename, connection.OfflineEmbeddedDataInfo?.Data);

                default:
                    if (!webSupportedDirectly && IsValidWebUrl(connection.Document.Filename))
                    {
                        string localTarget = DownloadWebFile(connection.Document.Filename, connection.Document.UseWebDefaultCredentials);
                        if (string.IsNullOrEmpty(localTarget))
                        {
                            return null;
                        }

                        // Downloaded copies are always made read-only here, regardless of
                        // tempDocumentReadOnly.
                        FileUtils.SetFileReadOnly(localTarget, true);
                        return localTarget;
                    }

                    return connection.Document.Filename;
            }
        }

        public static string ExportDocumentToString(Connection connection)
        {
            byte[] content = ExportDocumentToBytes(connection);
            return StringUtils.FromBytes(content);
        }

        public static byte[] ExportToBytesEmbeddedDataInConnection(Connection connection)
        {
            // Returns null for a null connection; the Document of a non-null connection is used
            // without a check.
            return connection?.Document.Data;
        }

        /// <summary>
        /// Matches the extension against each descriptor's filter list, ignoring case. For example,
        /// "Report.DOCX" becomes "DOCX" and matches a filter entry "docx". Returns null when there
        /// is no name or no extension.
        /// </summary>
        public static DocumentTypeDescriptor Find(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            string fileNameAsFilter = FileUtils.GetExtension(fileName);
            if (string.IsNullOrEmpty(fileNameAsFilter))
            {
                return null;
            }

            // Trimming the dot lets the comparison work whether or not GetExtension includes it.
            fileNameAsFilter = fileNameAsFilter.TrimStart('.');

            return descriptors.FirstOrDefault(connectionTypeDescriptor => connectionTypeDescriptor.Filter.Any(filter => filter.ToUpper() == fileNameAsFilter.ToUpper()));
        }

        /// <summary>
        /// Returns null for anything that is not a Document connection. Otherwise it uses the same
        /// type and subtype matching as the overload below, applied to the connection's document.
        /// </summary>
        public static DocumentTypeDescriptor Find(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Document)
            {
                return null;
            }

            foreach (DocumentTypeDescriptor document in descriptors)
            {
                if (document.ConnectionType == connection.Document.DocumentType &&
                    StringUtils.NullToEmpty(document.SubType).ToUpper() == StringUtils.NullToEmpty(connection.Document.ConnectionSubType).ToUpper())
                {
                    return document;
                }
            }

            return null;
        }

        public static DocumentTypeDescriptor Find(DocumentConnectionType connectionType, string connectionSubType)
        {
            foreach (DocumentTypeDescriptor document in descriptors)
            {
                // A null subtype counts as an empty one, and the comparison ignores case, so null,
                // "" and a descriptor with no subtype all match each other.
                if (document.ConnectionType == connectionType && StringUtils.NullToEmpty(document.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
                {
                    return document;
                }
            }

            return null;
        }

        /// <summary>
        /// EndsWith here compares case-sensitively, so "A.DOCX" or "a.doc" falls through to Text,
        /// as do null and empty names.
        /// </summary>
        public static DocumentConnectionType GetDocumentTypeFromExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return DocumentConnectionType.Text;
            }

            if (fileName.EndsWith(".xlsx") || fileName.EndsWith(".xls"))
            {
                return DocumentConnectionType.Excel;
            }

            if (fileName.EndsWith(".docx"))
            {
                return DocumentConnectionType.Word;
            }

            if (fileName.EndsWith(".vsdx"))
            {
                return DocumentConnectionType.Visio;
            }

            if (fileName.EndsWith(".pptx"))
            {
                return DocumentConnectionType.PowerPoint;
            }

            if (fileName.EndsWith(".pdf"))
            {
                return DocumentConnectionType.PDF;
            }

            return DocumentConnectionType.Text;
        }

        /// <summary>
        /// Unknown types fall back to the all-files filter, whereas GetFilter(Connection) returns
        /// null for the same case.
        /// </summary>
        public static string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            DocumentTypeDescriptor document = Find(documentConnectionType, connectionSubType);

            if (document == null)
            {
                return FilterConsts.ALL_FILES_FILTER;
            }

            return document.Filter;
        }

        public static string[] GetFilter(Connection connection)
        {
            DocumentTypeDescriptor document = Find(connection);

            if (document == null)
            {
                return null;
            }

            return document.Filter;
        }

        /// <summary>
        /// Joins the enum name and the subtype with no separator; for example, Text with subtype
        /// "Abc" gives "TextAbc", and an empty subtype gives just "Text".
        /// </summary>
        public static string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return connectionType.ToString();
            }

            return connectionType.ToString() + connectionSubType;
        }

        public static bool IsEmbeddedDataInAttachment(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return (connection.Document.DocumentDataMode == DocumentDataMode.EmbeddedDataInAttachment);
        }

        /// <summary>
        /// True only when a descriptor is registered for the pair and SupportService also accepts
        /// it.
        /// </summary>
        public static bool IsSupported(DocumentConnection connection)
        {
            DocumentTypeDescriptor descriptor = Find(connection.DocumentType, connection.ConnectionSubType);

            return (descriptor != null && SupportService.IsSupported(descriptor));
        }

        public static bool IsSupported(DocumentConnectionType type, string subType)
        {
            DocumentTypeDescriptor descriptor = Find(type, subType);

            return (descriptor != null && SupportService.IsSupported(descriptor));
        }

        /// <summary>
        /// Always downloads web documents, because webSupportedDirectly is fixed to false.
        /// </summary>
        public static string PrepareDocument(Connection connection, bool tempDocumentReadOnly = true)
        {
            return ExportDocumentToFile(connection, tempDocumentReadOnly, false);
        }

        /// <summary>
        /// Sets or clears the read-only attribute of a document being opened.
        /// </summary>
        /// <param name="connection">The connection to check for remote read only.</param>
        /// <param name="filename">Filename to set the attribute on.</param>
        /// <param name="openConnectionMode">The open connection mode used.</param>
        public static void SetReadOnlyStateOnOpen(Connection connection, string filename, OpenConnectionMode openConnectionMode)
        {
            // Any exception from reading or setting the attributes, such as a missing file, is
            // logged at debug level and ignored, and the attribute is left as it was.
            try
            {
                FileAttributes attributes = File.GetAttributes(filename);

                //When session in read only, file always locked to prevent modification
                if (ConnectionStateManager.IsCheckedOutByOtherUser(connection, false) || openConnectionMode == OpenConnectionMode.ControlledReadOnly)
                {
                    // Bitwise OR adds only the read-only bit and keeps the file's other
                    // attributes.
                    attributes = attributes | FileAttributes.ReadOnly;
                    File.SetAttributes(filename, attributes);
                }
                else
                {
                    // The AND with the complement removes only the read-only bit.
                    attributes = attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(filename, attributes);
                }
            }
            catch (System.Exception e)
            {
                LogManager.LogDebug(e, false, true);
            }
        }

        /// <summary>
        /// False when no descriptor matches the connection, the same as when the descriptor does
        /// not support it.
        /// </summary>
        public static bool SupportEmbedded(Connection connection)
        {
            DocumentTypeDescriptor descriptor = Find(connection);
            if (descriptor == null)
            {
                return false;
            }

            return descriptor.SupportEmbedded;
        }

        public static bool SupportExternal(Connection connection)
        {
            DocumentTypeDescriptor descriptor = Find(connection);
            if (descriptor == null)
            {
                return false;
            }

            return descriptor.SupportExternal;
        }

        private static string ExportToFileEmbeddedDataInConnection(Connection connection, bool readOnly, string fileName)
        {
            if (connection == null)
            {
                return null;
            }

            // Only the last segment of the stored name is used, so documents with the same name
            // share one temp file.
            string localTarget = Path.GetFileName(fileName);

            localTarget = FileUtils.Combine(FileManager.TempDirectory, localTarget);
            byte[] content = connection.Document.Data;

            // An earlier export may have left this file read-only, so the flag is cleared before
            // the delete.
            if (File.Exists(localTarget))
            {
                FileUtils.SetFileReadOnly(localTarget, false);
                File.Delete(localTarget);
            }

            File.WriteAllBytes(localTarget, content);

            if (readOnly)
            {
                FileUtils.SetFileReadOnly(localTarget, true);
            }

            return localTarget;
        }

        private static bool IsValidWebUrl(string url)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return false;
            }

            if (url.StartsWith("http://", System.StringComparison.InvariantCultureIgnoreCase) ||
                url.StartsWith("https://", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The order of these calls is the search order for every Find overload, so an earlier
        /// descriptor wins when two match the same extension or type.
        /// </summary>
        private static void Load()
        {
            descriptors.Add(new DefaultDocumentTypeDescriptor());
            descriptors.Add(new WordDocumentTypeDescriptor());
            descriptors.Add(new ExcelDocumentTypeDescriptor());
            descriptors.Add(new PowerPointDocumentTypeDescriptor());
            descriptors.Add(new CertificateDocumentTypeDescriptor());

            #region OneNote
            descriptors.Add(new OneNoteDocumentTypeDescriptor());
            #endregion

            #region PDF
            descriptors.Add(new PDFDocumentTypeDescriptor());
            #endregion

            #region Visio
            descriptors.Add(new VisioDocumentTypeDescriptor());
            #endregion

            #region TextEditor
            descriptors.Add(new TextPlainDocumentTypeDescriptor());
            #endregion

            #region RichTextEditor
            descriptors.Add(new TextRtfDocumentTypeDescriptor());
            #endregion

            #region ImageEditor
            descriptors.Add(new ImageDocumentTypeDescriptor());
            #endregion

            #region PhonebookEditor
            descriptors.Add(new PhonebookDocumentTypeDescriptor());
            #endregion

            #region Spreadsheet
            descriptors.Add(new SpreadsheetDocumentTypeDescriptor());
            #endregion

            #region RichTextEditor
            descriptors.Add(new RichTextEditorDocumentTypeDescriptor());
            #endregion

            #region Video
            descriptors.Add(new VideoDocumentTypeDescriptor());
            #endregion

            #region Email
            descriptors.Add(new EmailDocumentTypeDescriptor());
            #endregion

            #region HTML
            descriptors.Add(new HtmlDocumentTypeDescriptor());
            #endregion

            #region HTML Editor
            descriptors.Add(new HtmlEditorDocumentTypeDescriptor());
            #endregion

            #region WYRPT
            descriptors.Add(new RDDDocumentTypeDescriptor());
            #endregion

            #region Untyped
            descriptors.Add(new TextEditorDocumentTypeDescriptor());
            #endregion
        }
    }
}
