/*
 * An editable row that holds one equivalent URL and how it is compared, used as a settings page.
 * The constructor copies the item's values into the entry and the combo, and Save writes them back
 * only when a compare type is selected.
 */
using Client.Helpers;
using System;
using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
	public class EquivalentUrlSettingsItem : FlowBoxChild, ISettingPage
	{
		[Builder.Object] private readonly Entry txtWebsite;
		[Builder.Object] private readonly ComboBox cbCompareType;
		[Builder.Object] private readonly ListStore storeCompareType;

		public EquivalentUrlSettingsItem() :
			this(new EquivalentUrlItem(), BuilderHelper.CreateBuilder())
		{
		}

		public EquivalentUrlSettingsItem(EquivalentUrlItem equivalentUrlItem) :
			this(equivalentUrlItem, BuilderHelper.CreateBuilder())
		{
		}

		private EquivalentUrlSettingsItem(EquivalentUrlItem equivalentUrlItem, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			EquivalentUrlItem = equivalentUrlItem;
			
			txtWebsite.Text = equivalentUrlItem.Url;
			// Fills the combo with the localized enum values and preselects the one equal to the
			// item's current CompareType.
			cbCompareType.PopulateLocalized<BrowserExtensionLinkerCompareType>(value => value == equivalentUrlItem.CompareType);
		}

		public EquivalentUrlItem EquivalentUrlItem { get; }

		public bool Save()
		{
			// With no active combo entry, nothing is written (not even the URL) and false is
			// returned.
			if (!cbCompareType.GetActiveIter(out TreeIter iter))
			{
				return false;
			}

			EquivalentUrlItem.Url         = txtWebsite.Text;
			// Column 1 of the store holds the enum value behind each localized label.
			EquivalentUrlItem.CompareType = (BrowserExtensionLinkerCompareType) storeCompareType.GetValue(iter, 1);

			return true;
		}

		private void OnDelete(object sender, EventArgs args)
		{
			// This handler is connected by Autoconnect and removes the row only when its parent is
			// a FlowBox.
			if (Parent is FlowBox flowBox)
			{
				flowBox.Remove(this);
			}
		}
	}
}
