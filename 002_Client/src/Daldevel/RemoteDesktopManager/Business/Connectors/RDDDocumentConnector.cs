/*
 * Imports a data source from a document entry instead of opening a session, so every path through
 * Connect returns null.
 */
using System.IO;
using Client;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(RDDDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(RDDDocumentTypeDescriptor), true)]
    public class RDDDocumentConnector : BaseConnector
    {
        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The wait indicator stays up until the using block ends, including on the early
            // returns.
            using (new WaitProgressHandler(MsgResources.ImportingDataSources))
            {
                var file = DocumentTypeService.PrepareDocument(connection, true);

                if (!File.Exists(file))
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.FileNotFound, file), false);
                    return null;
                }

                // Only the first imported data source is used; a null or empty import ends without
                // a message.
                var dataSourceArray = ImportExportManager.ImportDataSource(file);

                if (dataSourceArray == null || dataSourceArray.Length == 0)
                {
                    return null;
                }
                else
                {
                    var dataSource = dataSourceArray[0];

                    // When selecting by this ID succeeds, nothing is added or saved.
                    if (DataSourceManager.SelectDataSource(dataSource.ID))
                    {
                        return null;
                    }

                    // The new source is added, selected, saved to the options and shown in the
                    // refreshed main-window list, in that order. SelectDataSource is called a
                    // second time because the first call ran before the source was in the list.
                    OptionManager.Options.DataSourceList.Add(dataSource);
                    DataSourceManager.SelectDataSource(dataSource.ID);
                    OptionManager.SaveOptions(false);
                    UIService.FrmMain.RefreshDataSources();
                }

                return null;
            }
        }
    }
}
