/*
 * A modal dialog that lets the user pick one connection from an array given by the caller, shown
 * in a ConnectionTreeView and narrowed by a search box. The constructor attaches the tree events
 * and then calls RefreshConnections, which rebuilds the tree from the array each time the search
 * text changes. A change of selection enables OK only for a real connection, and a double-click
 * presses OK only while it is enabled. OK copies the tree's current connection into
 * SelectedConnection before responding Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using Builder = Gtk.Builder;
using Action = System.Action;

namespace Client.Windows.Select
{
    public class CredentialSelectionWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly SearchEntry txtSearch;

        private readonly Connection[] connections;
        private readonly ConnectionTreeView treeVault;

        public CredentialSelectionWindow(Connection[] connections)
            : this(connections, BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/CredentialSelectionWindow.cs"))
        {
        }

        /// <summary>
        /// Autoconnect binds the Builder.Object fields and connects the builder's signals to the
        /// handler methods here, so it has to run before txtSearch or butOk is used.
        /// </summary>
        private CredentialSelectionWindow(Connection[] connections, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            // Must be assigned before RefreshConnections runs below, because that method iterates
            // this array.
            this.connections = connections;
            this.txtSearch.PlaceholderText = Daldevel.RemoteDesktopManager.Properties.UIResources.mnuSearch;

            this.treeVault = new ConnectionTreeView(builder.GetRawOwnedObject("treeVault"));

            this.treeVault.OnDoubleClick += this.OnDoubleClick;
            this.treeVault.OnSelectionChange += this.OnSelectionChange;
            this.treeVault.UseOptionFilter = false;

            // Initial load; the search text is empty here, so every non-root connection is shown.
            this.RefreshConnections();
        }

        /// <summary>
        /// Null until OnOk runs; a caller reads it after an Accept response.
        /// </summary>
        public Connection SelectedConnection { get; private set; }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            this.treeVault.CollapseAll();
        }

        /// <summary>
        /// Walks the tree along the main window's current group, a backslash-separated path. For
        /// example, "A\B" queues A and B, looks for A among the children of the first top-level
        /// row, makes A the new parent, then finds B under A, expands it and selects it. If a name
        /// is not found, the parent stays the same and the next queued name is tried under it. When
        /// the queue runs out without a final match, nothing is selected.
        /// </summary>
        private void OnCurrentGroup(object sender, EventArgs args)
        {
            var currentGroup = UIManager.FrmMain.CurrentGroup;
            if (string.IsNullOrEmpty(currentGroup))
            {
                // With no current group, the first top-level row is selected instead.
                this.treeVault.Selection.SelectPath(new TreePath("0"));
                return;
            }

            var groups = new Queue<string>(currentGroup.Split('\\'));
            // The walk starts inside the first top-level row, so the first segment of the path is
            // matched among that row's children, not among the top-level rows.
            this.treeVault.Model.GetIterFirst(out var parent);

            while (groups.Any())
            {
                // Zero means there is no row to descend into (for example an empty model), so the
                // walk stops without selecting anything.
                if (parent.Equals(TreeIter.Zero))
                {
                    return;
                }
                var parentPath = this.treeVault.Model.GetPath(parent);
                this.treeVault.ExpandRow(parentPath, false);

                var name = groups.Dequeue();
                int i = 0;
                // The post-increment visits children 0, 1, 2 and so on until IterNthChild reports
                // that there is no child at that index.
                while (this.treeVault.Model.IterNthChild(out var child, parent, i++))
                {
                    // Column 0 holds the row's name, and the comparison is exact and
                    // case-sensitive.
                    if ((string) this.treeVault.Model.GetValue(child, 0) != name)
                    {
                        continue;
                    }

                    if (groups.Any())
                    {
                        parent = child;
                        break;
                    }
                    else
                    {
                        //found, expand current group and select first element
                        var childPath = this.treeVault.Model.GetPath(child);
                        this.treeVault.ExpandRow(childPath, false);
                        this.treeVault.Selection.SelectIter(child);
                        return;
                    }
                }
            }
        }

        private void OnDoubleClick(IConnectionSource source)
        {
            // Checking Sensitive means a double-click accepts only under the same rules
            // SetControlState applies to the button.
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }

        private void OnExpandAll(object sender, EventArgs args)
        {
            this.treeVault.ExpandAll();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.SelectedConnection = this.treeVault.CurrentConnection;
            this.Respond(ResponseType.Accept);
        }

        /// <summary>
        /// Change events whose sender is not an Entry are ignored.
        /// </summary>
        private void OnSearchChange(object sender, System.EventArgs args)
        {
            if (!(sender is Entry))
            {
                return;
            }

            this.RefreshConnections();
        }

        private void OnSelectionChange(IConnectionSource source)
        {
            this.SetControlState();
        }

        private void RefreshConnections()
        {
            // A null search is treated as empty. Contains("") is true, so an empty search keeps
            // every non-root connection.
            string search = StringUtils.NullToEmpty(this.txtSearch.Text);

            var connections = new List<Connection>();
            foreach (var connection in this.connections)
            {
                if (connection.ConnectionType == ConnectionType.ConnectionRoot)
                {
                    continue;
                }

                // Both sides are lower-cased, so the match ignores case. For example, "Srv"
                // matches "web-SRV1".
                if (connection.NameExpanded.ToLowerInvariant().Contains(search.ToLowerInvariant()))
                {
                    connections.Add(connection);
                }
            }

            this.treeVault.LoadConnectionList(connections.ToArray(), true);
        }

        private void SetControlState()
        {
            // OK requires a connection that is neither the root nor a group; with no selection
            // CurrentConnection is null and the button stays disabled.
            this.butOk.Sensitive = !this.treeVault.IsConnectionRootSelected && !this.treeVault.IsGroupSelected && this.treeVault.CurrentConnection != null;
        }
    }
}
