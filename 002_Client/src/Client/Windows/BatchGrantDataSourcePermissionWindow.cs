/*
 * Modal dialog for granting data-source rights to several roles and users at once. The constructor
 * loads every role and user into an available list, shown through a visibility filter wrapped in a
 * name sort. Activating a row moves an item between the available and selected lists. The search
 * box and type combo re-run one filter pass over the available rows. Callers read Roles and Rights
 * after the dialog closes, and OK is enabled only when at least one item is selected and at least
 * one right is ticked.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;

#endregion

namespace Client.Windows
{
    public class BatchGrantDataSourcePermissionWindow : BaseModalDialog
    {
        /// <summary>
        /// Column in the type combo's model that holds the PermissionFilterType value, read by
        /// CurrentType.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;
        /// <summary>
        /// These indexes must match the order of values passed to AppendValues in AddToList and
        /// AddToSelectedList: image 0, name 1, type label 2, description 3, item 4, visibility flag
        /// 5.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_ITEM_COLUMN_ID = 4;
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        [Builder.ObjectAttribute] private readonly Entry txtSearch;
        [Builder.ObjectAttribute] private readonly TreeView tvRolesList;
        [Builder.ObjectAttribute] private readonly TreeView tvSelectedRolesList;
        [Builder.ObjectAttribute] private readonly TreeModelFilter filteredModel;
        [Builder.ObjectAttribute] private readonly ListStore storeRoles;
        [Builder.ObjectAttribute] private readonly ListStore storeSelectedRoles;
        [Builder.ObjectAttribute] private readonly CheckButton chkImport;
        [Builder.ObjectAttribute] private readonly CheckButton chkExport;
        [Builder.ObjectAttribute] private readonly CheckButton chkAddInRoot;
        [Builder.ObjectAttribute] private readonly CheckButton chkRoot;
        [Builder.ObjectAttribute] private readonly CheckButton chkViewRecordings;
        [Builder.ObjectAttribute] private readonly CheckButton chkViewLogs;
        [Builder.ObjectAttribute] private readonly CheckButton chkReport;
        [Builder.ObjectAttribute] private readonly CheckButton chkViewDeleted;
        [Builder.ObjectAttribute] private readonly CheckButton chkViewServerLogs;
        [Builder.ObjectAttribute] private readonly CheckButton chkViewAdministrationLogs;
        [Builder.ObjectAttribute] private readonly CheckButton chkAllowCheckinOverride;
        [Builder.ObjectAttribute] private readonly CheckButton chkFlagAsClosed;
        [Builder.ObjectAttribute] private readonly CheckButton chkConsoleManagementTools;
        [Builder.ObjectAttribute] private readonly CheckButton chkMacroScriptTools;
        [Builder.ObjectAttribute] private readonly CheckButton chkMacroScriptToolsEntry;
        [Builder.ObjectAttribute] private readonly CheckButton chkRemoteTools;
        [Builder.ObjectAttribute] private readonly CheckButton chkWebManagementTools;
        [Builder.ObjectAttribute] private readonly CheckButton chkTemplate;
        [Builder.ObjectAttribute] private readonly CheckButton chkPasswordTemplate;
        [Builder.ObjectAttribute] private readonly CheckButton chkUser;
        [Builder.ObjectAttribute] private readonly CheckButton chkSecurityGroup;
        [Builder.ObjectAttribute] private readonly CheckButton chkVault;
        [Builder.ObjectAttribute] private readonly CheckButton chkRole;
        [Builder.ObjectAttribute] private readonly CheckButton chkLicense;
        [Builder.ObjectAttribute] private readonly CheckButton chkDataSourceSettings;
        [Builder.ObjectAttribute] private readonly ComboBox cbType;
        [Builder.ObjectAttribute] private readonly Button butOk;

        /// <summary>
        /// Mirrors of storeRoles and storeSelectedRoles holding the item objects. Every add or
        /// remove must touch both the list and its store so the counts used for the OK button stay
        /// in step with what is shown.
        /// </summary>
        private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
        private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();

        /// <summary>
        /// Maps each rights checkbox to the right it grants. GetRights reads this map, so a
        /// checkbox not registered here never contributes a right.
        /// </summary>
        private readonly Dictionary<CheckButton, SecurityRoleDataSourceRight> checkButtons =
            new Dictionary<CheckButton, SecurityRoleDataSourceRight>();

        private readonly TreeModelSort sortedModel;
        private readonly TreeModelSort selectedSortedModel;

        public BatchGrantDataSourcePermissionWindow(ISecurityManager manager,
            List<Guid> excluded = null)
            : this(manager, BuilderHelper.CreateBuilder(), excluded)
        {
        }

        private BatchGrantDataSourcePermissionWindow(ISecurityManager manager,
            Builder builder, List<Guid> excluded = null)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            // Nothing is selected yet, so OK starts disabled. OnCheckButton and the row-activation
            // handlers re-enable it.
            butOk.Sensitive = false;

            RegisterCheckButton(chkImport, SecurityRoleDataSourceRight.View_Import);

            RegisterCheckButton(chkExport, SecurityRoleDataSourceRight.View_Export);

            RegisterCheckButton(chkAddInRoot, SecurityRoleDataSourceRight.Connection_Root_AddIn);

            RegisterCheckButton(chkRoot, SecurityRoleDataSourceRight.Connection_Root);

            RegisterCheckButton(chkViewRecordings, SecurityRoleDataSourceRight.View_Recordings);

            RegisterCheckButton(chkViewLogs, SecurityRoleDataSourceRight.View_Logs);

            RegisterCheckButton(chkReport, SecurityRoleDataSourceRight.View_Report);

            RegisterCheckButton(chkViewDeleted, SecurityRoleDataSourceRight.View_ShowDeleted);

            RegisterCheckButton(chkViewServerLogs, SecurityRoleDataSourceRight.View_ServerLogs);

            RegisterCheckButton(chkViewAdministrationLogs, SecurityRoleDataSourceRight.View_ServerAdministrationLogs);

            RegisterCheckButton(chkAllowCheckinOverride, SecurityRoleDataSourceRight.Entry_CheckOut_CheckInOverride);

            RegisterCheckButton(chkFlagAsClosed, SecurityRoleDataSourceRight.Entry_FlagAsClose);

            RegisterCheckButton(chkConsoleManagementTools, SecurityRoleDataSourceRight.View_ConsoleManagementTools);

            RegisterCheckButton(chkMacroScriptTools, SecurityRoleDataSourceRight.View_MacroScriptTools);

            RegisterCheckButton(chkMacroScriptToolsEntry, SecurityRoleDataSourceRight.Entry_MacroScript);

            RegisterCheckButton(chkRemoteTools, SecurityRoleDataSourceRight.View_RemoteTools);

            RegisterCheckButton(chkWebManagementTools, SecurityRoleDataSourceRight.View_WebManagementTools);

            RegisterCheckButton(chkTemplate, SecurityRoleDataSourceRight.View_Template);

            RegisterCheckButton(chkPasswordTemplate, SecurityRoleDataSourceRight.View_Template_Password);

            RegisterCheckButton(chkUser, SecurityRoleDataSourceRight.Management_User);

            RegisterCheckButton(chkSecurityGroup, SecurityRoleDataSourceRight.Management_SecurityGroup);

            RegisterCheckButton(chkVault, SecurityRoleDataSourceRight.Management_Vault);

            RegisterCheckButton(chkRole, SecurityRoleDataSourceRight.Management_Role);

            RegisterCheckButton(chkLicense, SecurityRoleDataSourceRight.Management_License);

            RegisterCheckButton(chkDataSourceSettings, SecurityRoleDataSourceRight.Management_Database);

            // Fills only the in-memory list. LoadList below copies it into the store.
            FillLists(rolesList, manager);

            // Sets the filter to read visibility from column 5 before the tree view's model is
            // replaced by the sort wrapper below.
            if (tvRolesList.Model is TreeModelFilter filter)
            {
                filter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }

            // The sort sits on top of the filter, so tvRolesList iterators must be converted twice
            // to reach storeRoles, as OnRowActivated does.
            sortedModel = new TreeModelSort(filteredModel);
            tvRolesList.Model = sortedModel;

            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            selectedSortedModel = new TreeModelSort(storeSelectedRoles);
            tvSelectedRolesList.Model = selectedSortedModel;

            selectedSortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            // ToArray takes a snapshot first, because LoadList clears rolesList before adding the
            // items back. Passing the live list would leave it empty.
            LoadList(rolesList.ToArray());
            LoadSelectedList(selectedRolesList.ToArray());

            // Fills the type combo from the enum. The predicate matches only All, the value
            // FilterRoles treats as showing every row.
            cbType.PopulateLocalized<PermissionFilterType>(
                value => value == PermissionFilterType.All, null);
        }

        /// <summary>
        /// Recomputed on each read from the current selection.
        /// </summary>
        public string[] Roles => GetUserRolesFromSelection(this.selectedRolesList);

        public SecurityRoleDataSourceRight[] Rights => GetRights();

        /// <summary>
        /// Falls back to All when the combo has no active entry.
        /// </summary>
        private PermissionFilterType CurrentType
        {
            get
            {
                if (cbType.GetActiveIter(out var iter))
                {
                    return (PermissionFilterType) cbType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PermissionFilterType.All;
            }
        }

        private void AddToList(UserRoleItem item)
        {
            this.rolesList.Add(item);
            // Appends true as the visibility flag so a newly added row is shown until FilterRoles
            // runs again.
            this.storeRoles.AppendValues(item.Image, item.Name,
                item.IsRole ? UIResources.lblUserGroup : UIResources.lblUser, item.Description, item, true);
        }

        private void AddToSelectedList(UserRoleItem item)
        {
            this.selectedRolesList.Add(item);
            // The selected store gets no visibility value, since its tree view is only sorted, not
            // filtered.
            this.storeSelectedRoles.AppendValues(item.Image, item.Name,
                item.IsRole ? UIResources.lblUserGroup : UIResources.lblUser, item.Description, item);
        }

        private void LoadList(UserRoleItem[] userListItems)
        {
            if (this.rolesList == null)
            {
                return;
            }

            // Clears the store and the list together so they cannot drift apart. A null array
            // leaves both empty.
            this.storeRoles.Clear();
            this.rolesList.Clear();

            userListItems?.ForEach(AddToList);
        }

        private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
        {
            if (this.storeSelectedRoles == null)
            {
                return;
            }

            this.storeSelectedRoles.Clear();
            this.selectedRolesList.Clear();

            userSelectedListItems?.ForEach(AddToSelectedList);
        }

        private void FilterRoles()
        {
            // Rewrites the visibility column of every row in storeRoles. Returning false from the
            // callback keeps Foreach going to the next row.
            this.storeRoles.Foreach((model, _, iter) =>
            {
                var value = (UserRoleItem) model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                // The conditional reduces to: All shows every row, Roles shows only roles, and
                // Users shows only users. For example, Users with a role gives a true condition,
                // so isInType is false and the row is hidden.
                var isInType = this.CurrentType != PermissionFilterType.All &&
                               !(value.IsRole && this.CurrentType == PermissionFilterType.Roles) &&
                               (value.IsRole || this.CurrentType != PermissionFilterType.Users)
                    ? false
                    : true;
                // Case-insensitive substring match on name, type label or description, done by
                // upper-casing both sides. An empty search text matches every row. A null
                // description counts as no match rather than failing.
                var isInFilter = value.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
                                 value.TypeName.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
                                 (value.Description?.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ?? false)
                    ? true
                    : false;

                // A row is visible only when it passes both the type test and the text test. The
                // filter model reads this column.
                model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isInFilter && isInType);
                return false;
            });
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            this.FilterRoles();
        }

        private void OnTypeChanged(object sender, EventArgs args)
        {
            this.FilterRoles();
        }

        private void OnCheckButton(object sender, EventArgs args)
        {
            // Re-checked on every toggle, because OK needs at least one selected item and at least
            // one ticked right.
            this.butOk.Sensitive = this.selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            if (tvRolesList.Selection.GetSelected(out var model, out var iter))
            {
                // The selection iterator belongs to the sorted model. It is converted to the
                // filter, then to storeRoles, because Remove needs an iterator of the underlying
                // store.
                var filteredIter = this.filteredModel.ConvertIterToChildIter(this.sortedModel.ConvertIterToChildIter(iter));

                // The item is read through the sorted model before removal, while the iterator is
                // still valid.
                var item = (UserRoleItem) model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                this.storeRoles.Remove(ref filteredIter);

                this.rolesList.Remove(item);

                // The moved item lands unsorted in storeSelectedRoles, and selectedSortedModel
                // orders it by name.
                AddToSelectedList(item);
            }

            this.butOk.Sensitive = this.selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
        {
            if (this.tvSelectedRolesList.Selection.GetSelected(out var model, out var iter))
            {
                // The selected view has only a sort over the store, so one conversion reaches
                // storeSelectedRoles.
                var filteredIter = this.selectedSortedModel.ConvertIterToChildIter(iter);

                var item = (UserRoleItem) model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                this.storeSelectedRoles.Remove(ref filteredIter);

                this.selectedRolesList.Remove(item);

                // AddToList marks the returning row visible. The FilterRoles call below then hides
                // it again if it fails the current search or type.
                AddToList(item);
            }

            this.FilterRoles();

            this.butOk.Sensitive = this.selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Uses the given manager when present, otherwise the static role and user managers. The
        /// two paths pass different flags to GetAllRoles.
        /// </summary>
        private void FillLists(SortableBindingList<UserRoleItem> source, ISecurityManager manager)
        {
            RoleEntity[] roles;
            IEnumerable<UserListItem> users;

            if (manager != null)
            {
                roles = manager.GetAllRoles(false);
                users = manager.GetUsersList(true);
            }
            else
            {
                roles = RoleManager.GetAllRoles(true);
                users = UserManager.GetUsersList(true);
            }

            // Null results become empty arrays so the loops below run zero times instead of
            // throwing.
            if (roles == null)
            {
                roles = new RoleEntity[0];
            }

            if (users == null)
            {
                users = new UserListItem[0];
            }

            foreach (var roleItem in roles)
            {
                // A role's name comes from its security record and its description from the
                // account's full name.
                source.Add(new UserRoleItem
                {
                    Name = roleItem.UserSecurity.Name,
                    IsRole = true,
                    Description = roleItem.UserAccount.FullName
                });
            }

            foreach (var userItem in users)
            {
                source.Add(new UserRoleItem
                {
                    Name = userItem.Name,
                    IsRole = false,
                    Description = userItem.FullName,
                    Email = userItem.Email,
                    GravatarEmail = userItem.GravatarEmail
                });
            }
        }

        /// <summary>
        /// Roles are returned by plain name and users by NameID. For example, a role "ops" and a
        /// user "u1" give ["ops", "u1|u"].
        /// </summary>
        private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
        {
            if (selection.Count == 0)
            {
                return new string[0];
            }

            var items = new List<string>();

            foreach (var item in selection)
            {
                if (item.IsRole)
                {
                    items.Add(item.Name);
                }
                else
                {
                    items.Add(item.NameID);
                }
            }

            return items.ToArray();
        }

        private SecurityRoleDataSourceRight[] GetRights()
        {
            var result = new List<SecurityRoleDataSourceRight>();
            // Collects the rights whose checkbox is active. With nothing ticked the result is an
            // empty array, which keeps OK disabled.
            foreach (var check in checkButtons)
            {
                if (check.Key.Active)
                {
                    result.Add(check.Value);
                }
            }

            return result.ToArray();
        }

        private void RegisterCheckButton(CheckButton chkButton, SecurityRoleDataSourceRight right)
        {
            // The label comes from the right's localized enum text, replacing any label set in the
            // builder file.
            chkButton.Label = LocalizationManager.GetEnumText(right);
            chkButton.Toggled += OnCheckButton;
            // Dictionary.Add throws if the same checkbox is registered twice.
            this.checkButtons.Add(chkButton, right);
        }

        /// <summary>
        /// Row payload stored in column 4 of both stores. It carries enough to render the row and
        /// to build the name returned by Roles.
        /// </summary>
        private class UserRoleItem
        {
            private Pixbuf image;

            public string Description { get; set; }

            public string Email { get; set; }

            public string GravatarEmail { get; set; }

            /// <summary>
            /// Built lazily on first read and cached. Roles get a fixed SVG icon, and users get an
            /// avatar looked up from name and email addresses.
            /// </summary>
            public Pixbuf Image
            {
                get
                {
                    if (this.image == null)
                    {
                        if (this.IsRole)
                        {
                            this.image = ImageResources.GetSvgSmallImage(SvgNames.Roles,
                                ImagePaletteType.Dark24).ToPixbuf();
                        }
                        else
                        {
                            this.image = (Pixbuf) AvatarManager.GetUserSmallImage(this.Name, this.Email, this.GravatarEmail);
                        }
                    }

                    return image;
                }
            }

            public bool IsRole { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Appends "|u" to user names, which sets them apart from role names in the strings
            /// returned by Roles.
            /// </summary>
            public string NameID => IsRole ? this.Name : this.Name + "|u";

            /// <summary>
            /// Searched by FilterRoles, so typing the localized word for role or user matches every
            /// row of that kind.
            /// </summary>
            public string TypeName => IsRole ? UIResources.lblRole : UIResources.lblUser;
        }
    }
}
