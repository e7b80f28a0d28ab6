using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Lists the entries changed while offline, each ticked to be sent to the data source. Ok
    /// sends the ticked ones (the others are left unaccepted); Cancel, or Go offline when
    /// ShowGoOffline, keeps every change pending.
    /// </summary>
    public class SyncOfflineChangesWindow : Dialog
    {
        private const int COLUMN_ACCEPT = 0;
        private const int COLUMN_CHANGE = 3;

        private readonly Button butCancel;
        private readonly ListStore storeChanges = new ListStore(typeof(bool), typeof(string), typeof(string), typeof(OfflineChange));

        public SyncOfflineChangesWindow(List<OfflineChange> changes)
        {
            Title = UIResources.lblSynchronizer;
            Modal = true;
            TransientFor = UIManager.GetCurrentModalWindow();
            SetDefaultSize(600, 400);

            foreach (var change in changes)
            {
                // A change nobody decided yet is proposed for sending.
                change.Accept = change.Accept ?? true;
                storeChanges.AppendValues(change.Accept.Value, (change.Offline ?? change.Live)?.Name ?? string.Empty, change.RepositoryName ?? string.Empty, change);
            }

            var toggle = new CellRendererToggle();
            toggle.Toggled += OnAcceptToggled;

            var tvChanges = new TreeView(storeChanges);
            tvChanges.AppendColumn(string.Empty, toggle, "active", COLUMN_ACCEPT);
            tvChanges.AppendColumn(UIResources.lblName, new CellRendererText(), "text", 1);
            tvChanges.AppendColumn(UIResources.lblVault, new CellRendererText(), "text", 2);

            var scrolled = new ScrolledWindow { ShadowType = ShadowType.In };
            scrolled.Add(tvChanges);
            ContentArea.PackStart(scrolled, true, true, 0);

            butCancel = (Button)AddButton(UIResources.butCancel, ResponseType.Cancel);
            AddButton(UIResources.butOk, ResponseType.Ok);
            DefaultResponse = ResponseType.Ok;

            ShowAll();
        }

        /// <summary>
        /// Cancel then reads Go offline: closing without sending goes offline.
        /// </summary>
        public bool ShowGoOffline
        {
            get => butCancel.Label == UIResources.butGoOffline;
            set => butCancel.Label = value ? UIResources.butGoOffline : UIResources.butCancel;
        }

        private void OnAcceptToggled(object sender, ToggledArgs args)
        {
            if (!storeChanges.GetIterFromString(out var iter, args.Path))
            {
                return;
            }

            var accept = !(bool)storeChanges.GetValue(iter, COLUMN_ACCEPT);
            storeChanges.SetValue(iter, COLUMN_ACCEPT, accept);
            ((OfflineChange)storeChanges.GetValue(iter, COLUMN_CHANGE)).Accept = accept;
        }
    }
}
