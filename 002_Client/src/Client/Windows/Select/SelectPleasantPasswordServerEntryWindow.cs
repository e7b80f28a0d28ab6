/*
 * Shows a modal dialog for picking one credential from a folder hierarchy read by a
 * PleasantPasswordServerReader. Refresh fetches the hierarchy into rootFolder and rebuilds the
 * tree. Search changes rebuild from that cached rootFolder without fetching again. Groups are
 * added recursively with all their subgroups, while a credential is kept only if its name contains
 * the search text, ignoring case.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using PassMan.Client.ServiceModels;
using System;
using System.Linq;
using Client.Helpers;

namespace Client.Windows.Select
{
	// ReSharper disable once UnusedMember.Global
	// ReSharper disable once RedundantExtendsListEntry
	public class SelectPleasantPasswordServerEntryWindow : BaseModalDialog
	{
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_IMAGE = 1;
		/// <summary>
		/// Column that holds the SCredentialGroup or SCredential object behind each row.
		/// </summary>
		private const int MODEL_COLUMN_ITEM = 2;

		[Builder.Object]
		private readonly SearchEntry txtSearch;
		[Builder.Object]
		private readonly TreeView treePleasantPassword;
		[Builder.Object]
		private readonly TreeStore storePleasantPassword;
		[Builder.Object]
		private readonly Button butOk;
		[Builder.Object]
		private readonly Button butRefresh;

		private readonly CredentialsConnection credentialConnection;
		private SCredentialGroup rootFolder;

		public SelectPleasantPasswordServerEntryWindow(CredentialsConnection credential)
			: this(credential, BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectPleasantPasswordServerEntryWindow.cs"))
		{

		}

		private SelectPleasantPasswordServerEntryWindow(CredentialsConnection credential, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Translation issue with Gtk#
			txtSearch.PlaceholderText = UIResources.mnuSearch;

			credentialConnection = credential;
			// The first load goes through the refresh button's click handler, so
			// credentialConnection must be assigned before this call.
			butRefresh.Click();
		}

		public SCredential SelectedPleasantPasswordServerEntry
		{
			get
			{
				if (!this.treePleasantPassword.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
					return null;

				// Null when nothing is selected or when the row's item is not an SCredential.
				return model.GetValue(iter, MODEL_COLUMN_ITEM) as SCredential;
			}
		}

		private void RefreshTree()
		{
			storePleasantPassword.Clear();

			// Appends an empty root node for LoadItemInTreeView to fill; if rootFolder is null,
			// the node stays blank.
			LoadItemInTreeView(storePleasantPassword.AppendNode(), rootFolder);

			treePleasantPassword.ExpandAll();
		}

		private void LoadItemInTreeView(TreeIter currentNode, SCredentialGroup group)
		{
			if (group == null)
				return;

			// Fills a node the caller has already appended, so each level creates its child node
			// before descending into it.
			storePleasantPassword.SetValues(currentNode, group.Name, ImageResources.GroupFolderSmall.ToPixbuf(), group);

			// Add child credentials
			foreach (var credential in group.Credentials.Where(credential => credential.Name.ToUpper().Contains(txtSearch.Text.ToUpper())))
				storePleasantPassword.AppendValues(currentNode, credential.Name, ImageResources.RibbonCredentialsSmall.ToPixbuf(), credential);

			// Add child groups
			group.Children.ForEach(g => LoadItemInTreeView(storePleasantPassword.AppendNode(currentNode), g));
		}

		private void OnRefresh(object sender, EventArgs args)
		{
			var reader = new PleasantPasswordServerReader(this.credentialConnection);

			// Replaces the cached hierarchy that later search rebuilds read from.
			rootFolder = reader.GetDatabaseHierarchy();

			this.RefreshTree();
		}

		private void OnSearchChange(object sender, EventArgs args)
		{
			this.RefreshTree();
		}

		private void OnSelectionChange(object sender, EventArgs args)
		{
			// Any selected SCredential enables OK; unlike the Passwordstate pickers, there is no
			// ID check.
			butOk.Sensitive = SelectedPleasantPasswordServerEntry != null;
		}

		private void OnSelect(object sender, RowActivatedArgs args)
		{
			if (butOk.Sensitive)
				butOk.Click();
		}
	}
}
