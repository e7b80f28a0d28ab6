/*
 * Shows a checkbox tree of server feature roles grouped under Types, Roles and an optional Custom
 * node, and reports which ones are checked. storeServerRoles holds one top-level row per group
 * with the role rows as its children. availableServerFeatureRoles lists every role row added, and
 * selectedServerFeatureRoles lists the checked ones. Every toggle or addition updates both the
 * store and these lists. LoadServerRoles must be called before the dialog is used to fill the
 * tree; afterwards the two role properties split the checked names into built-in and custom by
 * reading the store's custom flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Windows
{
    public class SelectServerRolesWindow : BaseModalDialog
    {
        /// <summary>
        /// Store columns: 0 checked state, 1 role name, 2 false on group rows and true on role
        /// rows, 3 whether the role is custom.
        /// </summary>
        private const int MODEL_ACTIVE_COLUMN_ID = 0;
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_IS_CUSTOM_COLUMN_ID = 3;

        [Builder.Object] private readonly Button butAddCustomRoles;
        [Builder.Object] private readonly Entry txtCustomRole;
        [Builder.Object] private readonly TreeView tvServerRoles;
        [Builder.Object] private readonly TreeStore storeServerRoles;

        /// <summary>
        /// Iter of the Custom group row, valid only while hasCustom is true; it is created when the
        /// tree loads or by the first manually added custom role.
        /// </summary>
        private TreeIter customIter;
        private bool hasCustom;
        private readonly List<string> selectedServerFeatureRoles = new List<string>();
        private readonly List<string> availableServerFeatureRoles = new List<string>();

        public SelectServerRolesWindow() : this(Helpers.BuilderHelper.CreateBuilder())
        {

        }

        private SelectServerRolesWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);
        }

        /// <summary>
        /// Checked built-in roles, in the order they were added to the tree.
        /// </summary>
        public string[] ServerFeatureRoles
        {
            get
            {
                List<string> roles = new List<string>();
                foreach (var role in this.availableServerFeatureRoles)
                {
                    if (!this.IsCustom(role) && this.selectedServerFeatureRoles.Contains(role))
                    {
                        roles.Add(role);
                    }
                }

                return roles.ToArray();
            }
        }

        public string[] CustomServerFeatureRoles
        {
            get
            {
                List<string> roles = new List<string>();
                foreach (var role in this.availableServerFeatureRoles)
                {
                    if (this.IsCustom(role) && this.selectedServerFeatureRoles.Contains(role))
                    {
                        roles.Add(role);
                    }
                }

                return roles.ToArray();
            }
        }

        /// <summary>
        /// Enum values minus excludedRoles fill the Types and Roles groups, and a value is checked
        /// when its name appears in roles. Custom names are the union of every connection's custom
        /// roles and customRoles, with duplicates removed, and only those in customRoles are
        /// checked. For example, connections with "A" and "B" plus customRoles "B" and "C" give
        /// rows A unchecked, B checked and C checked. The Custom group is created only when that
        /// union is non-empty.
        /// </summary>
        public void LoadServerRoles(List<string> roles, List<string> customRoles, Connection[] allConnections, IEnumerable<ServerFeatureRole> excludedRoles = null)
        {
            this.selectedServerFeatureRoles.Clear();
            this.storeServerRoles.Clear();
            
            if (excludedRoles == null)
            {
                excludedRoles = new ServerFeatureRole[] { };
            }

            var rolesToAdd = Enum.GetValues(typeof(ServerFeatureRole)).Cast<ServerFeatureRole>().Except(excludedRoles);
            var typesIter = this.AddNode(UIResources.lblTypes);
            var rolesIter = this.AddNode(UIResources.lblRoles);

            foreach (var role in rolesToAdd)
            {
                switch (role)
                {
                    case ServerFeatureRole.Core:
                    case ServerFeatureRole.Gateway:
                    case ServerFeatureRole.KeyServer:
                    case ServerFeatureRole.Proxy:
                        this.AddToList(role.ToString(), roles?.Contains(role.ToString()) ?? false, false, typesIter);
                        break;
                    default:
                        this.AddToList(role.ToString(), roles?.Contains(role.ToString()) ?? false, false, rolesIter);
                        break;
                }
            }

            var customListRoles = allConnections.SelectMany(c => c.MetaInformation.CustomServerFeatureRoles ?? new string[] {}).Distinct().Union(customRoles?.ToArray() ?? new string[] { }).ToList();
            if (customListRoles.Count > 0)
            {
                this.customIter = this.AddNode(UIResources.lblCustom);
                foreach (var role in customListRoles)
                {
                    this.AddToList(role, customRoles?.Contains(role) ?? false, true, this.customIter);
                }

                this.hasCustom = true;
            }

            this.tvServerRoles.ExpandAll();
        }

        /// <summary>
        /// Group rows get false in column 2 and false in the custom flag, which sets them apart
        /// from the role rows beneath them.
        /// </summary>
        private TreeIter AddNode(string title)
        {
            return this.storeServerRoles.AppendValues(false, title, false, false);
        }

        /// <summary>
        /// Role rows are always one level deep under a group row; the lookup methods below only
        /// search that level.
        /// </summary>
        private void AddToList(string serverRole, bool isActive, bool isCustom, TreeIter iter)
        {
            if (isActive)
            {
                this.selectedServerFeatureRoles.Add(serverRole);
            }

            this.availableServerFeatureRoles.Add(serverRole);

            this.storeServerRoles.AppendValues(iter, isActive, serverRole, true, isCustom);
        }

        /// <summary>
        /// Scans the children of every group for the name, then selects the match and scrolls it to
        /// the top of the view.
        /// </summary>
        private void SelectRole(string serverRole)
        {
            if (serverRole == null)
            {
                return;
            }

            if (this.storeServerRoles.GetIterFirst(out var parentIter))
            {
                do
                {
                    if (this.storeServerRoles.IterChildren(out TreeIter iter, parentIter))
                    {
                        do
                        {
                            if ((string)this.storeServerRoles.GetValue(iter, MODEL_NAME_COLUMN_ID) == serverRole)
                            {
                                this.tvServerRoles.Selection.SelectIter(iter);
                                this.tvServerRoles.ScrollToCell(this.storeServerRoles.GetPath(iter), null, true, 0f, 0f);
                                break;
                            }
                        }
                        while (this.storeServerRoles.IterNext(ref iter));
                    }
                }
                while (this.storeServerRoles.IterNext(ref parentIter));
            }
        }

        private void OnToggleActive(object sender, ToggledArgs args)
        {
            this.ModifyServerRoles(this.GetServerRoleFromTreeView(args.Path));
        }
        /// <summary>
        /// Flips the checkbox of the row whose name matches, then toggles the name in
        /// selectedServerFeatureRoles so the list keeps mirroring the checkboxes. The break leaves
        /// only the inner loop, so the remaining groups are still searched.
        /// </summary>
        private void ModifyServerRoles(string serverRole)
        {
            if (this.storeServerRoles.GetIterFirst(out var parentIter))
            {
                do
                {
                    if (this.storeServerRoles.IterChildren(out TreeIter iter, parentIter))
                    {
                        do
                        {
                            if ((string)this.storeServerRoles.GetValue(iter, MODEL_NAME_COLUMN_ID) == serverRole)
                            {
                                bool state = (bool)this.storeServerRoles.GetValue(iter, MODEL_ACTIVE_COLUMN_ID);

                                this.storeServerRoles.SetValue(iter, MODEL_ACTIVE_COLUMN_ID, !state);
                                break;
                            }
                        }
                        while (this.storeServerRoles.IterNext(ref iter));
                    }
                }
                while (this.storeServerRoles.IterNext(ref parentIter));
            }

            if (this.selectedServerFeatureRoles.Contains(serverRole))
            {
                this.selectedServerFeatureRoles.Remove(serverRole);
            }
            else
            {
                this.selectedServerFeatureRoles.Add(serverRole);
            }
        }

        /// <summary>
        /// Matches on the path string, e.g. "1:2" for the third role under the second group. Group
        /// rows are never compared, so a path that points at a group returns null.
        /// </summary>
        private string GetServerRoleFromTreeView(string path)
        {
            if (this.storeServerRoles.GetIterFirst(out var parentIter))
            {
                do
                {
                    if (this.storeServerRoles.IterChildren(out TreeIter iter, parentIter))
                    {
                        do
                        {
                            if (this.storeServerRoles.GetPath(iter).ToString() == path)
                            {
                                return (string)this.storeServerRoles.GetValue(iter, MODEL_NAME_COLUMN_ID);
                            }
                        }
                        while (this.storeServerRoles.IterNext(ref iter));
                    }
                }
                while (this.storeServerRoles.IterNext(ref parentIter));
            }

            return null;
        }

        /// <summary>
        /// Returns the custom flag of the first role row with this name, or false when no row
        /// matches.
        /// </summary>
        private bool IsCustom(string serverRole)
        {
            if (this.storeServerRoles.GetIterFirst(out var parentIter))
            {
                do
                {
                    if (this.storeServerRoles.IterChildren(out TreeIter iter, parentIter))
                    {
                        do
                        {
                            if ((string)this.storeServerRoles.GetValue(iter, MODEL_NAME_COLUMN_ID) == serverRole)
                            {
                                return (bool)this.storeServerRoles.GetValue(iter, MODEL_IS_CUSTOM_COLUMN_ID);
                            }
                        }
                        while (this.storeServerRoles.IterNext(ref iter));
                    }
                }
                while (this.storeServerRoles.IterNext(ref parentIter));
            }

            return false;
        }

        /// <summary>
        /// Blank text is ignored. A name already in the tree, checked by exact case-sensitive
        /// match, shows a message instead of adding a duplicate row. A new custom role is added
        /// checked, and the Custom group is created first if it does not exist yet.
        /// </summary>
        private void OnAddCustomRoles(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(this.txtCustomRole.Text))
            {
                return;
            }

            if (this.availableServerFeatureRoles.Contains(this.txtCustomRole.Text))
            {
                UIManager.ShowMessage(MsgResources.ThisCustomRoleAlreadyExists);
                return;
            }

            if (!this.hasCustom)
            {
                this.customIter = this.AddNode(UIResources.lblCustom);
                this.hasCustom = true;
            }

            this.AddToList(this.txtCustomRole.Text, true, true, this.customIter);
            this.tvServerRoles.ExpandAll();
            this.SelectRole(this.txtCustomRole.Text);
            // Clearing the entry and then refreshing the control states leaves the add button
            // disabled until new text is typed.
            this.txtCustomRole.Text = string.Empty;
            this.SetControlStates();
        }

        private void OnCustomRoleTextChanged(object sender, EventArgs args)
        {
            this.SetControlStates();
        }

        /// <summary>
        /// The add button is enabled only while the entry holds text.
        /// </summary>
        private void SetControlStates()
        {
            this.butAddCustomRoles.Sensitive = !string.IsNullOrEmpty(this.txtCustomRole.Text);
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
        }
    }
}
