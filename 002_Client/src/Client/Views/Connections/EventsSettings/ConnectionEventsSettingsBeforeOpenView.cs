/*
 * Edits the port knocks sent before a connection opens: a knock list held by an embedded
 * PortKnocksView, the interval, the verbose level and the protocol. Values are read from the
 * connection's Events when the page is built. Save copies them back onto the same object, the
 * BeforeConnection fields only, and never reports failure.
 */
using System.Diagnostics.CodeAnalysis;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.EventsSettings
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public class ConnectionEventsSettingsBeforeOpenView : Grid, ISettingPage
    {
        private readonly Connection connection;
        /// <summary>
        /// Child editor for the knock list, added to boxPortKnocks in the constructor.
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

        public ConnectionEventsSettingsBeforeOpenView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionEventsSettingsBeforeOpenView(Connection connection, Builder builder)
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
            // The knocks shown in the child view are stored as an array.
            this.connection.Events.BeforeConnectionPortKnocks = this.portKnocksView.PortKnocks.ToArray();
            // Spin button values are taken as whole numbers through ValueAsInt.
            this.connection.Events.BeforeConnectionPortKnockInterval = this.sbInterval.ValueAsInt;
            this.connection.Events.BeforeConnectionPortKnockVerboseLevel = this.sbVerboseLevel.ValueAsInt;
            this.connection.Events.BeforeConnectionPortKnockProtocol = GetProtocol();

            return true;
        }

        private void LoadSettings()
        {
            portKnocksView.LoadSettings(this.connection.Events.BeforeConnectionPortKnocks);
            this.sbInterval.Value = this.connection.Events.BeforeConnectionPortKnockInterval;
            this.sbVerboseLevel.Value = this.connection.Events.BeforeConnectionPortKnockVerboseLevel;
            FillProtocol();
        }

        private void FillProtocol()
        {
            // Lists every InternetProtocol value and selects the stored before-connect protocol.
            EnumHelper.PopulateLocalized<Daldevel.RemoteDesktopManager.InternetProtocol>(this.cbProtocol,
                value => value == this.connection.Events.BeforeConnectionPortKnockProtocol);
        }

        private Daldevel.RemoteDesktopManager.InternetProtocol GetProtocol()
        {
            TreeIter iter;
            // If no protocol row is active, the enum's default value is returned.
            if (!this.cbProtocol.GetActiveIter(out iter))
                return new Daldevel.RemoteDesktopManager.InternetProtocol();

            // The enum value sits in column 1 of the protocol model.
            return (Daldevel.RemoteDesktopManager.InternetProtocol)this.cbProtocol.Model.GetValue(iter, 1);
        }
    }
}
