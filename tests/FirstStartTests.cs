using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The first start on a new local data source: one root, found again on each load; options
    /// written and read back; the log written under the Database log record, listed by the log view.
    /// </summary>
    [Collection("Gtk")]
    public class FirstStartTests
    {
        [Fact]
        public void RootSavedOnFirstStartIsTheRootOnTheNextLoad() => TestProgram.Invoke(() =>
        {
            var engine = ConnectionManager.DataSource.Engine;
            Assert.True(engine.HasRootConnection);
            var rootId = engine.RootConnection.ID;

            Assert.True(ConnectionManager.LoadConnections(ConnectionManager.DataSource));

            Assert.Equal(rootId, ConnectionManager.DataSource.Engine.RootConnection.ID);
            var roots = ConnectionManager.DataSource.GetConnections().Where(c => c.ConnectionType == ConnectionType.Root);
            Assert.Single(roots);
        });

        [Fact]
        public void NewDataSourceShowsItsNameOnItsOneRoot() => TestProgram.Invoke(() =>
        {
            // A new local file opened as the program opens it: its root is made and first saved.
            var dataSource = new SQLiteConnectionDataSource { Name = "new file", Database = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db") };
            var previous = ConnectionManager.DataSource;
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.True(ConnectionManager.RefreshConnections(dataSource.Engine));

                Assert.Equal(RootConnectionManager.DEFAULT_ROOT_NAME, dataSource.Engine.RootConnection.Name);
                Assert.DoesNotContain(ConnectionManager.Connections, c => c.ConnectionType == ConnectionType.Root);
            }
            finally
            {
                ConnectionManager.DataSource = previous;
                ConnectionManager.ClearLoadedDataSource();
                ConnectionManager.LoadConnections(previous);
            }
        });

        [Fact]
        public void OptionsAreSavedAndReadBack() => TestProgram.Invoke(() =>
        {
            OptionManager.Options.ConfirmExit = !OptionManager.Options.ConfirmExit;
            var expected = OptionManager.Options.ConfirmExit;
            OptionManager.SaveOptions(true);

            OptionManager.LoadOptions();

            Assert.Equal(expected, OptionManager.Options.ConfirmExit);
        });

        [Fact]
        public void DefaultLogRecordListsWrittenEntriesInTheLogView() => TestProgram.Invoke(() =>
        {
            var record = OptionManager.Options.LocalLogRecord;
            OptionManager.Options.LocalLogRecord = new Daldevel.RemoteDesktopManager.Business.Options.Option().LocalLogRecord;
            LogManager.LogInfo("log view test info");
            LogManager.LogSilentError("log view test silent", false);
            OptionManager.Options.LocalLogRecord = record;

            ActionManager.ApplicationLogs();
            var view = (Client.Views.Embedded.EmbeddedLogFileView)EmbeddedViewManager.TabContainer.CurrentPageWidget;
            var store = (Gtk.ListStore)typeof(Client.Views.Embedded.EmbeddedLogFileView).GetField("storeLogs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view);
            var messages = new System.Collections.Generic.List<string>();
            store.Foreach((model, path, iter) => { messages.Add((string)model.GetValue(iter, 3)); return false; });
            Assert.Contains("log view test info", messages);
            Assert.Contains("log view test silent", messages);
        });
    }
}
