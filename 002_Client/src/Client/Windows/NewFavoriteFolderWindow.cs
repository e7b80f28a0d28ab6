/*
 * Asks for a new favorite folder name and refuses it when a folder of that name already exists
 * under the current folder. The parent path comes in through the constructor, and the typed name
 * goes out through Folder. The OK handler closes the dialog only after the existence check passes.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
	public class NewFavoriteFolderWindow : BaseModalDialog
	{
		#region Private Members
		[Builder.Object] private readonly Entry txtFolderName;
		private readonly string currentCustomFolder;
		#endregion

		#region Constructors
		public NewFavoriteFolderWindow(string currentCustomFolder) : this(currentCustomFolder, BuilderHelper.CreateBuilder())
		{
		}
		private NewFavoriteFolderWindow(string currentCustomFolder, Builder builder) : base(builder.GetRawOwnedObject("FavoriteWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.currentCustomFolder = currentCustomFolder;
		}
		#endregion

		#region Properties

		public string Folder
		{
			get { return this.txtFolderName.Text; }
		}

		#endregion Properties

		#region Events

		private void OnOk(object sender, EventArgs args)
		{
			// The path checked is the current folder, with a trailing slash ensured, followed by
			// the typed name. On a clash the message is shown and the dialog stays open without a
			// response.
			if (FavoriteManager.FolderExists(StringUtils.EnsureTraillingSlash(this.currentCustomFolder) + this.Folder))
			{
				UIManager.ShowValidationMessage(MsgResources.FavoriteFolderNameAlreadyExists);
				return;
			}

			Respond(ResponseType.Ok);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
		}

		#endregion Events
	}
}
