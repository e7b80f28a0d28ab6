/*
 * Builds the permissions tab for one connection and writes its choices back when saved. The
 * constructor loads a builder layout and fills the override combo. It then creates one rights
 * editor per SecurityRoleRight in the grouped boxes, and when their frames are shown it fills the
 * security-group combos and the root-only data source editors. Edits stay in the widgets until
 * Save runs each editor in creation order, then copies the selected override and, if its frame is
 * shown, the selected security group onto the connection. A batch-grant dialog applies chosen
 * roles to several rights at once, switching the override to Enabled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;
using ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType;
using GroupConnection = Daldevel.RemoteDesktopManager.Business.GroupConnection;

namespace Client.Views.Connections
{
    /// <summary>
    /// Every rights editor is built in the constructor, whether or not it is visible, so Save and
    /// batch edits also reach hidden rights.
    /// </summary>
    public class ConnectionPermissionsSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Holds editors in creation order, and Save calls them in that order. Each right is added
        /// once, so FindPermissionEditor's first match is the only one.
        /// </summary>
        private readonly List<PermissionsEditorView> permissionEditors = new List<PermissionsEditorView>();

        /// <summary>
        /// Filled only for the root when data source security is supported; otherwise it stays
        /// empty and Save's second loop does nothing.
        /// </summary>
        private readonly List<PermissionsDataSourceEditorView> dataSourcePermissionEditors =
            new List<PermissionsDataSourceEditorView>();

        /// <summary>
        /// Kept row for row in step with securityGroupStore, because AddToGroupInfoList appends to
        /// both.
        /// </summary>
        private readonly SortableBindingList<GroupInfoEntity> groupInfos = new SortableBindingList<GroupInfoEntity>();

        /// <summary>
        /// Kept row for row in step with securityGroupInheritedStore through AddToSecurityInfoList.
        /// </summary>
        private readonly SortableBindingList<SecurityInfo> securityInfos = new SortableBindingList<SecurityInfo>();
		[Builder.Object] private ComboBox cbSecurityGroup;
		[Builder.Object] private ComboBox cbSecurityRole;
		[Builder.Object] private Button butBatchGrantPermission;
		[Builder.Object] private Frame frameRoot;

		[Builder.Object] private Frame frameSecurityGroup;

		[Builder.Object] private Frame frameInheritedPermissions;

		[Builder.Object] private Box generalBox;
		[Builder.Object] private Box securityBox;
		[Builder.Object] private Box attachmentsBox;
		[Builder.Object] private Box handbookBox;
		[Builder.Object] private Box moreBox;
		[Builder.Object] private Box rootBox;
		[Builder.Object] private Notebook notebookRole;
		[Builder.Object] private ListStore securityRoleStore;
		[Builder.Object] private ListStore securityGroupStore;
		[Builder.Object] private ListStore securityGroupInheritedStore;

		private readonly Connection connection;

		private readonly bool isRoot;

		private readonly bool isGroup;

		private readonly ConnectionType connectionType;


		public ConnectionPermissionsSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// Autoconnect must run first: it fills the Builder.Object fields that every later line
		/// reads or changes.
		/// </summary>
		private ConnectionPermissionsSettingsView(Connection connection, Builder builder) :
			base(builder.GetRawOwnedObject("MainWidget"))
		{

			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;
			this.connectionType = this.connection.ConnectionType;
			this.isRoot = (this.connection.ConnectionType == ConnectionType.Root);
			this.isGroup = (this.connection.ConnectionType == ConnectionType.Group);

			// Must come before the notebook visibility check, since GetCurrentOverride reads the
			// combo row that LoadSettings selects.
			LoadSettings(connection);
			bool canEdit = SecurityRoleManager.CanEditSecurity(connection);
			// A connection with an empty CreatedBy counts as isEntry. The Reveal editor below then
			// stays editable without admin or reveal rights.
			bool isEntry = string.IsNullOrEmpty(connection.CreatedBy);
			bool supportsReveal = (this.connection != null &&
			                       (this.connection.DataEntry.HasType(DataEntryConnectionType.PasswordVault) ||
			                        this.connection.DataEntry.HasType(DataEntryConnectionType.CreditCard) || this.connection.DataEntry.HasType(DataEntryConnectionType.IdentityCard)));
			
			// Sets only the starting visibility; after that, OnSecurityRoleChanged decides it from
			// the selected override.
			this.notebookRole.Visible = GetCurrentOverride() != SecurityRoleOverride.None &&
			                            GetCurrentOverride() != SecurityRoleOverride.Disabled;
			cbSecurityRole.Sensitive = canEdit;
			butBatchGrantPermission.Sensitive = canEdit;
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Read);
				permissionEdit.Sensitive = canEdit;
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Connect);
				permissionEdit.Sensitive = canEdit;
				permissionEdit.Visible = isGroup || isRoot;
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Add);
				permissionEdit.Sensitive = canEdit;
				// Entries are added in groups and the root only.
				permissionEdit.Visible = isGroup || isRoot;
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Edit);
				permissionEdit.Sensitive = canEdit;
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Delete);
				permissionEdit.Sensitive = canEdit;
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Reveal);
				// Example: canEdit is true, the user is not an administrator and reveal is not
				// allowed. With CreatedBy empty the editor is sensitive; with CreatedBy set it is
				// locked.
				permissionEdit.Sensitive = canEdit && ((SecurityManager.IsAdministrator || SecurityManager.AllowRevealPassword(connection, false)) || isEntry);
				generalBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
            {
                var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.RevealPasswordInSessionHistory);
                permissionEdit.Sensitive = canEdit;
                // Hidden for snippets and templates. Views show it only when their data entry is a
                // password vault, credit card or identity card. Every other type shows it.
                permissionEdit.Visible = this.connection.ConnectionType != ConnectionType.Snippet &&
                    this.connection.ConnectionType != ConnectionType.Template &&
                    (this.connection.ConnectionType != ConnectionType.View ||
                    supportsReveal);
                generalBox.Add(permissionEdit);
                permissionEditors.Add(permissionEdit);
			}

            {
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.ManagePermissions);
				permissionEdit.Sensitive = canEdit;
				securityBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.ManageDynamicFolder);
				permissionEdit.Sensitive = canEdit;
				securityBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.Move);
				permissionEdit.Sensitive = canEdit;
				securityBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection,
					SecurityRoleRight.AttachmentsAdd);
				permissionEdit.Sensitive = canEdit;
				attachmentsBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection,
					SecurityRoleRight.AttachmentsRemove);
				permissionEdit.Sensitive = canEdit;
				attachmentsBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.HandbookAdd);
				permissionEdit.Sensitive = canEdit;
				handbookBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection,
					SecurityRoleRight.HandbookRemove);
				permissionEdit.Sensitive = canEdit;
				handbookBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.LockSetup);
				permissionEdit.Sensitive = canEdit;
				// LockSetup and PostLockActions exclude the same six connection types.
				permissionEdit.Visible = connectionType != ConnectionType.Credential &&
				                         connectionType != ConnectionType.Document &&
				                         connectionType != ConnectionType.Note &&
				                         connectionType != ConnectionType.QuickConnect &&
				                         connectionType != ConnectionType.Macro &&
				                         connectionType != ConnectionType.Snippet;
				moreBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection, SecurityRoleRight.PostLockActions);
				permissionEdit.Sensitive = canEdit;
				permissionEdit.Visible = connectionType != ConnectionType.Credential &&
				                         connectionType != ConnectionType.Document &&
				                         connectionType != ConnectionType.Note &&
				                         connectionType != ConnectionType.QuickConnect &&
				                         connectionType != ConnectionType.Macro &&
				                         connectionType != ConnectionType.Snippet;
				moreBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}
			{
				var permissionEdit = new PermissionsEditorView(connection,
					SecurityRoleRight.CheckInOutAllowCheckOut);
				permissionEdit.Sensitive = canEdit;
				moreBox.Add(permissionEdit);
				permissionEditors.Add(permissionEdit);
			}

			var hasSecurityGroup = this.connection.SecurityGroup != Guid.Empty;
			// Example: a non-root entry on a data source with security support, legacy security
			// off and SecurityGroup empty gets no frame. Save then leaves its SecurityGroup
			// untouched.
			var showSecurityGroup = !isRoot && ConnectionManager.DataSource.IsSecuritySupported && (ConnectionManager.DataSourceSettings.UseLegacySecurity || hasSecurityGroup);
			frameSecurityGroup.Visible = showSecurityGroup;
			// A private connection shows its security group but the choice cannot be changed.
			cbSecurityGroup.Sensitive = !this.connection.IsPrivate;

			if (frameSecurityGroup.Visible)
			{
				// LoadLists is given array copies because it clears these same two lists before
				// re-adding every item to them and to the stores. Passing the lists themselves
				// would empty them before they were read.
				FillLists(securityInfos, groupInfos);
				LoadLists(securityInfos.ToArray(), groupInfos.ToArray());
				SetGroupInfoValue();
			}

			// Root-only data source rights; Security is checked for null before IsSupported is
			// read.
			frameRoot.Visible = isRoot && ConnectionManager.DataSource.Security != null && ConnectionManager.DataSource.Security.IsSupported;
			if (frameRoot.Visible)
			{
				{
					var permissionEdit = new PermissionsDataSourceEditorView(connection,
						SecurityRoleDataSourceRight.RolesEdit);
					rootBox.Add(permissionEdit);
					dataSourcePermissionEditors.Add(permissionEdit);
				}
				{
					var permissionEdit = new PermissionsDataSourceEditorView(connection,
						SecurityRoleDataSourceRight.RolesDelete);
					rootBox.Add(permissionEdit);
					dataSourcePermissionEditors.Add(permissionEdit);
				}
			}
		}

		/// <summary>
		/// Returns false at the first editor that fails. Editors before it have already saved,
		/// while the override and security group are left unwritten.
		/// </summary>
		public override bool Save()
		{
			foreach (var editor in permissionEditors)
			{
				if (!editor.Save())
					return false;
			}
			foreach (var editor in dataSourcePermissionEditors)
			{
				if (!editor.Save())
					return false;
			}

			// Read from the combo, so a batch edit that switched it to Enabled is saved here too.
			connection.Security.RoleOverride = GetCurrentOverride();

			// While the frame is hidden the connection keeps the security group it was loaded
			// with.
			if (frameSecurityGroup.Visible)
			{
				connection.SecurityGroup = GetCurrentSecurityGroup();
			}

			return true;
		}

		/// <summary>
		/// Does nothing for a null batch or one with no rights or no roles, so a cancelled dialog
		/// changes neither the override nor any editor.
		/// </summary>
		private void ApplyBatchPermissionEdit(BatchPermissionEdit batch)
		{
			if (batch == null) return;
			if (ArrayUtils.IsNullOrEmpty(batch.Rights) || ArrayUtils.IsNullOrEmpty(batch.Roles))
				return;

			// Security rights dont take effect unless override is enabled
			if (GetCurrentOverride() != SecurityRoleOverride.Enabled)
			{
				// Walks the override store and selects the first row whose column 1 value is
				// Enabled. GetCurrentOverride, and with it Save, then returns Enabled.
				if (this.securityRoleStore.GetIterFirst(out var iterator))
				{
					do
					{
						var roleOverride = (SecurityRoleOverride) this.securityRoleStore.GetValue(iterator, 1);
						if (roleOverride == SecurityRoleOverride.Enabled)
						{
							this.cbSecurityRole.SetActiveIter(iterator);
							break;
						}
					} while (this.securityRoleStore.IterNext(ref iterator));
				}
			}

			// A right with no editor in permissionEditors is skipped without error.
			foreach (var right in batch.Rights)
			{
				var editor = FindPermissionEditor(right);
				if (editor != null)
					editor.BatchEdit(batch.Roles);
			}
		}

		/// <summary>
		/// Selects the combo row whose value equals the connection's current RoleOverride.
		/// </summary>
		private void LoadSettings(Connection connection)
		{
			// The values the entry's rights are checked against, one row each.
			cbSecurityRole.PopulateLocalizedFromList(new[] { SecurityRoleOverride.Inherit, SecurityRoleOverride.Enabled, SecurityRoleOverride.AllUsersAllowed, SecurityRoleOverride.AllUsersProhibited }, value => value == connection.Security.RoleOverride);
			// The root shows the localized enum text for Inherited; other entries show the
			// resource label.
			var text = isRoot ? LocalizationManager.GetEnumText(SecurityRoleOverride.Inherited) : UIResources.lblInherited;
			// Only the first row's display text in column 0 is replaced with the "inherited"
			// label; the stored value in column 1 stays Inherit.
			cbSecurityRole.Model.GetIterFirst(out var iterator);
			cbSecurityRole.Model.SetValue(iterator, 0, text);
		}
		
        /// <summary>
        /// Linear search, returning null when no editor was built for the right.
        /// </summary>
        private PermissionsEditorView FindPermissionEditor(SecurityRoleRight right)
		{
			foreach (var item in permissionEditors)
			{
				if (item.RoleRight == right)
					return item;
			}

			return null;
		}

		/// <summary>
		/// Column 1 of the active row holds the enum value; column 0 holds only the display text.
		/// </summary>
		private SecurityRoleOverride GetCurrentOverride()
		{
			this.cbSecurityRole.GetActiveIter(out var iterator);
			return (SecurityRoleOverride) this.cbSecurityRole.Model.GetValue(iterator, 1);
		}

		/// <summary>
		/// Only the five boxes change sensitivity. An editor locked in the constructor because
		/// canEdit was false stays locked when Enabled unlocks its box, since a GTK child is
		/// insensitive whenever it or its parent is.
		/// </summary>
		private void OnSecurityRoleChanged(object sender, EventArgs args)
		{
			// Inherited and RootDefined show the rights but lock every box, because the values
			// come from elsewhere. Enabled unlocks them; Disabled, None and the all-users values hide the notebook
			// entirely.
			if (GetCurrentOverride() == SecurityRoleOverride.Inherited ||
				 GetCurrentOverride() == SecurityRoleOverride.RootDefined)
			{
				this.notebookRole.Visible = true;

				this.generalBox.Sensitive = false;
				this.securityBox.Sensitive = false;
				this.attachmentsBox.Sensitive = false;
				this.handbookBox.Sensitive = false;
				this.moreBox.Sensitive = false;
			}
			else if (GetCurrentOverride() == SecurityRoleOverride.Enabled)
			{
				this.notebookRole.Visible = true;

				this.generalBox.Sensitive = true;
				this.securityBox.Sensitive = true;
				this.attachmentsBox.Sensitive = true;
				this.handbookBox.Sensitive = true;
				this.moreBox.Sensitive = true;
			}
			else if (GetCurrentOverride() == SecurityRoleOverride.Disabled ||
					 GetCurrentOverride() == SecurityRoleOverride.None ||
					 GetCurrentOverride() == SecurityRoleOverride.AllUsersAllowed ||
					 GetCurrentOverride() == SecurityRoleOverride.AllUsersProhibited)
			{
				this.notebookRole.Visible = false;
			}
		}

		/// <summary>
		/// The store gets GroupName in column 0 and SecurityGroupName in column 1.
		/// </summary>
		private void AddToSecurityInfoList(SecurityInfo item)
		{
			this.securityInfos.Add(item);
			this.securityGroupInheritedStore.AppendValues(item.GroupName, item.SecurityGroupName);
		}

		/// <summary>
		/// Column 0 is the display name and column 1 the group ID, which SetGroupInfoValue and
		/// GetCurrentSecurityGroup read back.
		/// </summary>
		private void AddToGroupInfoList(GroupInfoEntity item)
		{
			this.groupInfos.Add(item);
			this.securityGroupStore.AppendValues(item.Name, item.ID);
		}

		/// <summary>
		/// Rebuilds both stores and both lists from the arrays; a null array leaves that store and
		/// list empty.
		/// </summary>
		private void LoadLists(SecurityInfo[] securityGroupInfoListItems, GroupInfoEntity[] groupInfoListItems)
		{
			if (this.securityInfos == null)
			{
				return;
			}

			this.securityGroupInheritedStore.Clear();
			this.securityInfos.Clear();

			if (securityGroupInfoListItems != null)
			{
				securityGroupInfoListItems.ForEach(AddToSecurityInfoList);
			}

			if (this.groupInfos == null)
			{
				return;
			}

			this.securityGroupStore.Clear();
			this.groupInfos.Clear();

			if (groupInfoListItems != null)
			{
				groupInfoListItems.ForEach(AddToGroupInfoList);
			}
		}

		/// <summary>
		/// Example: groups named B and A become the none row, then A, then B, because the list is
		/// sorted by name before the none row is put at index 0. A null result from
		/// GetSecurityGroupNameDetails adds no inherited rows.
		/// </summary>
		private void FillLists(SortableBindingList<SecurityInfo> sourceSecurityInfos, SortableBindingList<GroupInfoEntity> sourceGroupInfos)
		{
			SecurityInfo[] lSecurityGroupInfoListItems = GetSecurityGroupNameDetails() ?? new SecurityInfo[0];

			foreach (SecurityInfo lItem in lSecurityGroupInfoListItems)
				sourceSecurityInfos.Add(lItem);

			var groupInfosList = GroupInfoManager.GetAllGroupInfos().OrderBy(info => info.Name).ToList();
			// Its Guid.Empty ID matches a connection without a security group in
			// SetGroupInfoValue. Choosing it makes GetCurrentSecurityGroup return Guid.Empty.
			var noneInfo = new GroupInfoEntity {ID = Guid.Empty, Name = "---" + UIResources.lblNone + "---"};
			groupInfosList.Insert(0, noneInfo);

			foreach (GroupInfoEntity lItem in groupInfosList)
				sourceGroupInfos.Add(lItem);
		}

		/// <summary>
		/// Selects the row whose ID equals the connection's SecurityGroup. If no row carries that
		/// ID, the combo's selection is left as it was.
		/// </summary>
		private void SetGroupInfoValue()
		{
			if (this.securityGroupStore.GetIterFirst(out var iterator))
			{
				do
				{
					var securityGroup = (Guid) this.securityGroupStore.GetValue(iterator, 1);
					if (securityGroup == this.connection.SecurityGroup)
					{
						this.cbSecurityGroup.SetActiveIter(iterator);
						return;
					}
				} while (this.securityGroupStore.IterNext(ref iterator));
			}
		}

		/// <summary>
		/// Lists one row for each inherited group with a non-empty security group and
		/// SecurityGroupInherited set. The security group's name is looked up among all group
		/// infos. Returns null only when there is no connection.
		/// </summary>
		private SecurityInfo[] GetSecurityGroupNameDetails()
		{
			if (this.connection == null)
				return null;

			var groupInfos = GroupInfoManager.GetAllGroupInfos();
			var groups = GroupConnectionTypeManager.GetInheritedGroups(this.connection, true);
			
			var securityInfos = new List<SecurityInfo>();

			foreach (var group in groups)
            {
                if (group.SecurityGroup != Guid.Empty && group.SecurityGroupInherited)
                {
                    // The constructor takes the security group name first and the group's text
                    // second, the reverse of the column order the store receives them in.
                    securityInfos.Add(new SecurityInfo(SecurityManager.GetSecurityGroupName(group.SecurityGroup, groupInfos), group.ToString()));
                }
            }

			return securityInfos.ToArray();
		}

		/// <summary>
		/// Reads the group ID from column 1 of the active security group row.
		/// </summary>
		private Guid GetCurrentSecurityGroup()
		{
			this.cbSecurityGroup.GetActiveIter(out var iterator);
			return (Guid) this.cbSecurityGroup.Model.GetValue(iterator, 1);
		}

		/// <summary>
		/// If the dialog is not confirmed with OK, Rights and Roles stay null and
		/// ApplyBatchPermissionEdit returns at once.
		/// </summary>
		private void OnBatchGrantPermission(object sender, EventArgs args)
		{
			var batch = new BatchPermissionEdit();

			var window = new BatchGrantPermissionWindow(SecurityManager.DefaultManager, null);
			try
			{
				if (window.Run() == (int) ResponseType.Ok)
				{
					batch.Rights = window.Rights;
					batch.Roles = window.Roles;
				}
			}
			finally
			{
				// Destroyed in finally, so the window is removed even if Run throws.
				window.Destroy();
			}

			ApplyBatchPermissionEdit(batch);
		}

		/// <summary>
		/// Carries the dialog's chosen rights and role names to ApplyBatchPermissionEdit; both are
		/// null when the dialog was not confirmed.
		/// </summary>
		private class BatchPermissionEdit
		{
			public SecurityRoleRight[] Rights { get; set; }
			public string[] Roles { get; set; }
		}

		/// <summary>
		/// One row of securityGroupInheritedStore: an inherited group's text and the name of its
		/// security group.
		/// </summary>
		private class SecurityInfo
		{
			public SecurityInfo(string securityGroupName, string groupName)
			{
				this.SecurityGroupName = securityGroupName;
				this.GroupName = groupName;
			}

			public string GroupName { get; set; }

			public string SecurityGroupName { get; set; }
		}
	}
}
