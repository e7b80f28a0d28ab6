/*
 * Lets the user pick an account from one of the given safes. The constructor fills the safes combo
 * and selects the first entry. OnSafeChange clears the account list and reloads it from
 * CyberArkManager.GetAccounts, using the URL, virtual app name and token captured at construction.
 * The account ListStore is shown through a TreeModelFilter whose visible function matches the
 * search text, and OnSearchChange re-runs it. SelectedAccount reads the account object from the
 * selected filtered row, and OK is enabled only while one is selected.
 */
using Client.Helpers;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System;

namespace Client.Windows.Select {

	public class SelectCyberArkAccountWindow : BaseModalDialog {

		#pragma warning disable 649
		// COLUMNS
		private const int TREE_COLUMN_IMAGE = 0;
		/// <summary>
		/// Column 3 holds the account object itself. Both the search filter and SelectedAccount
		/// read it from there.
		/// </summary>
		private const int TREE_COLUMN_USERNAME = 1;
		private const int TREE_COLUMN_ADDRESS = 2;
		private const int TREE_COLUMN_ACCOUNT = 3;

		private const int COMBOBOX_COLUMN_NAME = 0;
		private const int COMBOBOX_COLUMN_VALUE = 1;

		[Builder.Object] private readonly Button butOk;

		[Builder.Object] private readonly Entry txtSearch;

		[Builder.Object] private readonly TreeView treeAccount;
		[Builder.Object] private readonly TreeModelFilter filterAccount;
		[Builder.Object] private readonly ListStore storeAccount;

		[Builder.Object] private readonly ComboBox cbSafes;
		[Builder.Object] private readonly ListStore storeSafes;

		private readonly string url;
		private readonly string virtualAppName;
		private readonly string token;

		public SelectCyberArkAccountWindow(CyberArkSafe[] safes, string url, string virtualAppName, string token): this(safes, url, virtualAppName, token, BuilderHelper.CreateBuilder()) {}

		private SelectCyberArkAccountWindow(CyberArkSafe[] safes, string url, string virtualAppName, string token, Builder builder) : base(builder.GetRawOwnedObject("MainWidget")) {
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.txtSearch.PlaceholderText = UIResources.mnuSearch;

			// Rows without an account object are hidden. Matching ignores case and checks name,
			// address and username. For example, "SRV" shows an account at address "srv01.local",
			// and an empty search shows every account because Contains("") is true.
			this.filterAccount.VisibleFunc = (model, iter) => {
				var account = model.GetValue(iter, SelectCyberArkAccountWindow.TREE_COLUMN_ACCOUNT) as CyberArkAccountV10;
				if (account == null) return false;
				return account.Name.ToLower().Contains(this.txtSearch.Text.ToLower()) || account.Address.ToLower().Contains(this.txtSearch.Text.ToLower()) || account.Username.ToLower().Contains(this.txtSearch.Text.ToLower());
			};

			this.url = url;
			this.virtualAppName = virtualAppName;
			this.token = token;

			foreach (var safe in safes) {
				this.storeSafes.AppendValues(safe.SafeName, safe);
			}

			// Selecting index 0 picks the first safe in the combo. Which safe this is depends on
			// the order of the safes array passed in.
			cbSafes.Active = 0;
		}

		public Daldevel.RemoteDesktopManager.Business.CyberArkAccountV10 SelectedAccount {
			get {
				// The model returned here is the filter model, so the value comes from the row as
				// it is displayed.
				if (!this.treeAccount.Selection.GetSelected(out var model, out var iter)) return null;
				return model.GetValue(iter, SelectCyberArkAccountWindow.TREE_COLUMN_ACCOUNT) as CyberArkAccountV10;
			}
		}

		private void OnSafeChange(object sender, EventArgs args) {
			// Cleared first, so a safe change that returns early leaves the list empty instead of
			// showing the previous safe's accounts.
			this.storeAccount.Clear();

			if (!this.cbSafes.GetActiveIter(out var iter)) return;
			// Column 1 holds the CyberArkSafe object, and column 0 holds only its display name.
			if (this.storeSafes.GetValue(iter, SelectCyberArkAccountWindow.COMBOBOX_COLUMN_VALUE) is not CyberArkSafe safe) return;

			foreach (var account in CyberArkManager.GetAccounts(this.url, this.virtualAppName, this.token, safe.SafeName, 0)) {
				this.storeAccount.AppendValues(ImageResources.CredentialCyberArkSmall.ToPixbuf(), account.Username, account.Address, account);
			}

			// Re-applies the current search text to the newly loaded accounts.
			this.filterAccount.Refilter();
		}

		private void OnSelectionChange(object sender, EventArgs args) {
			this.butOk.Sensitive = this.SelectedAccount != null;
		}

		private void OnSearchChange(object sender, EventArgs args) {
			this.filterAccount.Refilter();
		}

		private void OnSelect(object sender, RowActivatedArgs args) {
			// Row activation reuses OK's handler only when a row is selected, so activation
			// behaves like pressing OK.
			if (this.butOk.Sensitive) this.butOk.Click();
		}
	}
}
