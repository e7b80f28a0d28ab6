/*
 * Shows plain-text and RTF documents in an embedded text view, and each type is registered for
 * both flag values. CreateFrame exports the entry's document to a string and hands it to the view
 * with the connection result. Any exception during export or construction is discarded: the user
 * gets the InvalidTextRtfDocument message and null is returned, so no view opens.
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
    [ConnectorForConnectionTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor), true)]
    public class EmbeddedTextDocumentConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedTextView(result, DocumentTypeService.ExportDocumentToString(result.Connection));
            }
            catch (Exception)
            {
                UIService.ShowErrorMessage(MsgResources.InvalidTextRtfDocument, false);
                return null;
            }
        }
    }
}
