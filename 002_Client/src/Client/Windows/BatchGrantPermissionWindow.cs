/*
 * Lets the user pick users and user groups and tick a set of security rights to grant to all of
 * them at once, then exposes the choice through Roles and Rights. FillLists builds UserRoleItem
 * objects, and LoadList and LoadSelectedList copy them into two ListStores. Each store is shown
 * through a TreeModelSort, and the left-hand store also goes through a filter. Activating a row
 * moves the item between the two lists, and the search box and type combo rerun FilterRoles. The
 * OK button is enabled only while at least one item is selected and at least one registered right
 * is checked.
 */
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
using Action = System.Action;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class BatchGrantPermissionWindow : BaseModalDialog
    {
        /// <summary>
        /// Column of the type combo's model that holds the PermissionFilterType value read by
        /// CurrentType.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;
        /// <summary>
        /// Store columns follow the AppendValues order: 0 image, 1 name, 2 type name, 3
        /// description, 4 the UserRoleItem itself, 5 the visible flag (only storeRoles has column
        /// 5).
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_ITEM_COLUMN_ID = 4;
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly TreeView tvRolesList;
        [Builder.Object] private readonly TreeView tvSelectedRolesList;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly ListStore storeRoles;
        [Builder.Object] private readonly ListStore storeSelectedRoles;
        [Builder.Object] private readonly CheckButton chkView;
        [Builder.Object] private readonly CheckButton chkAdd;
        [Builder.Object] private readonly CheckButton chkEdit;
        [Builder.Object] private readonly CheckButton chkDelete;
        [Builder.Object] private readonly CheckButton chkViewPassword;
        [Builder.Object] private readonly CheckButton chkExecute;
        [Builder.Object] private readonly CheckButton chkEditSecurity;
        [Builder.Object] private readonly CheckButton chkConnectionHistory;
        [Builder.Object] private readonly CheckButton chkPasswordHistory;
        [Builder.Object] private readonly CheckButton chkAttachment;
        [Builder.Object] private readonly CheckButton chkEditAttachment;
        [Builder.Object] private readonly CheckButton chkHandbook;
        [Builder.Object] private readonly CheckButton chkEditHandbook;
        [Builder.Object] private readonly CheckButton chkEditInformation;
        [Builder.Object] private readonly CheckButton chkRemoteTools;
        [Builder.Object] private readonly CheckButton chkInventory;

        [Builder.Object] private readonly ComboBox cbType;
        [Builder.Object] private readonly Button butOk;

        /// <summary>
        /// Sorted views wrapping filteredModel and storeSelectedRoles; iterators from the tree
        /// views belong to these and must be converted before removing store rows.
        /// </summary>
        private readonly TreeModelSort sortedModel;
        private readonly TreeModelSort selectedSortedModel;

        /// <summary>
        /// One user or user group row; the same instance is kept in a SortableBindingList and in a
        /// store row, so moving it between lists moves that object.
        /// </summary>
        private class UserRoleItem
        {
            private Pixbuf image;

            public string Description { get; set; }
            public string Email { get; set; }
            public string GravatarEmail { get; set; }

            /// <summary>
            /// Computed on first access and cached; AddToList and AddToSelectedList read it while
            /// appending, so the avatar or group icon is fetched when the row is loaded.
            /// </summary>
            public Pixbuf Image
            {
                get
                {
                    if (image == null)
                    {
                        if (IsRole)
                        {
                            image = ImageResources.GetSvgSmallImage(SvgNames.Roles).ToPixbuf();
                        }
                        else
                        {
                            image = (Pixbuf)AvatarManager.GetUserSmallImage(Name, Email, GravatarEmail);
                        }
                    }
                    return image;
                }
            }

            public bool IsRole { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Users get a "|u" suffix and groups keep their bare name, e.g. a user "alice" gives
            /// "alice|u" and a group "Admins" gives "Admins".
            /// </summary>
            public string NameID
            {
                get
                {
                    if (IsRole)
                    {
                        return Name;
                    }
                    return Name + "|u";
                }
            }

            public string TypeName
            {
                get
                {
                    if (IsRole)
                    {
                        return UIResources.lblUserGroups;
                    }

                    return UIResources.lblUser;
                }
            }
        }

        public BatchGrantPermissionWindow(ISecurityManager manager, List<Guid> excluded = null) :
            this(manager, BuilderHelper.CreateBuilder(), excluded)
        {
        }

        private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
        private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();

        /// <summary>
        /// Maps each registered check box to the right it grants; GetRights reads the Active boxes
        /// from here, so a box that is not registered is never reported.
        /// </summary>
        private readonly Dictionary<CheckButton, SecurityRoleRight> checkButtons =
            new Dictionary<CheckButton, SecurityRoleRight>();

        private BatchGrantPermissionWindow(ISecurityManager manager, Builder builder, List<Guid> excluded = null)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Starts disabled because nothing is selected and no right is checked yet.
            butOk.Sensitive = false;

            RegisterCheckButton(chkView, SecurityRoleRight.View);
            RegisterCheckButton(chkAdd, SecurityRoleRight.Add);
            RegisterCheckButton(chkEdit, SecurityRoleRight.Edit);
            RegisterCheckButton(chkDelete, SecurityRoleRight.Delete);
            RegisterCheckButton(chkViewPassword, SecurityRoleRight.ViewPassword);

            RegisterCheckButton(chkExecute, SecurityRoleRight.Connect);
            RegisterCheckButton(chkEditSecurity, SecurityRoleRight.ConnectionSecurity);
            RegisterCheckButton(chkConnectionHistory, SecurityRoleRight.ConnectionHistory);
            RegisterCheckButton(chkPasswordHistory, SecurityRoleRight.PasswordHistory);
            RegisterCheckButton(chkAttachment, SecurityRoleRight.Attachment);
            RegisterCheckButton(chkEditAttachment, SecurityRoleRight.AddAttachment);
            RegisterCheckButton(chkHandbook, SecurityRoleRight.Handbook);
            RegisterCheckButton(chkEditHandbook, SecurityRoleRight.AddHandbook);
            RegisterCheckButton(chkEditInformation, SecurityRoleRight.EditInformation);
            RegisterCheckButton(chkRemoteTools, SecurityRoleRight.RemoteTools);
            RegisterCheckButton(chkInventory, SecurityRoleRight.DataCollector);

            // Fills only the binding list; the stores stay empty until LoadList runs below.
            FillLists(rolesList, manager, excluded);

            // The builder-defined filter hides rows whose column 5 is false, which FilterRoles
            // sets.
            if (tvRolesList.Model is TreeModelFilter filter)
            {
                filter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }

            sortedModel = new TreeModelSort(filteredModel);
            tvRolesList.Model = sortedModel;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            selectedSortedModel = new TreeModelSort(storeSelectedRoles);
            tvSelectedRolesList.Model = selectedSortedModel;
            selectedSortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            // Takes a snapshot because LoadList clears rolesList before re-adding each item to
            // both the list and storeRoles. selectedRolesList is empty here, so the selected store
            // starts empty.
            LoadList(rolesList.ToArray());
            LoadSelectedList(selectedRolesList.ToArray());

            // The predicate is true only for All.
            cbType.PopulateLocalized<PermissionFilterType>(value => value == PermissionFilterType.All);
        }

        private void AddToList(UserRoleItem item)
        {
            rolesList.Add(item);
            // New rows start visible; callers that need the current search applied must run
            // FilterRoles afterwards.
            storeRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item, true);
        }

        private void AddToSelectedList(UserRoleItem item)
        {
            selectedRolesList.Add(item);
            storeSelectedRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item);
        }

        private void LoadList(UserRoleItem[] userListItems)
        {
            if (rolesList == null)
            {
                return;
            }
            // Clears the store and the list together so the two stay in step.
            storeRoles.Clear();
            rolesList.Clear();
            if (userListItems != null)
            {
                userListItems.ForEach(AddToList);
            }
        }

        private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
        {
            if (storeSelectedRoles == null)
            {
                return;
            }
            storeSelectedRoles.Clear();
            selectedRolesList.Clear();
            if (userSelectedListItems != null)
            {
                userSelectedListItems.ForEach(AddToSelectedList);
            }
        }

        /// <summary>
        /// Recomputes column 5 for every row of storeRoles; the filter model then hides rows set to
        /// false.
        /// </summary>
        private void FilterRoles()
        {
            storeRoles.Foreach((model, path, iter) =>
            {
                var item = (UserRoleItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                // A row passes the type test when the combo is All, or when it says Users and the
                // row is a user, or when it says Roles and the row is a group.
                bool IsType = CurrentType == PermissionFilterType.All ||
                              (!item.IsRole && CurrentType == PermissionFilterType.Users) ||
                              (item.IsRole && CurrentType == PermissionFilterType.Roles);

                // Items built in FillLists take Description from FullName; a null Description
                // never matches.
                bool visible = (item.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                item.TypeName.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                (item.Description?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false)) &&
                               IsType;

                // Matching ignores case through ToUpper. An empty search text is contained in
                // every string, so only the type test applies. For example, searching "adm"
                // matches a group named "Admins".
                model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, visible);
                // Returning false keeps Foreach going through all rows.
                return false;
            });
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterRoles();
        }

        /// <summary>
        /// Groups yield their name and users their NameID, in the order they were selected.
        /// </summary>
        public string[] Roles => GetUserRolesFromSelection(selectedRolesList);

        public SecurityRoleRight[] Rights => GetRights();

        private void OnTypeChanged(object sender, EventArgs args)
        {
            FilterRoles();
        }

        /// <summary>
        /// Runs on every right's Toggled; uses the same enable rule as the row handlers.
        /// </summary>
        private void OnCheckButton(object sender, EventArgs args)
        {
            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Moves the activated row from the available list to the selected list.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            if (tvRolesList.Selection.GetSelected(out ITreeModel model, out TreeIter itrSort))
            {
                // Unwraps sort to filter to store iterator, since rows can only be removed from
                // storeRoles itself. The item is read from the sorted model before the row is
                // removed.
                var modelSort = sortedModel.ConvertIterToChildIter(itrSort);
                var itr = filteredModel.ConvertIterToChildIter(modelSort);
                var item = (UserRoleItem)model.GetValue(itrSort, MODEL_ITEM_COLUMN_ID);
                storeRoles.Remove(ref itr);
                rolesList.Remove(item);
                AddToSelectedList(item);
            }

            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Moves a selected row back to the available list.
        /// </summary>
        private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
        {
            if (tvSelectedRolesList.Selection.GetSelected(out ITreeModel model, out var itr))
            {
                var arg = selectedSortedModel.ConvertIterToChildIter(itr);
                var item = (UserRoleItem)model.GetValue(itr, MODEL_ITEM_COLUMN_ID);
                storeSelectedRoles.Remove(ref arg);
                selectedRolesList.Remove(item);
                AddToList(item);
            }

            // AddToList appends the row as visible, so the filter is rerun to hide it if it fails
            // the current search or type.
            FilterRoles();
            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        private void FillLists(SortableBindingList<UserRoleItem> source, ISecurityManager manager, List<Guid> excluded)
        {
            // With a manager, roles are fetched with false and users with true. Without one,
            // RoleManager and UserManager are both called with true.
            RoleEntity[] roles = manager != null ? manager.GetAllRoles(false) : RoleManager.GetAllRoles(true);
            IEnumerable<UserListItem> users = manager != null ? manager.GetUsersList(true) : UserManager.GetUsersList(true);

            // Null results become empty arrays so the loops below simply add nothing.
            if (roles == null)
                roles = new RoleEntity[0];

            if (users == null)
                users = new UserListItem[0];

            // Users and groups whose ID is in excluded are not offered.
            foreach (var role in roles.Where(r => excluded == null || !excluded.Contains(r.ID)))
            {
                // Groups are added before users, but the views show them sorted by name.
                source.Add(
                    new UserRoleItem
                    {
                        Name = role.UserSecurity.Name, IsRole = true,
                        Description = role.UserAccount.FullName
                    });
            }

            foreach (var user in users.Where(u => excluded == null || !excluded.Contains(u.ID)))
            {
                source.Add(
                    new UserRoleItem
                    {
                        Name = user.Name, IsRole = false, Description = user.FullName, Email = user.Email,
                        GravatarEmail = user.GravatarEmail
                    });
            }
        }

        private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
        {
            if (selection.Count == 0)
            {
                return new string[0];
            }

            var result = new List<string>();

            foreach (var item in selection)
            {
                if (item.IsRole)
                {
                    result.Add(item.Name);
                }
                else
                {
                    result.Add(item.NameID);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Collects the right of each registered box that is Active. An empty result keeps OK
        /// disabled.
        /// </summary>
        private SecurityRoleRight[] GetRights()
        {
            var result = new List<SecurityRoleRight>();

            foreach (var checkButton in checkButtons)
            {
                if (checkButton.Key.Active)
                {
                    result.Add(checkButton.Value);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Localizes the label from the right's enum text and hooks Toggled. Dictionary.Add throws
        /// if the same box is registered twice.
        /// </summary>
        private void RegisterCheckButton(CheckButton chkButton, SecurityRoleRight right)
        {
            chkButton.Label = LocalizationManager.GetEnumText(right);
            chkButton.Toggled += OnCheckButton;
            checkButtons.Add(chkButton, right);
        }

        /// <summary>
        /// Falls back to All when the combo has no active row.
        /// </summary>
        private PermissionFilterType CurrentType
        {
            get
            {
                if (cbType.GetActiveIter(out var iter))
                {
                    return (PermissionFilterType)cbType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }
                return PermissionFilterType.All;
            }
        }
    }
}
