/*
 * Shows a modal dialog that lists the password lists from a PasswordstateReader under one root row
 * and returns the one the user picks. It follows the same flow as the single-password picker: the
 * constructor loads the tree, each search change fetches again and filters by ListName, and
 * refresh clears the filter and reloads. Each row shows the list's own image and its display name
 * with the first character dropped. A wait indicator stays up while the store is rebuilt. OK is
 * enabled only when the selected row holds a list whose PasswordListID is not -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Windows.Select
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	// ReSharper disable once UnusedMember.Global
	// ReSharper disable once RedundantExtendsListEntry
	public class SelectPasswordstatePasswordListEntryWindow : BaseModalDialog
	{
		/// <summary>
		/// Value column that holds the RDMPasswordList; it is null on the root row, so selecting
		/// the root leaves CurrentPasswordList null.
		/// </summary>
		private const int COLUMN_PASSWORDLISTITEM_VALUE = 2;

		[Builder.Object]
		private Button butClear;
		[Builder.Object]
		private Button butOk;
		[Builder.Object]
		private Button butCollapseAll;
		[Builder.Object]
		private Button butExpandAll;
		[Builder.Object]
		private Entry txtSearch;
		[Builder.Object]
		private Image imgHeader;
		[Builder.Object]
		private Label lblHeader;
		[Builder.Object]
		private TreeView treeVault;
		[Builder.Object]
		private TreeStore storeVault;

		private readonly CredentialsConnection credentialsConnection;
		private readonly PasswordstateReader passwordstateReader;

		public SelectPasswordstatePasswordListEntryWindow(CredentialsConnection connectionCredentials)
			: this(connectionCredentials , BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectPasswordstatePasswordListEntryWindow.cs"))
		{
		}

		private SelectPasswordstatePasswordListEntryWindow(CredentialsConnection connectionCredentials, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Fills the widget fields from the builder and connects the handlers, so it must come
			// before any use of those fields.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			credentialsConnection = connectionCredentials;
			passwordstateReader = new PasswordstateReader(credentialsConnection);

			InitializeTree();
		}

		public RDMPasswordList CurrentPasswordList
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if (!treeVault.Selection.GetSelected(out model, out iter))
					return null;
				return model.GetValue(iter, COLUMN_PASSWORDLISTITEM_VALUE) as RDMPasswordList;
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// A null selection and an ID of -1 both disable OK, and OnRowActivated clicks OK only
			// when it is enabled.
			butOk.Sensitive = (CurrentPasswordList?.PasswordListID ?? -1) != -1;
		}

		private void OnRowActivated(object sender, RowActivatedArgs e)
		{
			if (butOk.Sensitive)
				butOk.Click();
		}

		private void OnSearchChanged(object sender, EventArgs args)
		{
			// Filters without regard to case by upper-casing both ListName and the search text, so
			// 'dev' matches 'Dev Servers', then orders the results by their ToString text.
			var itemKeyValuePairs = passwordstateReader.GetPasswordLists().Select(pl => new KeyValuePair<string, RDMPasswordList>(pl.ToString(), pl))
				.Where(pl => pl.Value.ListName.ToUpper().Contains(txtSearch.Text.ToUpper()))
				.OrderBy(kv => kv.Key)
				.ToArray();

			LoadItemsInTreeView(itemKeyValuePairs);
		}

		private void InitializeTree()
		{
			if (passwordstateReader == null)
				return;

			var itemKeyValuePairs = passwordstateReader.GetPasswordLists().Select(pl => new KeyValuePair<string, RDMPasswordList>(pl.ToString(), pl))
				.OrderBy(kv => kv.Key)
				.ToArray();

			LoadItemsInTreeView(itemKeyValuePairs);
		}

		private void LoadItemsInTreeView(KeyValuePair<string, RDMPasswordList>[] itemKeyValuePairs)
		{
			// The wait indicator is opened through UIService and closed through UIManager, so the
			// two calls bracket the whole rebuild.
			UIService.ShowWaitProgress(String.Empty);
			storeVault.Clear();

			var root = storeVault.AppendValues(UIResources.gbPasswordList, ImageResources.CredentialPasswordstateSmall.ToPixbuf(), null);

			// Remove(0, 1) needs each ToString result to have at least one character, or it
			// throws.
			foreach (var pair in itemKeyValuePairs)
			{
				//Remove the - at the beginning of the list name since we are not in a combobox but in a treeview
				//ex:'- Test ListName' >> 'Test ListName'
				storeVault.AppendValues(root, pair.Value.ToString().Remove(0, 1), pair.Value.Image.ToPixbuf(), pair.Value);
			}

			treeVault.ExpandAll();
			UIManager.HideWaitProgress();
		}

		private void OnButRefresh(object sender, EventArgs args)
		{
			// Clears the filter so the reload shows every list.
			txtSearch.Text = String.Empty;
			InitializeTree();
		}
	}
}
