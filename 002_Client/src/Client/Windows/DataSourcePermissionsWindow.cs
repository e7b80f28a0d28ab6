/*
 * Shows the permission settings of one data source as five pages in a GTK Stack, one
 * DataSourcePermissionsView per category key, each bound to the same data source and
 * SecurityManager.DefaultManager. OK asks every page to save and closes only if all succeed. The
 * batch grant path opens a second dialog and collects rights and roles from it. It then looks up
 * the matching editor across all pages and applies the roles there.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Properties;
using Client.Views.Connections;
using Client.Views.DataSourcesPermissions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
	public class DataSourcePermissionsWindow: BaseModalDialog
	{
		/// <summary>
		/// Each key is used twice per page: as the category passed to the view and as the stack
		/// child name.
		/// </summary>
		private const string ENTRIES = "entries";
		private const string MISCELLANEOUS = "miscellaneous";
		private const string TOOLS = "tools";
		private const string TEMPLATES = "templates";
		private const string MANAGEMENT = "management";

		private BaseConnectionDataSource dataSource;

		public DataSourcePermissionsWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder())
		{
		}

		private DataSourcePermissionsWindow(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("SystemPermissionsDialog"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, ENTRIES), ENTRIES, UIResources.gbEntries);
			this.stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, MISCELLANEOUS), MISCELLANEOUS, UIResources.gbMiscellaneous);
			this.stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, TOOLS), TOOLS, UIResources.gbTools);
			this.stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, TEMPLATES), TEMPLATES, UIResources.gbTemplates);
			this.stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, MANAGEMENT), MANAGEMENT, UIResources.gbManagement);
		}

		protected void OnOk(object sender, EventArgs args)
		{
			foreach (var control in this.stack.Children)
			{
				var page = control as ISettingPage;
				// A child that is not an ISettingPage gives null here, which stops the loop and
				// leaves the dialog open just as a false Save does; pages earlier in the stack
				// have already had Save called by then.
				if (page?.Save() != true)
				{
					return;
				}
			}

			Respond(ResponseType.Ok);
			Hide();
		}

		private void ApplyBatchPermissionEdit(BatchPermissionEdit batch)
		{
			// A cancelled batch dialog leaves both arrays null, so nothing is applied; an empty
			// rights or roles list is treated the same way.
			if (batch == null || batch.Rights.IsNullOrEmpty() || batch.Roles.IsNullOrEmpty())
			{
				return;
			}
			
			foreach (SecurityRoleDataSourceRight right in batch.Rights)
			{
				PermissionsDataSourceEditorView ctrl = FindPermissionEditor(right);
				// Rights with no editor on any page are skipped.
				ctrl?.BatchEdit(batch.Roles);
			}
		}

		private PermissionsDataSourceEditorView FindPermissionEditor(SecurityRoleDataSourceRight right)
		{
			// Pages are searched in stack order and the first editor found wins.
			foreach (var control in this.stack.Children)
			{
				if (control is DataSourcePermissionsView view)
				{
					PermissionsDataSourceEditorView ctrl = view.FindPermissionEditor(right);
					if (ctrl != null) return ctrl;
				}
			}

			return null;
		}

		private void OnBatchGrantPermission(object sender, EventArgs args)
		{
			var batch = new BatchPermissionEdit();

			var win = new BatchGrantDataSourcePermissionWindow(SecurityManager.DefaultManager, null);
			try
			{
				if (win.Run() == (int)ResponseType.Ok)
				{
					batch.Rights = win.Rights;
					batch.Roles = win.Roles;
				}
			}
			finally
			{
				// The child dialog is destroyed even when Run throws, and before the edit is
				// applied to this window.
				win.Destroy();
			}

			ApplyBatchPermissionEdit(batch);
		}

		private class BatchPermissionEdit
		{
			public SecurityRoleDataSourceRight[] Rights { get; set; }
			public string[] Roles { get; set; }
		}

#pragma warning disable 649
		[Builder.Object] private readonly Stack stack;
#pragma warning restore 649
	}
}
