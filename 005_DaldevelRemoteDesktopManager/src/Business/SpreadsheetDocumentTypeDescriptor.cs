/*
 * Describes the spreadsheet document type in the NotePad category, which filters to Excel files,
 * defaults to .xlsx and supports embedding. Opening it picks an embedded or external connector
 * from the open mode and the connection's own preference.
 */
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SpreadsheetDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public SpreadsheetDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Spreadsheet, DocumentConnectionType.Spreadsheet, SvgNames.Spreadsheet)
        {
            this.SupportEmbedded = true;
            this.Filter = FilterConsts.EXCEL_FILTER;
        }

        public override DocumentTypeCategory Category => DocumentTypeCategory.NotePad;

        public override string DefaultExtension => ".xlsx";

        public override BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool useEmbedded = false;

            // An explicit External request overrides connection.OpenEmbedded. In any other mode,
            // either that flag or an Embedded request turns embedding on.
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
