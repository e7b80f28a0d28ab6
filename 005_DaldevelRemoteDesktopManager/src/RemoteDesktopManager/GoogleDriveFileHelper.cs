/*
 * Decides how Drive files are downloaded and named. GetExportMimeType picks an export format for
 * native Google Docs and Sheets, GetExtensionFromMimeType maps a type to a file extension, and
 * IsFolder tests for Drive folders. The nested IDriveDownloader interface lets callers run either
 * a Drive export request or a get request through the same download calls.
 */
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopManager
{
    public static class GoogleDriveFileHelper
    {
        private const string EXCEL_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        private const string GOOGLE_DOCS_MIMETYPE = "application/vnd.google-apps.document";
        private const string GOOGLE_SPREADSHEET_MIMETYPE = "application/vnd.google-apps.spreadsheet";
        private const string WORD_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        /// <summary>
        /// Returns the MIME type to request. For example, a Sheets file whose supported types
        /// include the Excel type gets the Excel type. A Docs file offered only "application/pdf"
        /// and "text/html" gets whichever key the dictionary enumerates first.
        /// </summary>
        public static string GetExportMimeType(string mimeType, IDictionary<string, string> supportedExportTypes)
        {
            // With no supported types there is nothing to pick, so the input type comes back
            // unchanged; this also keeps First() from throwing on an empty dictionary.
            if (supportedExportTypes == null || supportedExportTypes.Count < 1) return mimeType;

            switch (mimeType)
            {
                case GOOGLE_SPREADSHEET_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(EXCEL_EXPORT_MIMETYPE)) return EXCEL_EXPORT_MIMETYPE;

                    // else default to the first entry in supportedExportTypes
                    return supportedExportTypes.Keys.First();

                case GOOGLE_DOCS_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(WORD_EXPORT_MIMETYPE)) return WORD_EXPORT_MIMETYPE;

                    // else attempt to default to "text/plain"
                    if (supportedExportTypes.ContainsKey("text/plain")) return "text/plain";

                    // else default to the first entry in supportedExportTypes
                    return supportedExportTypes.Keys.First();

                default:
                    // if not GOOGLE_SPREADSHEET_MIMETYPE || GOOGLE_DOCS_MIMETYPE -- do not request anything other than normal file download
                    return mimeType;
            }
        }

        /// <summary>
        /// Returns an extension with its leading dot, or an empty string for any type not listed,
        /// including null.
        /// </summary>
        public static string GetExtensionFromMimeType(string mimeType)
        {
            switch (mimeType)
            {
                // The native Sheets type shares ".xlsx" with its preferred export type, so a name
                // built from either one gets the same extension.
                case GOOGLE_SPREADSHEET_MIMETYPE:
                case EXCEL_EXPORT_MIMETYPE:
                    return ".xlsx";

                case "application/pdf":
                    return ".pdf";

                case WORD_EXPORT_MIMETYPE:
                    return ".docx";

                // The OpenDocument text type maps to ".odt" here.
                case "application/vnd.oasis.opendocument.text":
                    return ".odt";

                case "image/svg+xml":
                    return ".svg";

                case "text/csv":
                    return ".csv";

                case "image/jpeg":
                    return ".jpg";

                case "text/html":
                    return ".html";

                case "application/rtf":
                    return ".rtf";

                // The native Docs type maps to ".txt", not to ".docx" like its preferred export
                // type.
                case GOOGLE_DOCS_MIMETYPE:
                case "text/plain":
                    return ".txt";
            }

            return string.Empty;
        }

        /// <summary>
        /// Extension method that compares the MIME type exactly against the Drive folder type, so a
        /// null MIME type yields false.
        /// </summary>
        public static bool IsFolder(this Google.Apis.Drive.v3.Data.File file)
        {
            return file.MimeType == "application/vnd.google-apps.folder";
        }


        /// <summary>
        /// Common surface over the two request kinds, so download code need not know whether it is
        /// exporting or fetching raw content.
        /// </summary>
        public interface IDriveDownloader
        {
            IMediaDownloader MediaDownloader { get; }
            void Download(Stream stream);
            Task<IDownloadProgress> DownloadAsync(Stream stream);
            Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken);
        }
        /// <summary>
        /// Adapter that forwards every member to a wrapped export request.
        /// </summary>
        public class GoogleDriveDownloader : IDriveDownloader
        {
            readonly FilesResource.ExportRequest request;
            public GoogleDriveDownloader(FilesResource.ExportRequest request)
            {
                this.request = request;
            }

            /// <summary>
            /// Exposes the wrapped request's media downloader for callers that need to work with it
            /// directly.
            /// </summary>
            public IMediaDownloader MediaDownloader { get { return this.request.MediaDownloader; } }

            public void Download(Stream stream)
            {
                this.request.Download(stream);
            }

            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return this.request.DownloadAsync(stream);
            }

            public Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken)
            {
                return this.request.DownloadAsync(stream, cancellationToken);
            }
        }

        /// <summary>
        /// Adapter that forwards every member to a wrapped get request, with the same shape as the
        /// class above.
        /// </summary>
        public class GoogleDriveExporter : IDriveDownloader
        {
            readonly FilesResource.GetRequest request;
            public GoogleDriveExporter(FilesResource.GetRequest request)
            {
                this.request = request;
            }

            public IMediaDownloader MediaDownloader { get { return this.request.MediaDownloader; } }

            public void Download(Stream stream)
            {
                this.request.Download(stream);
            }

            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return this.request.DownloadAsync(stream);
            }

            public Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken)
            {
                return this.request.DownloadAsync(stream, cancellationToken);
            }
        }        
    }
}
