/*
 * A generic modal picker that shows a caller-supplied array of connections in a ConnectionTreeView
 * and returns the tree's current connection. Callers set HeaderTitle and HeaderImage and call
 * LoadConnectionList. The tree's selection callback keeps OK enabled only while at least one
 * connection is selected, and a double click presses OK only in that state. The search box feeds
 * the tree's own filter.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Gdk;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    public class SelectEntryWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgHeader;
        [Builder.Object] private readonly Label lblTitle;

        [Builder.Object] private readonly SearchEntry txtSearch;

        [Builder.Object] private readonly TreeModelFilter filterEntries;
        [Builder.Object] private readonly TreeStore storeEntries;

        [Builder.Object] private readonly Button butOk;

        private readonly ConnectionTreeView treeView;

        public SelectEntryWindow() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectEntryWindow.cs"))
        { }

        private SelectEntryWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            treeView = new ConnectionTreeView(builder.GetRawOwnedObject("treeEntries"))
            {
                OnSelectionChange = source => ThreadManager.Invoke(() =>
                {
                    // A null or empty CurrentConnections array disables OK.
                    butOk.Sensitive = !Daldevel.Utils.ArrayUtils.IsNullOrEmpty(source.CurrentConnections);
                }, false, false),
                OnDoubleClick = source =>
                {
                    if (butOk.Sensitive) butOk.Click();
                },
                UseOptionFilter = false
            };
        }

        public string HeaderTitle
        {
            set { lblTitle.Text = value; }
        }

        public Gdk.Pixbuf HeaderImage
        {
            set { imgHeader.Pixbuf = value; }
        }

        public Connection SelectedConnection
        {
            // Comes from the tree view wrapper itself, not from the builder's tree store.
            get { return treeView.CurrentConnection; }
        }

        public void LoadConnectionList(Connection[] connections)
        {
            treeView.LoadConnectionList(connections, false);
            // Everything is expanded after each load so nested entries are visible at once.
            treeView.ExpandAll();
        }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            treeView.CollapseAll();
        }

        private void OnExpandAll(object sender, EventArgs args)
        {
            treeView.ExpandAll();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            // The text is stored on the view and also passed to ApplyFilter; unlike the Hub entry
            // window, this window does not expand the rows afterwards.
            treeView.CustomFilterString = txtSearch.Text;
            treeView.ApplyFilter(txtSearch.Text);
        }
    }
}
