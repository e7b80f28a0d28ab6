/*
 * Lists security groups from the security manager and lets the user search, add, edit, delete and
 * assign users to them. Groups are kept both in groupInfosList and in storeSecurityGroups, whose
 * rows carry icon, name, description, the entity and a visibility flag. The tree view shows the
 * store through a filter on that flag, then a sort by name. After a change, RefreshSecurityGroups
 * can reset the connection cache, reloads both lists from the manager, reselects the earlier group
 * by name and reapplies the search. Edit, assign and delete act on the row selected in the sorted
 * view.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Windows.Management;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Pango;

namespace Client.Views.Management
{
	public class SecurityGroupsView : Grid
	{
		/// <summary>
		/// Indexes match AppendValues in AddToList: 0 icon, 1 name, 2 description, 3 entity, 4
		/// visible flag.
		/// </summary>
		private const int MODEL_NAME_COLUMN_ID = 1;
		private const int MODEL_ITEM_COLUMN_ID = 3;
		private const int MODEL_VISIBLE_COLUMN_ID = 4;

		[Builder.Object] private readonly Entry txtSearch;
		[Builder.Object] private readonly Button butEditSecurityGroup;
		[Builder.Object] private readonly Button butAssignUserAccess;
		[Builder.Object] private readonly Button butDeleteSecurityGroup;
		[Builder.Object] private readonly TreeView tvSecurityGroupList;
		[Builder.Object] private readonly TreeModelFilter filteredModel;
		[Builder.Object] private readonly ListStore storeSecurityGroups;
		[Builder.Object] private readonly CellRendererText cellDescription;
		private readonly TreeModelSort sortedModel;
		private readonly SortableBindingList<GroupInfoEntity> groupInfosList = new SortableBindingList<GroupInfoEntity>();
		private readonly ISecurityManager manager;

		public SecurityGroupsView(ISecurityManager manager) : this(manager, BuilderHelper.CreateBuilder())
		{
		}

		private SecurityGroupsView(ISecurityManager manager, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.manager = manager;

			this.cellDescription.Ellipsize = EllipsizeMode.End;
			this.FillLists(this.groupInfosList);

			// The builder's model, when it is a filter, hides rows whose visible column is false.
			if (this.tvSecurityGroupList.Model is TreeModelFilter)
			{
				((TreeModelFilter)this.tvSecurityGroupList.Model).VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
			}

			// The view shows the sorted wrapper over the filter, so iterators taken from the
			// view's model are in name order and only cover visible rows.
			this.sortedModel = new TreeModelSort(this.filteredModel);
			this.tvSecurityGroupList.Model = this.sortedModel;
			this.sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

			// ToArray copies the list first, because LoadList clears groupInfosList before adding
			// the items back.
			this.LoadList(this.groupInfosList.ToArray());
			this.SelectFirstGroupInfo();
		}

		#region Internal Methods

		private bool IsGroupInfoSelected()
		{
			return this.tvSecurityGroupList.Selection.GetSelected(out _);
		}

		private void AddToList(GroupInfoEntity item)
		{
			this.groupInfosList.Add(item);
			this.storeSecurityGroups.AppendValues(
				item.SmallImage.ToPixbuf(),
				item.Name,
				item.Description,
				item,
				true);
		}

		private void LoadList(GroupInfoEntity[] groupInfoListItems)
		{
			if (this.groupInfosList == null)
			{
				return;
			}

			this.storeSecurityGroups.Clear();
			this.groupInfosList.Clear();

			// A null array leaves both lists empty.
			if (groupInfoListItems != null)
			{
				groupInfoListItems.ForEach(this.AddToList);
			}
		}

		private void FillLists(SortableBindingList<GroupInfoEntity> source)
		{
			GroupInfoEntity[] groupInfoArray = this.manager.GetAllGroupInfos();
			if (groupInfoArray == null)
			{
				// A null answer from the manager is treated as no groups.
				groupInfoArray = new GroupInfoEntity[0];
			}

			foreach (var groupInfo in groupInfoArray)
			{
				source.Add(groupInfo);
			}
		}

		private void FilterGroupInfos()
		{
			this.storeSecurityGroups.Foreach(
				(model, path, iter) =>
			{
				// An empty search makes every row visible.
				if (string.IsNullOrEmpty(this.txtSearch.Text))
				{
					model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
				}
				else
				{
					var sg = (GroupInfoEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
					// Case-insensitive substring match on name or description; e.g. "adm" matches
					// "Administrators".
					bool isMatch = sg.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
						sg.Description.ToUpper().Contains(this.txtSearch.Text.ToUpper());
					model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isMatch);
				}

				return false;
			});

			// If the search hid the selected row, the first visible row is selected instead.
			if (!this.IsGroupInfoSelected())
			{
				this.SelectFirstGroupInfo();
			}
		}

		private void SelectGroupInfo(string groupName)
		{
			if (groupName == null)
			{
				return;
			}

			// Walks the rows shown in the view and selects the first whose name is exactly equal.
			if (this.tvSecurityGroupList.Model.GetIterFirst(out TreeIter iter))
			{
				do
				{
					if ((string)this.tvSecurityGroupList.Model.GetValue(iter, MODEL_NAME_COLUMN_ID) == groupName)
					{
						this.tvSecurityGroupList.Selection.SelectIter(iter);
						this.tvSecurityGroupList.ScrollToCell(this.tvSecurityGroupList.Model.GetPath(iter), null, true, 0f, 0f);
						break;
					}
				}
				while (this.tvSecurityGroupList.Model.IterNext(ref iter));
			}

			// Reapplies the search afterwards, which moves the selection to the first visible row
			// if the chosen group is hidden.
			this.FilterGroupInfos();
		}

		private void SelectFirstGroupInfo()
		{
			if (this.tvSecurityGroupList.Model.GetIterFirst(out TreeIter iter))
			{
				this.tvSecurityGroupList.Selection.SelectIter(iter);
			}
		}

		private bool ProcessSaveGroup(GroupInfoEntity groupInfo, SaveDataRowResult saveDataRowResult)
		{
			// Failed shows an error and returns false; Inserted and Updated are logged; any other
			// result returns true with no log entry.
			switch (saveDataRowResult)
			{
				case SaveDataRowResult.Failed:
				{
					UIManager.ShowErrorMessage(MsgResources.UnableToSaveGroup);
					return false;
				}
				case SaveDataRowResult.Inserted:
				{
					this.manager.LogGroupAdded(groupInfo);
					break;
				}
				case SaveDataRowResult.Updated:
				{
					this.manager.LogGroupEdited(groupInfo);
					break;
				}
			}

			return true;
		}

		private void AssignUserGroupInfo(GroupInfoEntity groupInfo)
		{
			if (groupInfo == null)
			{
				return;
			}
			var dialog = new SecurityGroupInfoAssignWindow(this.manager, groupInfo);

			// The refresh and Destroy run even if Run throws.
			try
			{
				dialog.Run();
			}
			finally
			{
				this.RefreshSecurityGroups(true);
				dialog.Destroy();
			}
		}

		private void EditOrAddGroupInfo(GroupInfoEntity groupInfo)
		{
			if (groupInfo == null)
			{
				return;
			}

			var dialog = new SecurityGroupInfoWindow(this.manager, groupInfo);
			// On any response but Ok the dialog is destroyed and nothing is saved.
			if (dialog.Run() != (int)ResponseType.Ok)
			{
				dialog.Destroy();
				return;
			}
			dialog.Destroy();

			var saveResult = this.manager.SaveGroupInfo(groupInfo);

			// When the save succeeded and the group is not yet in the list, as with a new group
			// from OnAdd, it is selected and the assign dialog opens right away.
			if (this.ProcessSaveGroup(groupInfo, saveResult) && !this.groupInfosList.Contains(groupInfo))
			{
				this.groupInfosList.Add(groupInfo);
				this.RefreshSecurityGroups(true);
				this.SelectGroupInfo(groupInfo.Name);

				this.AssignUserGroupInfo(groupInfo);
			}

			// Runs after every save attempt, including a failed one.
			this.RefreshSecurityGroups(true);
		}

		private void DeleteGroupInfo(GroupInfoEntity groupInfo)
		{
			if (groupInfo == null)
			{
				return;
			}

			var answer = UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.DoYouReallyWantToDeleteTheGroupX, groupInfo.Name));
			if (answer != System.Windows.Forms.DialogResult.Yes)
			{
				return;
			}

			// The entry is removed and the view refreshed whatever the result; only the log entry
			// depends on the delete succeeding.
			if (this.manager.DeleteGroupInfo(StringUtils.ToGuid(groupInfo.ID)))
			{
				this.manager.LogGroupDeleted(groupInfo);
			}

			this.groupInfosList.Remove(groupInfo);
			this.RefreshSecurityGroups(true);
			this.SelectFirstGroupInfo();
		}

		/// <summary>
		/// useCache matters only when forceRefresh is false; then the lists are kept and only the
		/// selection is restored.
		/// </summary>
		private void RefreshSecurityGroups(bool forceRefresh, bool useCache = false)
		{
			if (forceRefresh)
			{
				ConnectionManager.ResetCache();
			}

			// The selected name is read before reloading, because clearing the store drops the
			// selection.
			var name = GetSelectedGroupInfo()?.Name;
			if (forceRefresh || !useCache || this.groupInfosList == null)
			{
				this.groupInfosList?.Clear();
				this.FillLists(this.groupInfosList);
				this.LoadList(this.groupInfosList?.ToArray());
			}

			this.SelectGroupInfo(name);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// OnAdd
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnAdd(object sender, EventArgs args)
		{
			this.EditOrAddGroupInfo(new GroupInfoEntity());
		}

		/// <summary>
		/// OnEdit
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnEdit(object sender, EventArgs args)
		{
			this.EditOrAddGroupInfo(this.GetSelectedGroupInfo());
		}

		private void OnAssign(object sender, EventArgs args)
		{
			this.AssignUserGroupInfo(this.GetSelectedGroupInfo());
		}

		private void OnDelete(object sender, EventArgs args)
		{
			this.DeleteGroupInfo(this.GetSelectedGroupInfo());
		}

		private void OnRefresh(object sender, EventArgs args)
		{
			// The explicit filter covers the case where nothing was selected, since
			// SelectGroupInfo returns early on a null name.
			this.RefreshSecurityGroups(true);
			this.FilterGroupInfos();
		}

		/// <summary>
		/// OnRowActivated
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnRowActivated(object sender, RowActivatedArgs args)
		{
			this.EditOrAddGroupInfo(this.GetSelectedGroupInfo());
		}

		/// <summary>
		/// OnFilterTextChanged
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnFilterTextChanged(object sender, EventArgs args)
		{
			this.FilterGroupInfos();
		}

		/// <summary>
		/// OnSelectionChanged
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnSelectionChanged(object sender, EventArgs args)
		{
			// Edit, assign and delete are enabled only while a row is selected.
			this.butEditSecurityGroup.Sensitive =
			this.butAssignUserAccess.Sensitive =
			this.butDeleteSecurityGroup.Sensitive = this.IsGroupInfoSelected();
		}
		#endregion

		#region Properties

		private GroupInfoEntity GetSelectedGroupInfo()
		{
			// The model here is the sorted view model; reading the entity column returns the same
			// object stored in storeSecurityGroups.
			if (this.tvSecurityGroupList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
			{
				return (GroupInfoEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
			}

			return null;
		}
		#endregion
	}
}
