/*
 * Lets the user pick a network adapter and name it either by its interface name or by its
 * description. Adapters are read from the system into storeAdapters, and each row keeps its
 * NetworkInterface object. The combo box chooses which of the two texts the first column shows and
 * AdapterName returns. The constructor preselects the row matching the given name, and Refresh
 * reloads the list while keeping the current selection. OK works only with an adapter selected.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class SelectNetworkAdapterWindow : BaseModalDialog
	{
		/// <summary>
		/// Adapter store columns: displayed text, interface type text, and the NetworkInterface
		/// itself.
		/// </summary>
		private const int STORE_DISPLAYED_NAME = 0;
		private const int STORE_ADAPTER_TYPE = 1;
		private const int STORE_ADAPTER_VALUE = 2;

		/// <summary>
		/// Combo store columns: the localized label and the NetworkAdapterDisplayName value.
		/// </summary>
		private const int COMBOBOX_COLUMN_NAME = 0;
		private const int COMBOBOX_COLUMN_VALUE = 1;
		
		[Builder.Object] private readonly ComboBox cbDataType;
		[Builder.Object] private readonly ListStore storeDataType;
		[Builder.Object] private readonly TreeView tvAdapters;
		[Builder.Object] private readonly ListStore storeAdapters;
		[Builder.Object] private readonly Button butOk;

		public SelectNetworkAdapterWindow(string adapterName = "") : this(adapterName, BuilderHelper.CreateBuilder()) { }

		private SelectNetworkAdapterWindow(string adapterName, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			LoadNetworkInterfaces();
			// Matches case-insensitively, first against Name and then against Description. The
			// first match selects the row and stops the walk. A match on Description also switches
			// the display mode, so AdapterName returns the same kind of text it was given. With
			// the default empty adapterName, no row normally matches.
			storeAdapters.Foreach((model, path, iter) =>
			{
				if (!(model.GetValue(iter, STORE_ADAPTER_VALUE) is NetworkInterface networkInterface))
					return false;

				if (string.Equals(networkInterface.Name, adapterName, StringComparison.InvariantCultureIgnoreCase))
				{
					tvAdapters.Selection.SelectIter(iter);
					return true;
				}
				
				if (string.Equals(networkInterface.Description, adapterName, StringComparison.InvariantCultureIgnoreCase))
				{
					tvAdapters.Selection.SelectIter(iter);
					CurrentDataType = NetworkAdapterDisplayName.Description;
					return true;
				}

				return false;
			});
			
			// The predicate is true only for NetworkAdapterDisplayName.Name.
			EnumHelper.PopulateLocalized<NetworkAdapterDisplayName>(cbDataType, value => value == NetworkAdapterDisplayName.Name);
		}

		public string AdapterName
		{
			get
			{
				var adapter = CurrentAdapter;
				if (adapter == null)
					return null;

				// For a selected adapter named "eth0", this returns "eth0" in Name mode and its
				// description text in Description mode. With no row selected it returns null.
				return CurrentDataType == NetworkAdapterDisplayName.Name ? adapter.Name : adapter.Description;
			}
		}

		private NetworkInterface CurrentAdapter
		{
			get
			{
				if (!tvAdapters.Selection.GetSelected(out TreeIter iter))
					return null;
					
				return storeAdapters.GetValue(iter, STORE_ADAPTER_VALUE) as NetworkInterface;
			}
		}

		private NetworkAdapterDisplayName CurrentDataType
		{
			get
			{
				// With no active combo entry, the mode defaults to Name.
				if (!cbDataType.GetActiveIter(out TreeIter iter))
					return NetworkAdapterDisplayName.Name;

				return (NetworkAdapterDisplayName)storeDataType.GetValue(iter, COMBOBOX_COLUMN_VALUE);
			}
			set
			{
				// Walks the combo store and activates the first row holding the requested value.
				// The walk stops at that row, or at the first row whose value column is not a
				// NetworkAdapterDisplayName.
				storeDataType.Foreach((model, path, iter) =>
				{
					object modelValue = model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
					NetworkAdapterDisplayName comboBoxValue;
					if (modelValue is NetworkAdapterDisplayName)
						comboBoxValue = (NetworkAdapterDisplayName)modelValue;
					else
						return true;

					if (comboBoxValue != value)
						return false;

					cbDataType.SetActiveIter(iter);
					return true;
				});
			}
		}

		private void LoadNetworkInterfaces()
		{
			// The current selection is captured before Clear removes every row, so a refresh can
			// reselect the same adapter afterwards. On the first load nothing is selected yet and
			// this is null.
			string selectedAdapterName = AdapterName;
			
			storeAdapters.Clear();
			bool selected = false;
			
			// Get a list of all network interfaces (usually one per network card, dialup, and VPN connection) 
			NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().OrderBy(t=>t.Name).ToArray();

			// Rows are sorted by interface name, and their displayed text follows the current
			// mode.
			var dataType = CurrentDataType;
			foreach (NetworkInterface networkInterface in networkInterfaces)
			{
				var iter = storeAdapters.AppendValues(dataType == NetworkAdapterDisplayName.Name ? networkInterface.Name : networkInterface.Description, 
					networkInterface.NetworkInterfaceType.ToString(), networkInterface);
					
				// Only the first row matching the old selection by name or by description is
				// reselected.
				if (selected)
					continue;
					
				if (string.Equals(networkInterface.Name, selectedAdapterName, StringComparison.InvariantCultureIgnoreCase) ||
					string.Equals(networkInterface.Description, selectedAdapterName, StringComparison.InvariantCultureIgnoreCase))
				{
					tvAdapters.Selection.SelectIter(iter);
					selected = true;
				}
			}
		}

		private void OnDataTypeChange(object sender, EventArgs args)
		{
			var dataType = CurrentDataType;
			// Only the displayed text is rewritten. The rows and the selection stay, so
			// AdapterName switches to the other text of the same adapter. The walk stops at the
			// first row without a NetworkInterface.
			storeAdapters.Foreach((model, path, iter) =>
			{
				if (!(model.GetValue(iter, STORE_ADAPTER_VALUE) is NetworkInterface networkInterface))
					return true;
					
				model.SetValue(iter, STORE_DISPLAYED_NAME, dataType == NetworkAdapterDisplayName.Name ? networkInterface.Name : networkInterface.Description);
				return false;
			});
		}

		private void OnSelectionChange(object sender, EventArgs args)
		{
			butOk.Sensitive = CurrentAdapter != null;
		}

		private void OnSelectionActivate(object sender, RowActivatedArgs args)
		{
			// Activating a row goes through the OK button, so the same selection check applies.
			butOk.Click();
		}
		
		private void OnRefresh(object sender, EventArgs args)
		{
			LoadNetworkInterfaces();
		}

		private void OnOk(object sender, EventArgs args)
		{
			// Without a selected adapter, OK does nothing and the dialog stays open.
			if (CurrentAdapter == null)
				return;
			
			Respond(ResponseType.Ok);
			Hide();
		}
	}
}
