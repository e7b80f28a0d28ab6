/*
 * Lets the user pick one value of an enum T as an external client, or a custom command with
 * arguments. The tree lists each localized enum value except those in the ignore list and
 * preselects the initial client. A final Custom row with a null value follows. Selection changes
 * update Client, IsCustom and which custom fields can be edited; OK and Cancel respond and hide
 * the dialog.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectExternalClientWindow<T> : BaseModalDialog where T : Enum
	{
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_CLIENT = 1;

		[Builder.ObjectAttribute]
		private readonly Entry txtArguments;

		[Builder.ObjectAttribute]
		private readonly Entry txtCustom;

		[Builder.ObjectAttribute]
		private readonly TreeView treeView;

		[Builder.ObjectAttribute]
		private readonly TreeStore storeClients;

		[Builder.ObjectAttribute]
		private readonly Button butOk;

		[Builder.ObjectAttribute]
		private readonly Button butRefresh;

		[Builder.ObjectAttribute]
		private readonly Image imgTitle;

		private readonly Connection connection;
		private readonly T[] clientIgnoreList;

		/// <summary>
		/// Changed only when a non-custom row is selected, so after choosing Custom it still holds
		/// the last enum choice.
		/// </summary>
		private T client;

		private bool isCustom;

        public SelectExternalClientWindow(T client, Connection connection, Core.Graphics.IImage image = null, params T[] clientIgnoreList)
            : this(client, connection, BuilderHelper.CreateBuilder(), image, clientIgnoreList)
		{
		}

		private SelectExternalClientWindow(T client, Connection connection, Builder builder, Core.Graphics.IImage image = null, T[] clientIgnoreList = null)
					: base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.client = client;
            this.clientIgnoreList = clientIgnoreList;
            
            if (image != null)
            {
                imgTitle.Pixbuf = image.ToPixbuf();
            }

            InitializeTree();
        }

		public T Client => client;
		
		public bool IsCustom => isCustom;

        public string CustomClient => txtCustom.Text;
        
        public string CustomArguments => txtArguments.Text;
        
        private void InitializeTree()
		{
			// Clearing first lets the refresh button rebuild the list without duplicates.
			storeClients.Clear();

			Helpers.EnumHelper.EachLocalizedValue<T>((T enumObject, string value) =>
			{
				var iter = storeClients.AppendValues(value, enumObject);

				// Preselects the row that matches the current client.
				if (enumObject.Equals(client))
				{
					treeView.Selection.SelectIter(iter);
				}
				
			}, clientIgnoreList);

			// The Custom row stores null in the client column, and the selection handler uses that
			// null to enable the custom fields.
			storeClients.AppendValues(Daldevel.RemoteDesktopManager.Properties.UIResources.lblCustom, null);
		}

		private void OnCancel(object sender, System.EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void OnOk(object sender, System.EventArgs args)
		{
			Respond(ResponseType.Ok);
			Hide();
		}
		
		private void OnButRefresh(object sender, System.EventArgs args)
		{
			InitializeTree();
			treeView.ExpandAll();
		}

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }

		private void OnSelectionChanged(object sender, System.EventArgs args)
		{
			// A deselection changes nothing and leaves the previous state in place.
			if (!treeView.Selection.GetSelected(out var model, out var iter))
			{
				return;
			}
        
			// Custom is detected by comparing the row's displayed name with the localized Custom
			// label.
			isCustom = model.GetValue(iter, MODEL_COLUMN_NAME)
          			.Equals(Daldevel.RemoteDesktopManager.Properties.UIResources.lblCustom);
        
			object value = model.GetValue(iter, MODEL_COLUMN_CLIENT);
        
			if (!isCustom)
			{
				// Non-custom rows come from EachLocalizedValue and store a T, which this cast
				// relies on.
				client = (T)model.GetValue(iter, MODEL_COLUMN_CLIENT);
			}

			txtCustom.Sensitive = txtArguments.Sensitive = value == null;

			// On the custom row, OK needs both a command and arguments; typing in either field
			// checks them again.
			butOk.Sensitive = !txtCustom.Sensitive ||
			                  (value == null && !string.IsNullOrEmpty(txtCustom.Text)
			                   && !string.IsNullOrEmpty(txtArguments.Text));
        
			// Choosing a listed client wipes any custom command and arguments typed earlier.
			if (!txtCustom.Sensitive)
			{
				txtCustom.Text = txtArguments.Text = string.Empty;
			}
		}

		private void OnButtonPressed(object sender, ButtonPressEventArgs args)
		{
			// Only a double click presses OK, and only when OK is enabled.
			if (args.Event.Type != Gdk.EventType.TwoButtonPress)
			{
				return;
			}
			
			if (butOk.Sensitive)
			{
				butOk.Click();
			}
		}
	}
}
