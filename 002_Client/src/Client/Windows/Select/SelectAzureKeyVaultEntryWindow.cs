/*
 * Lets the user pick a secret from an Azure Key Vault. The constructor builds a KeyVaultClient and
 * triggers a refresh, which either pages through the whole vault or loads the first page plus a
 * few more. The tree store is then rebuilt from the collected pages, and a filter model hides rows
 * whose name does not contain the search text. currentLastPage remembers where paging stopped, so
 * the "next" button can continue from there. Every page fetch runs on a task and blocks until its
 * result arrives.
 */
using Microsoft.Rest.Azure;
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;

namespace Client.Windows.Select
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class SelectAzureKeyVaultEntryWindow : BaseModalDialog
	{
		/// <summary>
		/// Page size that GetNextSecrets assumes when it turns a requested item count into a number
		/// of page fetches.
		/// </summary>
		private const int SECRET_ITEMS_PER_PAGES = 25;

		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_IMAGE = 1;
		private const int MODEL_COLUMN_ITEM = 2;

		[Builder.ObjectAttribute]
		private readonly SearchEntry txtSearch;

		[Builder.ObjectAttribute]
		private readonly CheckButton chkSearchEntireVault;

		[Builder.ObjectAttribute]
		private readonly TreeView treeAuthAnvil;

		[Builder.ObjectAttribute]
		private readonly TreeModelFilter filterAuthAnvil;

		[Builder.ObjectAttribute]
		private readonly TreeStore storeAuthAnvil;

		[Builder.ObjectAttribute]
		private readonly Button butNextHundred;

		[Builder.ObjectAttribute]
		private readonly Button butOk;

		[Builder.ObjectAttribute]
		private readonly Button butRefresh;


		private readonly string url;

		public SelectAzureKeyVaultEntryWindow(string url, string clientID, string clientSecret)
            : this(url, clientID, clientSecret, BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// Pages loaded in partial mode, filled by GetSecretList and extended by GetNextSecrets;
		/// fullSecretList holds every page when the whole vault is searched.
		/// </summary>
		private readonly List<IPage<SecretItem>> currentSecretList = new List<IPage<SecretItem>>();
		private readonly List<IPage<SecretItem>> fullSecretList = new List<IPage<SecretItem>>();
		/// <summary>
		/// Last page fetched in partial mode; it stays null until the first successful partial
		/// load, which OnNextHundred checks for.
		/// </summary>
		private IPage<SecretItem> currentLastPage;

        private SelectAzureKeyVaultEntryWindow(string url, string clientID, string clientSecret, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = Daldevel.RemoteDesktopManager.Properties.UIResources.mnuSearch;
            this.url = url;
            Client = Core.AzureKeyVaultManager.InitializeClient(clientID, clientSecret);

            // Case-insensitive substring match on the name column. Rows with a null name are
            // hidden, and an empty search shows every named row.
            filterAuthAnvil.VisibleFunc = (model, iter) => ((string)model.GetValue(iter, MODEL_COLUMN_NAME))?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false;

            try
            {
                // Runs the same refresh path as a user click, through the handler wired by
                // Autoconnect. If the load throws, the message is shown and the dialog answers
                // Cancel and hides.
                butRefresh.Click();
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(ex.Message, false);
                Respond(ResponseType.Cancel);
                Hide();
            }
        }

        public SecretItem SelectedItem
        {
            get
            {
                TreeIter currentIter;
                // Null when nothing is selected; otherwise the SecretItem object stored in the
                // third column, not its display name.
                return !treeAuthAnvil.Selection.GetSelected(out _, out currentIter) ? null : treeAuthAnvil.Model.GetValue(currentIter, MODEL_COLUMN_ITEM) as SecretItem;
            }
        }
        
        public KeyVaultClient Client { get; }
        
        private void RefreshTree(List<IPage<SecretItem>> pageList)
        {
            storeAuthAnvil.Clear();
            
            if (pageList == null || pageList.IsEmpty())
            {
                return;
            }

            foreach (var page in pageList)
            {
                foreach (var secretItem in page)
                {
                    // Each row holds the secret's name for display and search, a fixed credentials
                    // icon, and the SecretItem itself for SelectedItem.
                    storeAuthAnvil.AppendValues(secretItem.Identifier.Name, ImageResources.RibbonCredentialsSmall.ToPixbuf(), secretItem);
                }
            }

            // Re-evaluates the search filter against the newly added rows.
            filterAuthAnvil.Refilter();
        }

        private void GetSecretList()
        {
            Tuple<IPage<SecretItem>, string> taskResponse;

            try
            {
                // An exception here is logged without a dialog and leaves currentSecretList as it
                // was. An error message returned in the tuple instead shows an error, cancels and
                // hides the dialog.
                taskResponse = System.Threading.Tasks.Task.Run(async () => await Core.AzureKeyVaultManager.RetrieveFirstPageSecrets(url, Client)).Result;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return;
            }
            
            string errorMessage = taskResponse.Item2;

            if (!string.IsNullOrEmpty(errorMessage))
            {
                LogManager.LogError(errorMessage);
                UIService.ShowErrorMessage(errorMessage, false);
                Respond(ResponseType.Cancel);
                Hide();
                return;
            }

            // Cleared only after a successful first fetch, so a failed refresh keeps the previous
            // pages.
            currentSecretList.Clear();
            
            var firstPage = taskResponse.Item1;
            currentSecretList.Add(firstPage);

            currentLastPage = firstPage;

            // Loads ceiling(75 / 25) = 3 more pages, so the first view holds up to four pages.
            GetNextSecrets(firstPage, 75);
        }

        private void GetFullSecretList()
        {
            var taskResponse = System.Threading.Tasks.Task.Run(async () => await Core.AzureKeyVaultManager.RetrieveFirstPageSecrets(url, Client)).Result;

            string errorMessage = taskResponse.Item2;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                LogManager.LogError(errorMessage);
                UIService.ShowErrorMessage(errorMessage, false);
                return;
            }

            var firstPage = taskResponse.Item1;
            
            fullSecretList.Clear();
            fullSecretList.Add(firstPage);

            // Follows NextPageLink until the service reports no further page. On an error the loop
            // stops, and fullSecretList keeps the pages fetched so far.
            while (!string.IsNullOrEmpty(firstPage.NextPageLink))
            {
                var clonePage = firstPage;
                taskResponse = System.Threading.Tasks.Task.Run(async () => await Core.AzureKeyVaultManager.RetrieveNextPageSecrets(clonePage.NextPageLink, Client)).Result;

                errorMessage = taskResponse.Item2;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    UIService.ShowErrorMessage(errorMessage, false);
                    return;
                }

                firstPage = taskResponse.Item1;

                fullSecretList.Add(firstPage);
            }
        }

        private void GetNextSecrets(IPage<SecretItem> secretPage, decimal quantity)
        {
            // Nothing to fetch when the given page is already the last one.
            if (string.IsNullOrEmpty(secretPage.NextPageLink))
            {
                return;
            }

            // decimal casting needed for Math.Ceiling call
            for (var i = 0; i < Math.Ceiling(quantity / SECRET_ITEMS_PER_PAGES); i++)
            {
                var clonePage = secretPage;
                var taskResponse = System.Threading.Tasks.Task.Run(async () => await Core.AzureKeyVaultManager.RetrieveNextPageSecrets(clonePage.NextPageLink, Client)).Result;
                var errorMessage = taskResponse.Item2;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    UIService.ShowErrorMessage(errorMessage, false);
                    return;
                }

                // Each fetched page advances secretPage, so the next iteration follows its link.
                // It also becomes currentLastPage for a later OnNextHundred.
                secretPage = taskResponse.Item1;
                currentLastPage = secretPage;
                currentSecretList.Add(secretPage);

                // Stops early when the vault runs out of pages before the requested count is
                // reached.
                if (string.IsNullOrEmpty(secretPage.NextPageLink))
                {
                    break;
                }
            }
        }

        private void OnRefresh(object sender, System.EventArgs args)
        {
            // The checkbox chooses between fetching the whole vault and the partial paged view.
            // The tree is rebuilt from whichever list was filled.
            if (chkSearchEntireVault.Active)
            {
                GetFullSecretList();
                RefreshTree(fullSecretList);
            }
            else
            {
                GetSecretList();
                RefreshTree(currentSecretList);
            }
        }

        private void OnNextHundred(object sender, System.EventArgs args)
        {
            if (currentLastPage == null)
            {
                return;
            }

            // Fetches ceiling(100 / 25) = 4 more pages from where paging stopped. The button is
            // then disabled once the last page has no next link.
            GetNextSecrets(currentLastPage, 100);
            RefreshTree(currentSecretList);
            butNextHundred.Sensitive = !string.IsNullOrEmpty(currentLastPage.NextPageLink);
        }

		private void OnSearchChange(object sender, System.EventArgs args)
		{
			// Typing only re-runs the filter over the rows already loaded; it does not fetch more
			// secrets.
			filterAuthAnvil.Refilter();
		}
		
		private void OnSelectionChange(object sender, System.EventArgs args)
		{
			butOk.Sensitive = this.SelectedItem != null;
		}
		
		private void OnSelect(object sender, RowActivatedArgs args)
		{
			if (butOk.Sensitive)
			{
				butOk.Click();
			}
		}
	}
}
