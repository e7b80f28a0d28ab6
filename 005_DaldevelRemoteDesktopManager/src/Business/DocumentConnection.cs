using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of document entries, kept on the entry.
    /// </summary>
    public class DocumentConnection
    {
        public bool AllowExport { get; set; }

        public bool AllowPreview { get; set; }

        public string ConnectionSubType { get; set; }

        public byte[] Data { get; set; } = new byte[0];

        /// <summary>
        /// A new document holds its (empty) content in the entry until its editor says otherwise.
        /// </summary>
        public DocumentDataMode DocumentDataMode { get; set; } = DocumentDataMode.EmbeddedDataInConnection;

        public DocumentConnectionType DocumentType { get; set; }

        public string EmbeddedDataID { get; set; }

        public string Filename { get; set; }

        public PDFViewerType PDFViewer { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string Program { get; set; }

        public bool RunAsAdministrator { get; set; }

        public double Size { get; set; }

        public bool UseDefaultWorkingDirectory { get; set; }

        public bool UseShellExecute { get; set; }

        public bool UseWebDefaultCredentials { get; set; }

        public string WorkingDirectory { get; set; }

        public DocumentConnection Clone()
        {
            return (DocumentConnection)MemberwiseClone();
        }
    }
}
