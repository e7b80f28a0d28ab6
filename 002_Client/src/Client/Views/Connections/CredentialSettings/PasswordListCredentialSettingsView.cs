/*
 * Edits a connection's password list in a GTK panel. Each item is held twice: in passwordsList in
 * insertion order, and as a ListStore row holding display columns, the item object itself and a
 * visibility flag. The tree view shows the store through a TreeModelFilter driven by that flag,
 * wrapped in a TreeModelSort. A popover adds or edits entries, the search box sets the flags, and
 * the sort combo either sets a sort column or rebuilds the store in a computed order. Save reads
 * the rows in view order into Credentials.PasswordList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using static Client.Helpers.BuilderHelper;

namespace Client.Views.Connections.CredentialSettings
{

    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.PasswordListResolverConnectionTypeDescriptor))]
    public class PasswordListCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Column Id's



        /// <summary>
        /// Column indices of the ListStore. The first three also index the tree view columns that
        /// get titles. ITEM holds the PasswordListItem object itself, and VISIBLE is the flag the
        /// filter reads.
        /// </summary>
        private const int MODEL_HOST_COLUMN_ID = 0;
        private const int MODEL_USER_COLUMN_ID = 1;
        private const int MODEL_DESCRIPTION_COLUMN_ID = 2;
        private const int MODEL_EXPIRATION_COLUMN_ID = 3;
        private const int MODEL_ITEM_COLUMN_ID = 4;
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        #endregion

        #region Widgets

        [Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butDelete;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Calendar calPopExpireDate;
        [Builder.Object] private readonly ComboBox cbSortPriority;
        [Builder.Object] private readonly CheckButton chkPopExpire;
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly Entry txtPopHost;
        [Builder.Object] private readonly Entry txtPopUsername;
        [Builder.Object] private readonly Entry txtPopDomain;
        [Builder.Object] private readonly Popover popAddEdit;
        [Builder.Object] private readonly SpinButton sbPopSortPriority;
        [Builder.Object] private readonly TreeView tvPasswordList;
        [Builder.Object] private readonly TextView txtPopDescription;
        [Builder.Object] private readonly TreeModelFilter filteredModel;

        private readonly PasswordEntry txtPopPassword;

        #endregion

        private readonly Connection credentialsConnection;

        /// <summary>
        /// Set to true by the private constructor and back to false by the public one once
        /// everything is built. While it is true, FilterPasswords and OnSortChange do nothing, so
        /// any call to them during construction has no effect.
        /// </summary>
        private readonly bool isLoading;

        /// <summary>
        /// Insertion-ordered copy of the items. OnSortChange rebuilds the store from it for the
        /// None and Insertion priorities.
        /// </summary>
        private readonly List<PasswordListItem> passwordsList = new List<PasswordListItem>();
        private readonly TreeModelSort sortedModel;
        /// <summary>
        /// True between OnEdit and the popover's OK. It decides whether OK updates the selected row
        /// or appends a new one.
        /// </summary>
        private bool editingEntry;

        public PasswordListCredentialSettingsView(Connection credentialsConnection)
            : this(credentialsConnection, CreateBuilder())
        {
            this.isLoading = false;
        }

        private PasswordListCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            this.isLoading = true;

            builder.Autoconnect(this);
            this.Translate();
            this.popAddEdit.Translate();

            this.credentialsConnection = credentialsConnection;

            this.editingEntry = false;
            #region Model column id

            this.tvPasswordList.Columns[MODEL_HOST_COLUMN_ID].Title = UIResources.lblHost;
            this.tvPasswordList.Columns[MODEL_USER_COLUMN_ID].Title = UIResources.lblUser;
            this.tvPasswordList.Columns[MODEL_DESCRIPTION_COLUMN_ID].Title = UIResources.lblDescription;

            #endregion

            var buttonReveal = new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealPassword"));
            this.txtPopPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPopPassword"), builder.GetObject("butRevealPassword") as Button) { TouchConnection = this.credentialsConnection };
            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.cbSortPriority.PopulateLocalized<PasswordListSortPriority>(value => value == this.credentialsConnection.Credentials.PasswordListSortPriority);

            if (this.tvPasswordList.Model is TreeModelFilter filter)
            {
                filter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }


            // Brings the calendar's sensitivity into line with the initial state of the expiry
            // checkbox.
            this.OnExpireToggle(this, EventArgs.Empty);

            // Model wrapper for sorting
            this.sortedModel = new TreeModelSort(this.filteredModel);
            // From here the view's model is sort over filter over store. DataModel and every iter
            // conversion below depend on this nesting.
            this.tvPasswordList.Model = this.sortedModel;

            this.LoadList(credentialsConnection.Credentials.PasswordList);
        }

        /// <summary>
        /// Reaches the ListStore by unwrapping the sort and filter layers of the view's model.
        /// </summary>
        private ListStore DataModel => ((TreeModelFilter)((TreeModelSort)this.tvPasswordList.Model).Model).Model as ListStore;

        /// <summary>
        /// Rows are read from the sort model, so the saved order is the order currently shown, for
        /// example sorted by user. This always returns true.
        /// </summary>
        public override bool Save()
        {
            List<PasswordListItem> list = new List<PasswordListItem>();

            // Rows hidden by the search are not in the sort model, so every row is made visible
            // while the sort model is walked, and the search is applied again afterwards.
            this.DataModel.Foreach((model, path, iter) =>
            {
                model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                return false;
            });

            this.tvPasswordList.Model.Foreach((model, path, iter) =>
            {
                list.Add((PasswordListItem)((TreeModelSort)model).GetValue(iter, MODEL_ITEM_COLUMN_ID));
                return false;
            });


            this.FilterPasswords();

            this.credentialsConnection.Credentials.PasswordList = list.ToArray();

            return true;
        }

        /// <summary>
        /// Values must follow the column order, and each new row starts visible.
        /// </summary>
        private void AddToList(PasswordListItem item)
        {
            this.passwordsList.Add(item);
            this.DataModel.AppendValues(item.Host, item.User, item.Description, item.ExpirationDateTime, item, true);
        }

        private void FilterPasswords()
        {
            if (this.isLoading)
                return;

            this.DataModel.Foreach((model, path, iter) =>
            {
                // With an empty search, Contains("") is true, so the row also stays visible in the
                // check below. Matching is case-sensitive: "srv" matches host "srv01" but not
                // "SRV01".
                if (string.IsNullOrEmpty(this.txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }


                var passwordItem = (PasswordListItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                bool isItemVisible = passwordItem.Host.Contains(this.txtSearch.Text) || passwordItem.User.Contains(this.txtSearch.Text) || passwordItem.Description.Contains(this.txtSearch.Text);

                model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isItemVisible);

                return false;
            });
        }


        /// <summary>
        /// Clears both the store and passwordsList before adding again, so the two stay in step. A
        /// null array leaves both empty.
        /// </summary>
        private void LoadList(PasswordListItem[] passwordListItems)
        {
            this.DataModel.Clear();
            this.passwordsList.Clear();

            passwordListItems?.ForEach(AddToList);
        }

        private void OnAdd(object sender, EventArgs args)
        {
            this.popAddEdit.RelativeTo = sender as Widget;

            this.editingEntry = false;
            this.SetPopOverControls(null);
            this.popAddEdit.Show();
        }

        /// <summary>
        /// In edit mode the selected item object is changed in place, so the same instance in
        /// passwordsList and in the item column already holds the new values. Only the display
        /// columns need rewriting. An unchecked expiry stores DateTime.MinValue.
        /// </summary>
        private void OnAddToList(object sender, EventArgs args)
        {
            PasswordListItem item = new PasswordListItem();
            TreeIter iter = TreeIter.Zero;


            if (this.editingEntry && this.tvPasswordList.Selection.GetSelected(out ITreeModel model, out iter))
            {
                item = (PasswordListItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
            }

            item.Host = this.txtPopHost.Text;
            item.User = this.txtPopUsername.Text;
            item.Domain = this.txtPopDomain.Text;
            item.Password = this.txtPopPassword.Password;
            item.Description = this.txtPopDescription.Buffer.Text;
            item.Expire = this.chkPopExpire.Active;
            item.ExpirationDateTime = this.chkPopExpire.Active ? this.calPopExpireDate.Date : DateTime.MinValue;
            item.SortPriority = this.sbPopSortPriority.ValueAsInt;

            if (this.editingEntry)
            {
                // The selection iter belongs to the sort model, so it is converted sort to filter
                // to store before the store is written; the result is a store iter.
                TreeIter filterIter = this.filteredModel.ConvertIterToChildIter(this.sortedModel.ConvertIterToChildIter(iter));
                this.DataModel.SetValue(filterIter, MODEL_HOST_COLUMN_ID, item.Host);
                this.DataModel.SetValue(filterIter, MODEL_USER_COLUMN_ID, item.User);
                this.DataModel.SetValue(filterIter, MODEL_DESCRIPTION_COLUMN_ID, item.Description);
                this.DataModel.SetValue(filterIter, MODEL_EXPIRATION_COLUMN_ID, item.ExpirationDateTime);
            }
            else
            {
                this.AddToList(item);
            }

            this.editingEntry = false;

            // Applies the chosen sort again so a new or edited row lands in place. For None or
            // Insertion this rebuilds the store from passwordsList.
            this.OnSortChange(null, EventArgs.Empty);

            this.popAddEdit.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.popAddEdit.Hide();
        }

        private void OnCursorChanged(object sender, EventArgs args)
        {
            // Edit and Delete are enabled only while a row is selected.
            bool isSelection = this.tvPasswordList.Selection.GetSelected(out ITreeModel model, out TreeIter iter);
            
            this.butEdit.Sensitive = isSelection;
            this.butDelete.Sensitive = isSelection;
        }

        private void OnEdit(object sender, EventArgs args)
        {
            if (!this.tvPasswordList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                return;

            this.popAddEdit.RelativeTo = sender as Widget;

            this.editingEntry = true;
            
            var passwordListItem = (PasswordListItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
            this.SetPopOverControls(passwordListItem);

            this.popAddEdit.Show();
        }

        private void OnExpireToggle(object sender, EventArgs args)
        {
            this.calPopExpireDate.Sensitive = this.chkPopExpire.Active;
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            this.FilterPasswords();
        }

        /// <summary>
        /// Removes the item from both the store and passwordsList, so a later rebuild by
        /// OnSortChange does not bring it back.
        /// </summary>
        private void OnRemove(object sender, EventArgs args)
        {
            if (this.tvPasswordList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                TreeIter filterIter = this.filteredModel.ConvertIterToChildIter(this.sortedModel.ConvertIterToChildIter(iter));

                PasswordListItem passwordItem = (PasswordListItem)this.DataModel.GetValue(filterIter, MODEL_ITEM_COLUMN_ID);
                this.DataModel.Remove(ref filterIter);

                this.passwordsList.Remove(passwordItem);
            }
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            // Row activation acts like Edit, and passes butEdit as sender so the popover anchors
            // on the edit button.
            this.OnEdit(this.butEdit, EventArgs.Empty);
        }

        private void OnToggleOkButton(object sender, EventArgs args)
        {
            // OK needs only a username; the host may be empty.
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtPopUsername.Text);
        }

        private void OnSortChange(object sender, EventArgs args)
        {
            if (this.isLoading)
                return;

            if (!this.cbSortPriority.GetActiveIter(out TreeIter iter)) 
                return;

            // The enum value is read from column 1 of the combo's model. None and Insertion reset
            // the sort model's default sort and rebuild the store in the order PasswordListHelper
            // returns. FilterPasswords then applies the search again, because rebuilt rows start
            // visible. User and Description set an ascending sort column on the sort model only,
            // and the store's order stays unchanged.
            var sortPriority = (PasswordListSortPriority)this.cbSortPriority.Model.GetValue(iter, 1);
            switch (sortPriority)
            {
                case PasswordListSortPriority.None:
                case PasswordListSortPriority.Insertion:
                {
                    this.sortedModel.ResetDefaultSortFunc();
                    PasswordListItem[] sorted = PasswordListHelper.SortPasswordListItems(this.passwordsList.ToArray(), sortPriority);
                    this.LoadList(sorted);
                    this.FilterPasswords();
                    break;
                }
                case PasswordListSortPriority.User:
                    this.sortedModel.SetSortColumnId(MODEL_USER_COLUMN_ID, SortType.Ascending);
                    break;

                case PasswordListSortPriority.Description:
                    this.sortedModel.SetSortColumnId(MODEL_DESCRIPTION_COLUMN_ID, SortType.Ascending);
                    break;
            }
        }

        /// <summary>
        /// A null item means add mode: empty fields, expiry off, calendar at today and priority 0.
        /// OK sensitivity is then worked out from the username just set.
        /// </summary>
        private void SetPopOverControls(PasswordListItem passwordListItem)
        {
            this.txtPopHost.Text = passwordListItem?.Host ?? string.Empty;
            this.txtPopUsername.Text = passwordListItem?.User ?? string.Empty;
            this.txtPopDomain.Text = passwordListItem?.Domain ?? string.Empty;
            this.txtPopPassword.Password = passwordListItem?.Password ?? string.Empty;
            this.txtPopDescription.Buffer.Text = passwordListItem?.Description ?? string.Empty;
            this.chkPopExpire.Active = passwordListItem?.Expire ?? false;
            this.calPopExpireDate.Date = passwordListItem?.ExpirationDateTime ?? DateTime.Today;
            this.sbPopSortPriority.Value = passwordListItem?.SortPriority ?? 0;
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtPopUsername?.Text);
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            // The generated password replaces whatever is in the popover's password entry.
            string password = UIManager.ShowPasswordGenerator(true);
            
            this.txtPopPassword.Password = password;
        }
    }
}
