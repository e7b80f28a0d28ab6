/*
 * Describes the generic text document type in the NotePad category, which filters to text files,
 * defaults to .txt and supports embedding. CreateConnector chooses between the embedded and
 * external connector before handing the choice to ConnectorFactory.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextEditorDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_TextEditor, DocumentConnectionType.GenericText, SvgNames.Text)
        {
            this.SupportEmbedded = true;

            this.Filter = FilterConsts.TEXT_FILE_FILTER;
        }

        public override DocumentTypeCategory Category => DocumentTypeCategory.NotePad;

        public override string DefaultExtension => ".txt";

        public override BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool useEmbedded = false;

            // External mode keeps useEmbedded false regardless of the connection. Otherwise,
            // OpenEmbedded on the connection or an Embedded mode request sets it true.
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
