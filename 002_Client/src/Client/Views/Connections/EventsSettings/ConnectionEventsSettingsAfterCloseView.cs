/*
 * Edits the port knocks sent after a connection is closed: the knock list through an embedded
 * PortKnocksView, plus interval, verbose level and protocol. The constructor loads these from the
 * connection's Events. Save writes them back onto that same Events object and always returns true.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.EventsSettings
{
    public class ConnectionEventsSettingsAfterCloseView : Grid, ISettingPage
    {
        private readonly Connection connection;
        /// <summary>
        /// Child editor for the knock list, placed into boxPortKnocks by the constructor.
        /// </summary>
        private readonly PortKnocksView portKnocksView = new PortKnocksView();
        [Builder.Object]
        private readonly ComboBox cbProtocol;
        [Builder.Object]
        private readonly SpinButton sbInterval;
        [Builder.Object]
        private readonly SpinButton sbVerboseLevel;
        [Builder.Object]
        private readonly Box boxPortKnocks;

        public ConnectionEventsSettingsAfterCloseView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionEventsSettingsAfterCloseView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            boxPortKnocks.Add(this.portKnocksView);

            LoadSettings();
        }

        public bool Save()
        {
            // Stores an array of the knocks listed in the child view when Save runs.
            this.connection.Events.AfterDisconnectionPortKnocks = this.portKnocksView.PortKnocks.ToArray();
            // ValueAsInt reads the spin buttons as whole numbers.
            this.connection.Events.AfterDisconnectionPortKnockInterval = this.sbInterval.ValueAsInt;
            this.connection.Events.AfterDisconnectionPortKnockVerboseLevel = this.sbVerboseLevel.ValueAsInt;
            this.connection.Events.AfterDisconnectionPortKnockProtocol = GetProtocol();

            return true;
        }

        private void LoadSettings()
        {
            portKnocksView.LoadSettings(this.connection.Events.AfterDisconnectionPortKnocks);
            this.sbInterval.Value = this.connection.Events.AfterDisconnectionPortKnockInterval;
            this.sbVerboseLevel.Value = this.connection.Events.AfterDisconnectionPortKnockVerboseLevel;
            FillProtocol();
        }

        private void FillProtocol()
        {
            // Lists every InternetProtocol value and selects the stored after-disconnect protocol.
            EnumHelper.PopulateLocalized<Daldevel.RemoteDesktopManager.InternetProtocol>(this.cbProtocol,
                value => value == this.connection.Events.AfterDisconnectionPortKnockProtocol);
        }

        private Daldevel.RemoteDesktopManager.InternetProtocol GetProtocol()
        {
            TreeIter iter;
            // With no protocol selected, the enum's default value is stored.
            if (!this.cbProtocol.GetActiveIter(out iter))
                return new Daldevel.RemoteDesktopManager.InternetProtocol();

            // Column 1 of the protocol model holds the enum value.
            return (Daldevel.RemoteDesktopManager.InternetProtocol)this.cbProtocol.Model.GetValue(iter, 1);
        }
    }
}
