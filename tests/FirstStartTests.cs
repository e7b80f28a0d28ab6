using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The first start on a new local data source: one root, found again on each load; options
    /// written and read back.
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
        public void OptionsAreSavedAndReadBack() => TestProgram.Invoke(() =>
        {
            OptionManager.Options.ConfirmExit = !OptionManager.Options.ConfirmExit;
            var expected = OptionManager.Options.ConfirmExit;
            OptionManager.SaveOptions(true);

            OptionManager.LoadOptions();

            Assert.Equal(expected, OptionManager.Options.ConfirmExit);
        });
    }
}
