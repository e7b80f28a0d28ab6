/*
 * Batch action that, for internal web browser connections, sets fixed user name and password
 * control ids on the connection's web settings and saves the connection back to the current data
 * source. Each Execute does its save inside a data source batch and then refreshes the main view.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BatchActionAutomaticWeb : BaseBatchAction
    {
        public BatchActionAutomaticWeb()
        {
            SmallImage = ImageResources.BatchActionAutomaticAutofillWebSmall;
            LargeImage = ImageResources.BatchActionAutomaticAutofillWebLarge;
        }

        public override BatchActionCategory Category => BatchActionCategory.AutomaticWeb;

        public override string Name => UIResources.mnuAutomaticAutofillWeb;

        public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
        {
            return connection.ConnectionType == ConnectionType.InternalWebBrowser;
        }

        public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
        {
            BatchActionResult result = new BatchActionResult();
            result.ConnectionId = connection.ID;
            result.Status = BatchActionResultStatus.None;

            ConnectionService.DataSource.BeginBatch();
            try
            {
                connection.Web.UserNameControlId = "[UserName]";
                connection.Web.PasswordControlId = "[Password]";

                ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.AllCompatible, true, false);

                // Reached only when SaveConnection returns normally; if it throws, the exception
                // propagates and no result is returned.
                result.Status = BatchActionResultStatus.OK;
            }
            finally
            {
                // Runs even when the save throws, so the batch opened above is always closed.
                ConnectionService.DataSource.EndBatch();
            }

            // Refreshes after the batch is closed, once for every connection executed.
            UIService.FrmMain.RefreshView(false);

            return result;
        }
    }
}
