/*
 * A modal dialog for choosing a group from the vault tree. After constructing it, the caller calls
 * LoadConnectionList, which sets which group kinds the tree shows and loads groups from the given
 * connections plus group connections built from the starting group. It also adds any names in the
 * static tempGroups list that the tree lacks, then collapses everything and selects the starting
 * group. CurrentGroup reports the tree's selected group, and the current-group button reselects
 * the group that was passed in.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Builder = Gtk.Builder;
using Action = System.Action;

namespace Client.Windows.Select
{
    public class SelectGroupWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butCurrentGroup;
        private readonly ConnectionTreeView treeVault;

        private string loadedGroup;
        /// <summary>
        /// Static, so the same list is shared by every instance; this class only reads it.
        /// </summary>
        private static readonly List<string> tempGroups = new List<string>();

        public SelectGroupWindow()
            : this(BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectGroupWindow.cs"))
        {
        }

        private SelectGroupWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.treeVault = new ConnectionTreeView(builder.GetRawOwnedObject("treeVault"));
            this.treeVault.UseOptionFilter = false;

            this.treeVault.Selection.Mode = SelectionMode.Single;

            this.treeVault.OnDoubleClick += this.OnDoubleClick;
        }

        public string CurrentGroup => this.treeVault.CurrentGroup;

        /// <summary>
        /// Must be called before the dialog is used, because the constructor leaves the tree empty.
        /// loadedGroup remembers the starting group for OnCurrentGroup.
        /// </summary>
        public void LoadConnectionList(string group, Connection[] connections, bool showSessionGroupOnly, bool showCredentialGroupOnly, bool showCurrentGroupButton = true)
        {
            this.treeVault.ShowSessionGroupOnly = showSessionGroupOnly;
            this.treeVault.ShowCredentialGroupOnly = showCredentialGroupOnly;
            this.loadedGroup = group;
            // Clears the tree by loading an empty list before the groups are added.
            this.treeVault.LoadConnectionList(new Connection[0], true);

            // Works on a copy, so the group connections added below do not touch the caller's
            // array.
            var myConnections = new List<Connection>(connections);

            var multiGroups = GroupConnectionTypeManager.GetMultiGroups(group);

            foreach (var groups in multiGroups)
            {
                // Empty entries from the multi-group split are skipped, so no group connection is
                // created for them.
                if (!string.IsNullOrEmpty(groups))
                {
                    var groupC = ConnectionManager.CreateGroupConnection(groups);

                    myConnections.Add(groupC);
                }
            }

            this.treeVault.LoadGroups(myConnections.ToArray());

            foreach (var g in tempGroups)
            {
                // FindItem returns Zero when the name is not yet in the tree; only then is the
                // group added.
                if (this.treeVault.FindItem(g).Equals(TreeIter.Zero))
                {
                    var iter = this.treeVault.LoadGroup(g, false);

                    this.treeVault.ExpandRow(this.treeVault.Model.GetPath(iter), false);
                }
            }

            // Everything is collapsed before the starting group is selected.
            this.treeVault.CollapseAll();
            this.treeVault.SelectGroup(group, ConnectionRootType.None);

            this.butCurrentGroup.Visible = showCurrentGroupButton;
        }

        private void OnDoubleClick(IConnectionSource source)
        {
            // Unlike the other selection dialogs, this presses OK on every double-click without
            // checking whether the button is enabled.
            this.butOk.Click();
        }

        private void OnExpandAll(object sender, EventArgs args)
        {
            this.treeVault.ExpandAll();
        }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            this.treeVault.CollapseAll();
        }

        private void OnCurrentGroup(object sender, EventArgs args)
        {
            this.treeVault.SelectGroup(this.loadedGroup, ConnectionRootType.None);
        }
    }
}
