/*
 * Shows a modal dialog that lists the passwords from a PasswordstateReader under one root row and
 * returns the one the user picks. The constructor loads the tree. Each search change rebuilds it
 * from a fresh GetPasswords call filtered by name, and refresh clears the filter and reloads. OK
 * is enabled only for a row holding a password whose ID is not -1, and double-clicking a row
 * presses OK under the same rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows.Select
{
	// ReSharper disable once UnusedMember.Global
	// ReSharper disable once RedundantExtendsListEntry
	public class SelectPasswordstatePasswordEntryWindow : BaseModalDialog
	{
		/// <summary>
		/// Column of storeVault that holds the RDMPassword object; the root row stores null here.
		/// </summary>
		private const int COLUMN_PASSWORDLISTITEM_VALUE = 2;

		[Builder.Object]
		private Button butClear;
		[Builder.Object]
		private Button butOk;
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
		private PasswordstateReader passwordstateReader;

		public SelectPasswordstatePasswordEntryWindow(CredentialsConnection connectionCredentials)
			: this(connectionCredentials, BuilderHelper.CreateBuilder(@"/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectPasswordstatePasswordEntryWindow.cs"))
		{
		}

		private SelectPasswordstatePasswordEntryWindow(CredentialsConnection connectionCredentials, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Binds the [Builder.Object] fields to their widgets and connects the handler methods,
			// so it must run before any of those fields is used.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			credentialsConnection = connectionCredentials;
			passwordstateReader = new PasswordstateReader(credentialsConnection);

			InitializeTree();
		}

		public RDMPassword CurrentPassword
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if (!treeVault.Selection.GetSelected(out model, out iter))
					return null;
				// Yields null when nothing is selected and for the root row, whose value column is
				// null.
				return model.GetValue(iter, COLUMN_PASSWORDLISTITEM_VALUE) as RDMPassword;
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// A missing password and an ID of -1 both end up as -1, which leaves OK disabled.
			butOk.Sensitive = (CurrentPassword?.PasswordID ?? -1) != -1;
		}

		private void OnRowActivated(object sender, RowActivatedArgs e)
		{
			if (butOk.Sensitive)
				butOk.Click();
		}

		private void OnSearchChanged(object sender, EventArgs args)
		{
			// Fetches the passwords again on every change. The filter upper-cases both Name and
			// the search text, so typing 'web' matches 'MyWebServer', while sorting uses the
			// ToString text.
			var itemKeyValuePairs = passwordstateReader.GetPasswords().Select(pl => new KeyValuePair<string, RDMPassword>(pl.ToString(), pl))
				.Where(pl => pl.Value.Name.ToUpper().Contains(txtSearch.Text.ToUpper()))
				.OrderBy(kv => kv.Key)
				.ToArray();

			LoadItemsInTreeView(itemKeyValuePairs);
		}

		private void InitializeTree()
		{
			if (passwordstateReader == null)
				return;

			var itemKeyValuePairs = passwordstateReader.GetPasswords().Select(pl => new KeyValuePair<string, RDMPassword>(pl.ToString(), pl))
				.OrderBy(kv => kv.Key)
				.ToArray();

			LoadItemsInTreeView(itemKeyValuePairs);
		}

		private void LoadItemsInTreeView(KeyValuePair<string, RDMPassword>[] itemKeyValuePairs)
		{
			// Clearing first stops repeated loads from stacking rows; every item goes under a
			// single root node, which ExpandAll then opens.
			storeVault.Clear();

			var root = storeVault.AppendValues(UIResources.gbPassword, ImageResources.CredentialPasswordstateSmall.ToPixbuf(), null);

			foreach (var pair in itemKeyValuePairs)
			{
				storeVault.AppendValues(root, pair.Value.ToString(), ImageResources.RibbonCredentialsSmall.ToPixbuf(), pair.Value);
			}

			treeVault.ExpandAll();
		}

		private void OnButRefresh(object sender, EventArgs args)
		{
			// Empties the filter before reloading so the full, unfiltered list is shown.
			txtSearch.Text = String.Empty;
			InitializeTree();
		}
	}
}
