/*
 * Describes the rich text document type in the NotePad category, which accepts Word, RTF, plain
 * text and OpenDocument files and uses .rtf as its default extension. When opened, it asks
 * ConnectorFactory for either an embedded or an external connector.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class RichTextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public RichTextEditorDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_RichText, DocumentConnectionType.RichTextEditor, SvgNames.Text)
        {
            this.SupportEmbedded = true;
            // Union merges the four filter arrays and drops exact duplicate entries before the
            // result is turned into an array.
            this.Filter = FilterConsts.WORD_FILTER.Union(FilterConsts.RTF_FILTER).Union(FilterConsts.TEXT_FILE_FILTER).Union(FilterConsts.OPEN_DOCUMENT_FILTER).ToArray();
        }

        public override DocumentTypeCategory Category => DocumentTypeCategory.NotePad;

        public override string DefaultExtension => ".rtf";

        public override BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool useEmbedded = false;

            // External mode always gives the non-embedded connector. Otherwise, the connection's
            // OpenEmbedded flag or an explicit Embedded mode selects the embedded one.
            if (openConnectionMode != OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    useEmbedded = true;
                }
            }

            return ConnectorFactory.ConnectorForConnectionTypeDescriptor(this, useEmbedded);
        }
    }
}
