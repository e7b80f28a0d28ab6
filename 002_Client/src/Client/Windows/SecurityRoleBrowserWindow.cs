/*
 * Runs a modal picker that moves security roles and users between an "available" list and a
 * "selected" list and returns the selection as name identifiers. Each side keeps a
 * SortableBindingList of UserRoleItem and a matching ListStore, and every add or remove updates
 * both so they stay in step. The available side is viewed through the builder's TreeModelFilter,
 * which hides rows whose visible column is false, and then through a TreeModelSort ordered by
 * name. FilterRoles rewrites that visible column whenever the search text or the type combo
 * changes.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;

namespace Client.Windows
{
    public class SecurityRoleBrowserWindow : BaseModalDialog
    {
        public string[] Roles
        {
            get
            {
                return this.GetUserRolesFromSelection(this.selectedRolesList);
            }
        }

        /// <summary>
        /// Column of the type combo's model that holds the PermissionFilterType value.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;
        /// <summary>
        /// Column indices into storeRoles: 0 image, 1 name, 2 type label, 3 description, 4 the
        /// UserRoleItem itself, 5 visibility flag; storeSelectedRoles uses the same layout without
        /// column 5.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_ITEM_COLUMN_ID = 4;
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        /// <summary>
        /// One role or user row; the same instance is moved between the two lists rather than
        /// copied.
        /// </summary>
        class UserRoleItem
        {
            private Gdk.Pixbuf image;
            public bool IsRole { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Email { get; set; }
            public string GravatarEmail { get; set; }

            /// <summary>
            /// Built on first access and cached: roles get the shared roles icon, users get an
            /// avatar from their name and email addresses.
            /// </summary>
            public Gdk.Pixbuf Image
            {
                get
                {
                    if (this.image == null)
                    {
                        if (this.IsRole)
                            this.image = ImageResources.GetSvgSmallImage(SvgNames.Roles, ImagePaletteType.LargeIcon).ToPixbuf();
                        else
                            this.image = (Gdk.Pixbuf)AvatarManager.GetUserSmallImage(this.Name, this.Email, this.GravatarEmail);
                    }
                    return this.image;
                }
            }

            /// <summary>
            /// Tags users with a "|u" suffix so a user and a role with the same name stay distinct,
            /// e.g. user "tech1" gives "tech1|u" while role "Ops" stays "Ops".
            /// </summary>
            public string NameID
            {
                get
                {
                    return this.IsRole ? this.Name : $"{Name}|u";
                }
            }

            public string TypeName
            {
                get
                {
                    return this.IsRole ? UIResources.lblRole : UIResources.lblUser;
                }
            }
        }
        
        private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
        private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();
        private readonly TreeModelSort sortedModel;
        private readonly TreeModelSort selectedSortedModel; 

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly TreeView tvRolesList;
        [Builder.Object] private readonly TreeView tvSelectedRolesList;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly ListStore storeRoles;
        [Builder.Object] private readonly ListStore storeSelectedRoles;
        [Builder.Object] private readonly ComboBox cbType;

        /// <summary>
        /// Falls back to All when the combo has no active entry.
        /// </summary>
        private PermissionFilterType CurrentType
        {
            get
            {
                if (this.cbType.GetActiveIter(out TreeIter iter))
                {
                    return (PermissionFilterType)this.cbType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                }

                return PermissionFilterType.All;
            }
        }

        /// <summary>
        /// The users and groups whose ID is in excluded are not offered.
        /// </summary>
        public SecurityRoleBrowserWindow(ISecurityManager manager, List<Guid> excluded = null) : this(manager, Helpers.BuilderHelper.CreateBuilder(), excluded)
        {

        }

        /// <summary>
        /// Autoconnect must run first because every Builder.Object field is null until then.
        /// FillLists only fills rolesList; the stores are populated later by LoadList, after the
        /// sort models are wired up.
        /// </summary>
        private SecurityRoleBrowserWindow(ISecurityManager manager, Builder builder, List<Guid> excluded = null) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
            
            this.FillLists(this.rolesList, manager, excluded);

            // The filter hides any row whose column 5 is false; AddToList always writes true
            // there.
            if (this.tvRolesList.Model is TreeModelFilter rolesFilter)
            {
                rolesFilter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }

            this.sortedModel = new TreeModelSort(this.filteredModel);
            this.tvRolesList.Model = this.sortedModel;
            this.sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            this.selectedSortedModel = new TreeModelSort(this.storeSelectedRoles);
            this.tvSelectedRolesList.Model = this.selectedSortedModel;
            this.selectedSortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            // Passes a snapshot of each list, because LoadList and LoadSelectedList clear the list
            // before re-adding the items from the array.
            this.LoadList(this.rolesList.ToArray());
            this.LoadSelectedList(this.selectedRolesList.ToArray());
            Helpers.EnumHelper.PopulateLocalized<PermissionFilterType>(this.cbType, value => value == PermissionFilterType.All);
        }

        /// <summary>
        /// Expects values in NameID form, i.e. what Roles returns. Any name not found among the
        /// still-available items is skipped silently, and both stores are then rebuilt from the
        /// updated lists.
        /// </summary>
        public void LoadUserRolesToSelection(string[] values)
        {
            foreach (var value in values)
            {
                var userRoleItem = this.FindUserRoleFromList(value);
                if (userRoleItem != null)
                {
                    this.rolesList.Remove(userRoleItem);
                    this.selectedRolesList.Add(userRoleItem);
                }
            }
            this.LoadList(this.rolesList.ToArray());
            this.LoadSelectedList(this.selectedRolesList.ToArray());
        }

        private void AddToList(UserRoleItem item)
        {
            this.rolesList.Add(item);

            this.storeRoles.AppendValues(
                item.Image,
                item.Name, // MODEL_NAME_COLUMN_ID
                item.IsRole ? UIResources.lblUserGroup : UIResources.lblUser,
                item.Description,
                item,
                true// MODEL_VISIBLE_COLUMN_ID
               );
        }

        private void AddToSelectedList(UserRoleItem item)
        {
            this.selectedRolesList.Add(item);

            this.storeSelectedRoles.AppendValues(
                item.Image,
                item.Name,
                item.IsRole ? UIResources.lblUserGroup : UIResources.lblUser,
                item.Description,
                item
               );
        }

        /// <summary>
        /// Rebuilds storeRoles and rolesList together from the given items; a null array just
        /// leaves both empty.
        /// </summary>
        private void LoadList(UserRoleItem[] userListItems)
        {
            if (this.rolesList == null)
                return;

            this.storeRoles.Clear();
            this.rolesList.Clear();
            if (userListItems != null)
                userListItems.ForEach(this.AddToList);
        }

        private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
        {
            if (this.storeSelectedRoles == null)
                return;

            this.storeSelectedRoles.Clear();
            this.selectedRolesList.Clear();

            if (userSelectedListItems != null)
                userSelectedListItems.ForEach(this.AddToSelectedList);
        }

        private void FilterRoles()
        {
            // Visits every row of the underlying store, not just the visible ones, so rows hidden
            // earlier can reappear; returning false keeps Foreach going to the end.
            this.storeRoles.Foreach((model, path, iter) => {
                UserRoleItem value = (UserRoleItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                // Filtering is case-insensitive on name, type label and description; an empty
                // search text matches every row. A null Description never matches.
                bool isTypeValid = (this.CurrentType == PermissionFilterType.All || (value.IsRole && this.CurrentType == PermissionFilterType.Role) || (!value.IsRole && this.CurrentType == PermissionFilterType.User));
                bool isVisible =  ((value.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
                    value.TypeName.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
                    (value.Description?.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ?? false)) && isTypeValid);
                model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isVisible);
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

        /// <summary>
        /// Reads the selection rather than args.Path. The selected iter belongs to the sort model
        /// and is converted down twice, sort to filter and filter to store, because only storeRoles
        /// can remove a row. The item is read from the sort-model iter before that removal.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {

            if (this.tvRolesList.Selection.GetSelected(out var model, out var itr))
            {
                var sortedModelItr = this.sortedModel.ConvertIterToChildIter(itr);
                var filteredModelItr = this.filteredModel.ConvertIterToChildIter(sortedModelItr);
                var item = (UserRoleItem)model.GetValue(itr, MODEL_ITEM_COLUMN_ID);

                this.storeRoles.Remove(ref filteredModelItr);
                this.rolesList.Remove(item);
                this.AddToSelectedList(item);
            }
        }

        /// <summary>
        /// The selected view has only one sort layer over storeSelectedRoles, so one conversion
        /// reaches the store iter.
        /// </summary>
        private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
        {

            if (this.tvSelectedRolesList.Selection.GetSelected(out var model, out var itr))
            {
                var sortedModelItr = this.selectedSortedModel.ConvertIterToChildIter(itr);
                var item = (UserRoleItem)model.GetValue(itr, MODEL_ITEM_COLUMN_ID);

                this.storeSelectedRoles.Remove(ref sortedModelItr);
                this.selectedRolesList.Remove(item);
                this.AddToList(item);
            }
            // The item is re-added to the available list as visible, so the filter is re-run to
            // apply the current search and type to it.
            FilterRoles();
        }

        /// <summary>
        /// Uses the given manager when there is one and otherwise the static RoleManager and
        /// UserManager. A null result from either becomes an empty array, and any role or user
        /// whose ID is in excluded is skipped. Roles come first, then users.
        /// </summary>
        private void FillLists(SortableBindingList<UserRoleItem> source, ISecurityManager manager, List<Guid> excluded)
        {
            RoleEntity[] GetAllRoles;
            IEnumerable<UserListItem> GetUserList;

            if (manager != null)
            {
                GetAllRoles = manager.GetAllRoles(false);
                GetUserList = manager.GetUsersList(true);
            }
            else
            {
                GetAllRoles = RoleManager.GetAllRoles(true);
                GetUserList = UserManager.GetUsersList(true);
            }

            if (GetAllRoles == null)
            {
                GetAllRoles = new RoleEntity[] { };
            }
            
            if (GetUserList == null)
            {
                GetUserList = new UserListItem[] { };
            }

            foreach (var role in GetAllRoles.Where(r => excluded == null || !excluded.Contains(r.ID)))
            {
                source.Add(new UserRoleItem()
                {
                    Name = role.UserSecurity.Name,
                    IsRole = true,
                    Description = role.UserAccount.FullName
                });
            }

            foreach (var userInfos in GetUserList.Where(u => excluded == null || !excluded.Contains(u.ID)))
            {
                source.Add(new UserRoleItem()
                {
                    Name = userInfos.Name,
                    IsRole = false,
                    Description = userInfos.FullName,
                    Email = userInfos.Email,
                    GravatarEmail = userInfos.GravatarEmail
                });
            }
        }

        private UserRoleItem FindUserRoleFromList(string name)
        {
            foreach (var userRole in this.rolesList)
            {
                if (userRole.NameID == name)
                    return userRole;
            }
            return null;
        }

        /// <summary>
        /// Both branches give NameID, since a role's NameID is its plain name, e.g. role "Ops" and
        /// user "tech1" give ["Ops", "tech1|u"]. An empty selection returns an empty array, never
        /// null.
        /// </summary>
        private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
        {
            if (selection.Count == 0)
                return new string[] { };

            var userRoles = new List<string>();

            foreach (var item in selection)
            {
                if (item.IsRole)
                    userRoles.Add(item.Name);
                else
                    userRoles.Add(item.NameID);
            }

            return userRoles.ToArray();
        }
    }
}
