/*
 * Opens HTML editor documents in an embedded editor view, for both values of the descriptor flag.
 * CreateFrame exports the entry's document to a string and passes it, with the result, to the
 * view. If the export or the view fails, the user sees the invalid document message and null is
 * returned.
 */
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor), true)]
    public class EmbeddedHTMLEditorDocumentConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedHTMLEditorView(result, DocumentTypeService.ExportDocumentToString(result.Connection));
            }
            catch (Exception)
            {
                UIService.ShowErrorMessage(MsgResources.InvalidTextRtfDocument, false);
                return null;
            }
        }
    }
}
