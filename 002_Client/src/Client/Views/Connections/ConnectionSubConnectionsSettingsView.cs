/*
 * Shows a connection's child connections in a list and lets the user add, edit and remove them.
 * RefreshTree rebuilds the list store from connection.Children after each change, storing the
 * name, small image and Connection object in each row, and the selection getter reads the object
 * back from that row. Adding goes through a type-picker window and then the connection editor.
 * Editing works on a clone that replaces the original only when its serialized form differs. Save
 * persists each listed child through ConnectionManager.
 */
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using System;

using DialogResult = System.Windows.Forms.DialogResult;

using IGraphicType = Core.Graphics.IImage;

namespace Client.Views.Connections
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class ConnectionSubConnectionsSettingsView : Client.Views.Connections.BaseConnectionSettingsView
    {
        /// <summary>
        /// Column indexes of storeSubConnections; RefreshTree appends values in this order, so the
        /// two must match.
        /// </summary>
        private const int SUB_CONN_TV_NAME = 0;
        private const int SUB_CONN_TV_IMAGE = 1;
        private const int SUB_CONN_TV_CONNECTION = 2;
        [Gtk.Builder.ObjectAttribute]
    private readonly TreeView tvSubConnections;
        [Gtk.Builder.ObjectAttribute]
    private readonly ListStore storeSubConnections;
        [Gtk.Builder.ObjectAttribute]
    private readonly Button butRemove;
        [Gtk.Builder.ObjectAttribute]
    private readonly Button butEdit;
  private readonly Connection connection;

        public ConnectionSubConnectionsSettingsView(Connection connection) : this (connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSubConnectionsSettingsView.cs"))
        {
        }

        private ConnectionSubConnectionsSettingsView(Connection connection, Builder builder) : base (builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
            this.connection = connection;
            this.RefreshTree();
        }

        /// <summary>
        /// Null when nothing is selected or the row's connection column does not hold a Connection.
        /// </summary>
        private Connection CurrentConnection
        {
            get
            {
                TreeIter iter;
                return !this.tvSubConnections.Selection.GetSelected(out iter) ? null : this.storeSubConnections.GetValue(iter, SUB_CONN_TV_CONNECTION) as Connection;
            }
        }

        public override bool Save ()
        {
            // Returning false from the callback keeps Foreach going, so every row is visited and
            // rows without a Connection are skipped. Only the children are saved here, not
            // this.connection itself, and the method always reports success.
            this.storeSubConnections.Foreach((model, path, iter) =>
          {
        if (!(model.GetValue(iter, SUB_CONN_TV_CONNECTION) is Connection subConnection))
        return false;
              ConnectionManager.SaveConnection(ConnectionManager.DataSource, subConnection, null, ConnectionDataSourceDestination.UseSetting, true, false);
              return false;
            });
            return true;
        }

        private void RefreshTree ()
        {
            // Clearing the store also clears the tree selection before the rows are rebuilt.
            this.storeSubConnections.Clear();
            this.connection.Children.ForEach(c => this.storeSubConnections.AppendValues(c.Name, c.SmallImage.ToPixbuf(), c));
        }

        private void AddConnection (Connection parentConnection)
        {
            AddConnectionWindow addConnectionWindow = new AddConnectionWindow();
            addConnectionWindow.IsChild = true;
            try
            {
                // Returns on any response other than Accept or when no type was picked; the
                // finally block destroys the window on every path.
                if (addConnectionWindow.Run() != (int) ResponseType.Accept)
                    return;
                if (addConnectionWindow.SelectedConnection == null)
                    return;
                // Parent is set before the editor opens, but the child joins the parent's list
                // only after the editor reports an edit.
                addConnectionWindow.SelectedConnection.Parent = parentConnection;
                addConnectionWindow.SelectedConnection.SharedTemplate = false;
                if (!(UIService.ShowConnectionEditor(new ConnectionEditorParameters()
                {
                    Connection = addConnectionWindow.SelectedConnection,
                    IsNew = true,
                    ConnectionEditMode = ConnectionEditMode.Full
                }) is ConnectionEditorResult editorResult) || !editorResult.Edited)
                    return;
                parentConnection.AddChild(addConnectionWindow.SelectedConnection);
                this.RefreshTree();
            }
            finally
            {
                addConnectionWindow.Destroy();
            }
        }

        private void EditConnection (Connection connection)
        {
            if (connection == null)
                return;
            // The editor works on a clone, so cancelling leaves the original child untouched.
            Connection clone = connection.Clone(true, true);
            if (ActionService.ShowConnectionEditor(clone, false, true, ConnectionEditMode.Full) != DialogResult.OK)
                return;
            // Comparing serialized strings detects any change. When they are equal the original
            // stays in the list; when they differ the clone replaces it through RemoveChild and
            // AddChild.
            if (SerializationManager.SaveObjectToString(connection) != SerializationManager.SaveObjectToString(clone))
            {
                this.connection.RemoveChild(connection);
                this.connection.AddChild(clone);
            }
            this.RefreshTree();
        }

        private void OnAdd (object sender, EventArgs args)
        {
            this.AddConnection (this.connection);
        }

        private void OnRemove (object sender, EventArgs args)
        {
            if (this.CurrentConnection == null || UIService.ShowYesNoQuestionMessage (string.Format (MsgResources.DoYouReallyWantToDeleteTheSessionX, this.CurrentConnection.Name)) != DialogResult.Yes)
                return;
            // Removal goes through the selected child's own Parent rather than this.connection.
            this.CurrentConnection.Parent.RemoveChild(this.CurrentConnection);
            this.RefreshTree();
        }

        private void OnEdit (object sender, EventArgs args)
        {
            this.EditConnection(this.CurrentConnection);
        }

        private void OnConnectionActivated (object sender, RowActivatedArgs args)
        {
            this.EditConnection(this.CurrentConnection);
        }

        private void OnConnectionChange (object sender, EventArgs args)
        {
            // Edit and Remove are usable only while a row is selected.
            this.butEdit.Sensitive = this.butRemove.Sensitive = this.CurrentConnection != null;
        }
    }
}
