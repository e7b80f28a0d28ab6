/*
 * Lists the users who can hold a license and lets the editor assign or unassign them within the
 * license's seats. The constructor loads users from the security manager, sorted by name, into
 * storeUsers, whose last column holds the entity itself, and records each user's starting
 * membership. Assign all, assign missing, clear all and row toggles change IsMember on the entity
 * and on the checkbox column together, then UpdateCounts refreshes the labels. ModifiedUsers
 * compares current membership with the recorded values, and ValidateData checks the serial against
 * the other licenses in the data source settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Management
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public class LicenseAssignUserSettingsView : Grid
	{
		/// <summary>
		/// Column indexes must match the order of AppendValues in the constructor: 4 is the
		/// assigned checkbox, 5 the entity.
		/// </summary>
		private const int MODEL_ASSIGNED_COLUMN_ID = 4;
		private const int MODEL_ITEM_COLUMN_ID = 5;

		[Builder.Object] private readonly Label lblAvailable;
		[Builder.Object] private readonly Label lblAssigned;
		[Builder.Object] private readonly Button butAssignAll;
		[Builder.Object] private readonly Button butAssignMissing;
		[Builder.Object] private readonly Button butClearAll;
		[Builder.Object] private readonly TreeView tvUsersList;
		[Builder.Object] private readonly ListStore storeUsers;
		private readonly DataSourceLicense license;
		/// <summary>
		/// Each user's IsMember at load time, keyed by user id; Dictionary.Add throws if the
		/// manager returns the same user id twice.
		/// </summary>
		private readonly Dictionary<Guid, bool> cleanUsersIsMemberValues = new Dictionary<Guid, bool>();

		public LicenseAssignUserSettingsView(DataSourceLicense license, ISecurityManager manager, LicenseEditMethod licenseEditMethod = default(LicenseEditMethod)) : this(license, manager, BuilderHelper.CreateBuilder(), licenseEditMethod)
		{
		}

		private LicenseAssignUserSettingsView(DataSourceLicense license, ISecurityManager manager, Builder builder, LicenseEditMethod licenseEditMethod = default(LicenseEditMethod)) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.license = license;

			foreach (var userItem in manager.GetLicenseUsers(this.license.Serial).OrderBy(e => e.Name))
			{
				cleanUsersIsMemberValues.Add(userItem.UserId, userItem.IsMember);
				// Columns: name, description, admin icon (null for non-administrators), has an
				// active license for the same product, assigned flag, and the entity.
				this.storeUsers.AppendValues(
					userItem.Name,
					userItem.Description,
					userItem.IsAdministrator ? Daldevel.RemoteDesktopManager.Services.Extensions.ToPixbuf(ImageResources.StatusSuccessSmall) : null,
					userItem.HasActiveLicenseForSameProduct,
					userItem.IsMember,
					userItem);
			}

			this.UpdateCounts();
		}

		public Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity[] ModifiedUsers
		{
			get
			{
				var result = new List<Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity>();
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

					// Only users whose membership differs from the load-time value are returned,
					// so toggling a user on and back off reports nothing.
					if (this.cleanUsersIsMemberValues.TryGetValue(item.UserId, out bool oldIsMemberValue) &&
						item.IsMember != oldIsMemberValue)
					{
						result.Add(item);
					}

					// Returning false makes Foreach continue to the next row.
					return false;
				});

				return result.ToArray();
			}
		}

		private int RemainingAssignCount
		{
			get
			{
				int memberCount = 0;
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					if (((Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID)).IsMember)
					{
						memberCount++;
					}

					return false;
				});

				// Example: Count 10 with 4 members gives 6; it goes negative if more users are
				// members than Count.
				return this.license.Count - memberCount;
			}
		}

		public bool ValidateData(string serial, bool isNew)
		{
			// On a development computer this returns true even when validation fails, though the
			// check still runs and may show its message.
			return ValidateLicense(new DataSourceLicense(serial), isNew, ValidationLicenseAction.Prompt) || SystemService.IsDevelopmentComputer;
		}

		private void ProcessErrorMessage(ValidationLicenseAction action, string error)
		{
			// The Label action shows nothing.
			if (action == ValidationLicenseAction.Prompt)
			{
				UIManager.ShowValidationMessage(error);
			}
		}

		#region User Tabs

		private void UpdateCounts()
		{
			int count = 0;
			this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					if (((Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID)).IsMember)
					{
						count++;
					}

					return false;
				});

			this.lblAssigned.Text = string.Format("{0}: {1}", UIResources.gbAssigned, count);
			// For an unlimited license the description is shown instead of a number; otherwise,
			// e.g. Count 10 and 4 assigned shows 6.
			this.lblAvailable.Text = $"{UIResources.lblAvailable}: {(this.license.IsInfinit ? this.license.LicenseDescription : $"{this.license.Count - count}")}";
		}

		#endregion

		#region Methods

		private enum ValidationLicenseAction
		{
			Prompt,
			Label
		}

		/// <summary> Validate the specified license
		/// </summary>
		/// <param name="dataSourceLicense">License info to validate</param>
		/// <param name="isNew">Flag to indicate whether the serial is different from the initial serial </param>
		/// <param name="action">The ui action if the validation fails</param>
		private bool ValidateLicense(DataSourceLicense dataSourceLicense, bool isNew, ValidationLicenseAction action = ValidationLicenseAction.Prompt)
		{
			// Rows with no serial get the new serial before the duplicate check, so they keep it
			// even when the check fails.
			if (isNew)
			{
				storeUsers.Foreach(
					(model, path, iter) =>
					{
						var item = (LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
						if (string.IsNullOrEmpty(item.Serial))
						{
							item.Serial = dataSourceLicense.Serial;
						}

						return false;
					});
			}

			// A duplicate is another license in the data source settings with the same serial but
			// a different ID.
			if (ConnectionManager.DataSourceSettings.Licenses.Any(l => l.Serial == dataSourceLicense.Serial && l.ID != this.license.ID))
			{
				this.ProcessErrorMessage(action, MsgResources.LicenseAlreadyExists);
				return false;
			}


			return true;
		}

		/// <summary>
		/// OnAssignAll
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnAssignAll(object sender, EventArgs args)
		{
			// Computed once before the loop; the loop below spends it.
			var count = this.RemainingAssignCount;

			if (this.license.IsInfinit)
			{
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
					item.IsMember = true;
					model.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);

					return false;
				});
			}
			else
			{
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
					if (!item.IsMember)
					{
						// Post-decrement hands out seats in store order: with 2 left and three
						// unassigned rows, the first two get true (2>0, 1>0) and the third false
						// (0>0).
						item.IsMember = count-- > 0;
						model.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);
					}

					return false;
				});
			}
			this.UpdateCounts();
		}

		/// <summary>
		/// OnAssignMissing
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnAssignMissing(object sender, EventArgs args)
		{
			var count = this.RemainingAssignCount;

			if (this.license.IsInfinit)
			{
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
					// Users who already hold an active license for the same product are skipped.
					if (!item.IsMember && !item.HasActiveLicenseForSameProduct)
					{
						item.IsMember = true;
						model.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);
					}

					return false;
				});
			}
			else
			{
				this.storeUsers.Foreach(
					(model, path, iter) =>
				{
					var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
					if (!item.IsMember && !item.HasActiveLicenseForSameProduct)
					{
						item.IsMember = count-- > 0;
						model.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);
					}

					return false;
				});
			}
			this.UpdateCounts();
		}

		/// <summary>
		/// OnClearAll
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnClearAll(object sender, EventArgs args)
		{
			this.storeUsers.Foreach(
				(model, path, iter) =>
			{
				var item = (Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
				item.IsMember = false;
				model.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);

				return false;
			});
			this.UpdateCounts();
		}

		/// <summary>
		/// OnToggleAssign
		/// </summary>
		/// <param name="sender">Object that rises the event</param>
		/// <param name="args">Arguments</param>
		private void OnToggleAssign(object sender, ToggledArgs args)
		{
			if (!this.storeUsers.GetIterFromString(out TreeIter iter, args.Path))
			{
				return;
			}

			if (!(this.storeUsers.GetValue(iter, MODEL_ITEM_COLUMN_ID) is Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity item))
			{
				return;
			}

			// Counts members before the toggle so the seat limit can be checked.
			int memberCount = 0;
			this.storeUsers.Foreach(
				(model, path, subIter) =>
				{
					if (((Daldevel.RemoteDesktopManager.Business.Entities.LicenseAssignmentEntity)model.GetValue(subIter, MODEL_ITEM_COLUMN_ID)).IsMember)
					{
						memberCount++;
					}

					return false;
				});

			// Manage available skus
			if (!item.IsMember && !this.license.IsInfinit)
			{
				if (this.license.MaximumUsers <= memberCount)
				{
					return;
				}
			}

			item.IsMember = !item.IsMember;
			this.storeUsers.SetValue(iter, MODEL_ASSIGNED_COLUMN_ID, item.IsMember);

			this.UpdateCounts();
		}

		#endregion
	}
}
