/*
 * Edits which WaykNow connection a connection's VPN setting points to. The available connections
 * are wrapped as WaykBastionConnection items and put in a combo box, with display text in column 0
 * and the wrapper in column 1. The entry whose ID string equals connection.VPN.WaykBastionID is
 * preselected. The browse picker changes the choice through the WaykBastionId setter, and Save
 * writes the selected ID back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.VPNSettings
{
    [EditorForTypeDescriptor(typeof(WaykBastionVPNTypeDescriptor))]
    public class WaykBastionVPNSettingsView : BaseVPNSettingsView
    {
        public WaykBastionVPNSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/VPNSettings/WaykBastionVPNSettingsView.cs")) { }

        private const int COMBO_BOX_NAME = 0;
        private const int COMBO_BOX_VALUE = 1;

        [Builder.Object] private readonly ComboBox cbWaykBastion;
        [Builder.Object] private readonly ListStore storeWaykBastion;

        readonly Connection connection;

        WaykBastionVPNSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            // The connection must be assigned before LoadSettings runs, because LoadSettings reads
            // connection.VPN to pick the active entry.
            this.connection = connection;

            LoadSettings();
        }

        public override VPNApplication Application => VPNApplication.WaykBastion;

        public override bool Save()
        {
            // Stores the selected ID as a string, which is the empty Guid's string when nothing
            // valid is selected.
            connection.VPN.WaykBastionID = WaykBastionId;
            return true;
        }

        void LoadSettings()
        {
            foreach (var session in GetAvailableWaykDenConnections())
            {
                var iter = storeWaykBastion.AppendValues(session.ToString(), session);

                // Matching compares string forms, since the stored setting is a string and the
                // session ID is a Guid.
                if (session.ID.ToString() == connection.VPN.WaykBastionID)
                {
                    cbWaykBastion.SetActiveIter(iter);
                }
            }
        }

        string WaykBastionId
        {
            get
            {
                // Falls back to the empty Guid's string when no entry is active or the active row
                // does not hold a WaykBastionConnection.
                if (!cbWaykBastion.GetActiveIter(out TreeIter iter))
                {
                    return Guid.Empty.ToString();
                }

                if (!(storeWaykBastion.GetValue(iter, COMBO_BOX_VALUE) is WaykBastionConnection selectedConnection))
                {
                    return Guid.Empty.ToString();
                }

                return selectedConnection.ID.ToString();
            }

            set
            {
                // Activates the first entry before searching, so an ID with no match leaves that
                // first entry selected.
                cbWaykBastion.Active = 0;

                // Foreach stops at the first row whose ID string equals the value, because the
                // callback returns true there.
                storeWaykBastion.Foreach((model, path, iter) => {
                    if ((storeWaykBastion.GetValue(iter, COMBO_BOX_VALUE) as WaykBastionConnection)?.ID.ToString() != value) return false;
                    cbWaykBastion.SetActiveIter(iter);
                    return true;
                });
            }
        }

        void OnBrowse(object sender, EventArgs args)
        {
            // The picker is given the underlying Connection objects. A null result means nothing
            // was chosen, and the selection stays as it was.
            var session = UIManager.ShowSelectEntry(GetAvailableWaykDenConnections().Select(x => x.Connection).ToArray());
            if (session == null) return;

            WaykBastionId = session.ID.ToString();
        }

        private List<WaykBastionConnection> GetAvailableWaykDenConnections()
        {
            var list = new List<WaykBastionConnection>();

            // Only connections of type WaykNow are offered. Each one becomes a wrapper copying its
            // ID and Name, and a new list is built on every call.
            foreach (var session in ConnectionManager.Connections.Where(c => c.ConnectionType == ConnectionType.WaykNow))
            {
                list.Add(new WaykBastionConnection()
                {
                    Connection = session,
                    ID = session.ID,
                    Name = session.Name
                });
            }

            return list;
        }

        private class WaykBastionConnection
        {
            public Connection Connection { get; set; }
            public Guid ID { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Shows the wrapped connection's own text, falling back to Name when Connection is
            /// null.
            /// </summary>
            public override string ToString() => Connection?.ToString() ?? Name;
        }
    }
}
