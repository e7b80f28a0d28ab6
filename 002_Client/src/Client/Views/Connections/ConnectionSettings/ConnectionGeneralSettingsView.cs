/*
 * Backs the general page of an entry's settings editor, which edits the entry's name, image,
 * folder, jump label, display mode and monitor, credential source and host source. The constructor
 * fills every combo box from the entry and the current engines. Signal handlers then keep the
 * visible widgets in step, reload the credential and host lists on demand, and report credential
 * and host changes to the other settings pages. Save reads the combos back into the entry.
 * Credential modes are stored as fixed IDs in CredentialConnectionID, which GetCredentialSource
 * turns back into a mode when the page is loaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Interfaces;
using Client.Windows.Select;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.Connections.ConnectionSettings
{
	using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
	public partial class ConnectionGeneralSettingsView : BaseConnectionSettingsView, IOptionChangeAware
	{
		#region Variables
		
		/// <summary>
		/// Each combo model keeps the shown text in column 0 and the backing value (an enum value
		/// or a Connection) in column 1.
		/// </summary>
		private const int COMBOBOX_COLUMN_TEXT = 0;
		private const int COMBOBOX_COLUMN_VALUE = 1;
        #pragma warning disable 0169, 0649
		#region ObjectAttribute
		[Builder.Object] private readonly Gtk.Box boxCreds;
		[Builder.Object] private readonly Gtk.Label butCredentialDynamicValue;
		[Builder.Object] private readonly Gtk.Label lblHost;
		[Builder.Object] private readonly Gtk.Button butClearCredentialDynamicValue;
		[Builder.Object] private readonly Gtk.Button butCredentialSettings;
		[Builder.Object] private readonly Gtk.Button btnJump;
		[Builder.Object] private readonly Gtk.Button butHostSession;
		[Builder.Object] private readonly Gtk.ComboBox cbFolderList;
		[Builder.Object] private readonly Gtk.ListStore folderStore;
		[Builder.Object] private readonly Gtk.ComboBox cbCredentials;
		[Builder.Object] private readonly Gtk.ComboBox cbCredentialSource;
		[Builder.Object] private readonly Gtk.ComboBox cbDisplayMode;
		[Builder.Object] private readonly Gtk.ComboBox cbDisplayMonitor;
		[Builder.Object] private readonly Gtk.ComboBox cbHostMode;
		[Builder.Object] private readonly Gtk.ComboBox cbHostSession;
		[Builder.Object] private readonly Gtk.Image imgConnectionImage;
		[Builder.Object] private readonly Gtk.Entry txtName;
		[Builder.Object] private readonly Gtk.Entry txtUserVaultSearch;
		#endregion
        #pragma warning restore 0169, 0649
		/// <summary>
		/// Set by OptionChanged when a new image arrives, so that Save writes the image only when
		/// it was replaced on this page.
		/// </summary>
		private bool imgChanged;
		#endregion

		#region Properties

		private Connection Connection { get; }

		/// <summary>
		/// The modes that CredentialConnectionID saves and GetCredentialSource reads back.
		/// </summary>
		private static readonly CredentialSourceMode[] CredentialSourceModes =
		{
			CredentialSourceMode.Empty, CredentialSourceMode.Embedded, CredentialSourceMode.Datasource,
			CredentialSourceMode.PrivateVaultRoot, CredentialSourceMode.Personal, CredentialSourceMode.SessionOwner,
			CredentialSourceMode.PersonalSelected, CredentialSourceMode.Dynamic,
			CredentialSourceMode.PrivateVaultUserSearch, CredentialSourceMode.PamZeroTrustCredential
		};

		/// <summary>
		/// Gives the ID that Save stores for the selected mode. Fixed modes return their fixed ID,
		/// and Empty returns an empty string. Datasource and every other mode fall to the default
		/// branch, which returns the selected credential entry's ID, or null when cbCredentials has
		/// no selection. Personal and SessionOwner share one ID, so a saved SessionOwner reads back
		/// as Personal.
		/// </summary>
		private string CredentialConnectionID
		{
			get
			{
				switch (this.GetCurrentCredentialSourceMode())
				{
					case CredentialSourceMode.Empty:
						return string.Empty;
					case CredentialSourceMode.Embedded:
						return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
					case CredentialSourceMode.PrivateVaultRoot:
						return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
					case CredentialSourceMode.Personal:
					case CredentialSourceMode.SessionOwner:
						return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
					case CredentialSourceMode.PersonalSelected:
						return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
					case CredentialSourceMode.Dynamic:
						return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
					case CredentialSourceMode.PrivateVaultUserSearch:
						return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
					case CredentialSourceMode.PamZeroTrustCredential:
						return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

					// Datasource lands here, as do Parent, Inherited, Prompt and UserVault,
					// because none of them has its own case.
					default:
						TreeIter iter;
						if (!cbCredentials.GetActiveIter(out iter)) return null;

						var connection = cbCredentials.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
						return connection?.ID.ToString();
				}
			}
		}
		/// <summary>
		/// These hold a working copy of the entry's dynamic credential value and description. The
		/// dynamic parameter link and its clear button edit the copy, and Save writes it back only
		/// for the Datasource and PersonalSelected modes.
		/// </summary>
		private string CredentialDynamicDescription { get; set; }
		private string CredentialDynamicValue { get; set; }

		/// <summary>
		/// Falls back to Window when nothing is selected, even though Window is not among the modes
		/// FillDisplayMode offers.
		/// </summary>
		private ConnectionDisplayMode DisplayMode
		{
			get
			{
				TreeIter iter;
				if (this.cbDisplayMode.GetActiveIter(out iter))
				{
					return (ConnectionDisplayMode)this.cbDisplayMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
				}
				return ConnectionDisplayMode.Window;
			}
		}

		/// <summary>
		/// Returns an empty string for Empty and CurrentSession, the selected host's ID for other
		/// modes, and null when the host combo has no selection. Save calls this only in Session
		/// mode.
		/// </summary>
		private string HostConnectionID
		{
			get
			{
				var mode = this.HostSourceMode;
				if (mode == HostSourceMode.Empty || mode == HostSourceMode.CurrentSession)
				{
					return string.Empty;
				}

				var connection = this.HostSession;
				if (connection == null) return null;
				return connection.ID.ToString();
			}
			// Selects the host row for a stored ID. An empty value leaves the combo unchanged.
			// When the entry has a saved host path, the setter first tries to match rows on
			// HostConnectionID. It then matches row IDs against the value, ignoring case. If
			// neither search finds a row, it shows a validation message, and the host is lost on
			// the next Save.
			set
			{
				bool connectionSelected = false;

				if (string.IsNullOrEmpty(value)) return;

				if (!string.IsNullOrEmpty(Connection.HostConnectionSavedPath))
				{
					cbHostSession.Model.Foreach((model, path, iter) =>
					{
						if ((cbHostSession.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection)?.HostConnectionID ==
						    Connection.HostConnectionID)
						{
							cbHostSession.SetActiveIter(iter);
							connectionSelected = true;
							return true;
						}

						return false;
					});


					// A match on the first search skips the ID search and the warning.
					if (connectionSelected) return;
				}

				// The browse popup always select connection by ID
				// when opening a connection settings via a link
				// we serialize the Host only using ID
				// therefore we need to search by ID
				cbHostSession.Model.Foreach((model, path, iter) =>
				{
					if ((cbHostSession.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection)?.ID.ToString()
					    .ToUpper() == value.ToUpper())
					{
						cbHostSession.SetActiveIter(iter);
						connectionSelected = true;
						return true;
					}

					return false;
				});

				if (!connectionSelected)
				{
					UIManager.ShowValidationMessage(MsgResources.UnableToFindTheHostSessionThisSettingWillBeLost);
				}
			}
		}

		/// <summary>
		/// Returns the Connection behind the active host row, or null when no row is active.
		/// </summary>
		private Connection HostSession
		{
			get
			{
				TreeIter iter;
				if (this.cbHostSession.GetActiveIter(out iter))
				{
					return this.cbHostSession.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
				}
				return null;
			}
		}

		/// <summary>
		/// Reads the host mode combo, and gives Empty when nothing is selected.
		/// </summary>
		private HostSourceMode HostSourceMode
		{
			get
			{
				TreeIter iter;
				if (this.cbHostMode.GetActiveIter(out iter))
				{
					return (HostSourceMode)this.cbHostMode.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
				}
				return HostSourceMode.Empty;
			}
		}


		/// <summary>
		/// Unlike CredentialConnectionID, this returns an empty string rather than null when
		/// nothing is selected. It is used to look up the personal credential in the private vault
		/// engine.
		/// </summary>
		private string PersonalCredentialConnectionID
		{
			get
			{
				TreeIter iter;
				if (!this.cbCredentials.GetActiveIter(out iter))
				{
					return string.Empty;
				}
				var connection = this.cbCredentials.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
				return connection?.ID.ToString() ?? string.Empty;
			}
		}

		/// <summary>
		/// Session mode counts only when a host is actually selected. Any other mode except Empty
		/// counts as using the host repository; for example, Inherited gives true.
		/// </summary>
		private bool UseHostRepository
		{
			get { return HostSourceMode == HostSourceMode.Session ? HostSession != null : HostSourceMode != HostSourceMode.Empty; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Public entry point. It creates a fresh builder and delegates to the private constructor,
		/// which needs that builder both for the base widget and for binding the fields.
		/// </summary>
		public ConnectionGeneralSettingsView(Connection connection, ConnectionEditMode connectionEditMode, string selectedGroup = null)
			: this(connection, connectionEditMode, BuilderHelper.CreateBuilder(), selectedGroup)
		{
		}

		private ConnectionGeneralSettingsView(Connection connection, ConnectionEditMode connectionEditMode, Builder builder, string selectedGroup)
			: base (builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect must run first: it fills the Builder.Object fields and wires the signal
			// handlers used below, and every later step reads those fields.
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);
			
			// Connection and ConnectionEditMode must be set before LoadGroups and the Fill
			// methods, because these read them.
			this.Connection = connection;
			this.ConnectionEditMode = connectionEditMode;
			
			imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
			txtName.Text = connection.Name;

			this.CredentialDynamicValue = this.Connection.CredentialDynamicValue;
			this.CredentialDynamicDescription = this.Connection.CredentialDynamicDescription;
			
			LoadGroups(connection, selectedGroup);
			
			// For a jump that is neither off nor inherited, the label shows the jump entry's
			// expanded name when the current engine finds it, and a generic session label
			// otherwise.
			switch (connection.Jump.JumpType)
			{
				case JumpType.None:
					btnJump.Label = UIResources.lblOff;
					break;
				case JumpType.InheritedJump:
					btnJump.Label = UIResources.lblInherited;
					break;
				default:
					var id = connection.Jump.ConnectionID;
					var conn = EngineCurrencyManager.CurrentUIEngine.FindConnection(id);
					btnJump.Label = conn?.NameExpanded ?? UIResources.lblSession;
					break;
			}
			
			// FillCredentialSource and FillHostSource select stored values, which may fire the
			// mode-changed handlers. Those handlers read the display mode, so the display combos
			// are filled first.
			FillDisplayMode();
			FillDisplayMonitor();
			
			FillCredentialSource();
			
			FillHostSource();

			txtUserVaultSearch.Text = this.Connection.CredentialPrivateVaultSearchString ?? string.Empty;
			
			// Sets the initial visibility and sensitivity once all combos hold their values.
			SetControlStates();
		}

		#endregion

		#region IOptionChangeAware Implementation

		/// <summary>
		/// Only the ConnectionImage option is handled, and only when its payload is an IImage;
		/// every other option name is ignored.
		/// </summary>
		public void OptionChanged(string optionName, object option)
		{
			switch (optionName)
			{
				case "ConnectionImage":
					if (option is IImage img)
					{
						this.imgConnectionImage.Pixbuf = img.ToPixbuf();
						this.imgChanged = true;
					}
					break;
			}
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Writes the page back into the entry. The method returns false with nothing written when
		/// the name is empty. It also returns false, with no credential or host field changed, when
		/// no monitor is selected; in that case the name, image, group and display settings have
		/// already been written.
		/// </summary>
		public override bool Save()
		{
			var isValid = true;

			if (string.IsNullOrEmpty(txtName.Text))
			{
				UIService.ShowErrorMessage(MsgResources.SessionNameIsRequired);
				isValid = false;
			}
			
			if(isValid)
			{
				Connection.Name = txtName.Text;

				// A replaced image is stored as PNG bytes, and ImageName is cleared so the entry
				// uses the stored image instead of a named one.
				if (this.imgChanged)
				{
					this.Connection.ImageName = string.Empty;
					this.Connection.Image = this.imgConnectionImage.Pixbuf.SaveToBuffer("png");
				}
				
				TreeIter iter;
				
				// The folder is stored from the combo's text column; without an active row the
				// entry's group stays as it was.
				if (this.cbFolderList.GetActiveIter(out iter))
				{
					var group = this.cbFolderList.Model.GetValue(iter, COMBOBOX_COLUMN_TEXT) as string;
					this.Connection.Group = group == string.Empty ? string.Empty : group;
				}
				
				this.Connection.DisplayMode = this.DisplayMode;
				// The open path reads OpenEmbedded: it follows the display mode picked here, Default
				// taking the options' default as a new entry does.
				if (this.DisplayMode == ConnectionDisplayMode.Embedded || this.DisplayMode == ConnectionDisplayMode.External)
				{
					this.Connection.OpenEmbedded = this.DisplayMode == ConnectionDisplayMode.Embedded;
				}
				else if (this.DisplayMode == ConnectionDisplayMode.Default)
				{
					this.Connection.OpenEmbedded = OptionManager.Options.DefaultOpenEmbedded;
				}
				
				if (this.cbDisplayMonitor.GetActiveIter(out iter))
				{
					Connection.DisplayMonitor = (DisplayMonitor)this.cbDisplayMonitor.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
				}
				else
				{
			        return false;
				}
					
				// Every credential field is cleared first, so a mode only needs to set its own
				// fields, and nothing saved under an earlier mode stays behind.
				this.Connection.CredentialConnectionID = string.Empty;
				this.Connection.CredentialConnectionSavedPath = string.Empty;
				this.Connection.CredentialConnectionGroup = string.Empty;
				this.Connection.PersonalConnectionID = string.Empty;
				this.Connection.CredentialDynamicValue = string.Empty;
				this.Connection.CredentialDynamicDescription = string.Empty;
				this.Connection.CredentialPrivateVaultSearchString = string.Empty;
				this.Connection.CredentialInheritedMode = CredentialInheritedMode.Undefined;
				this.Connection.PamCredentialID = string.Empty;
				this.Connection.PamCredentialName = string.Empty;
				
				// Modes with no case here (Empty, Parent, Inherited, Prompt, UserVault) are saved
				// with every credential field cleared.
				switch (this.GetCurrentCredentialSourceMode())
				{
					case CredentialSourceMode.Embedded:
						this.Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
						break;
					case CredentialSourceMode.PrivateVaultRoot:
						this.Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
						break;
					case CredentialSourceMode.Dynamic:
						this.Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
						break;
					// Both modes store the same fixed ID, which GetCredentialSource reads back as
					// Personal.
					case CredentialSourceMode.Personal:
					case CredentialSourceMode.SessionOwner:
						this.Connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
						break;
					// The fixed ID marks the mode, while the chosen personal credential's ID goes
					// into PersonalConnectionID.
					case CredentialSourceMode.PersonalSelected:
						this.Connection.CredentialConnectionID =  "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
						if (this.cbCredentials.GetActiveIter(out iter))
						{
							this.Connection.PersonalConnectionID =  (this.cbCredentials.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection)?.ID.ToString() ?? string.Empty;
						}

						this.Connection.CredentialDynamicValue = this.CredentialDynamicValue;
						this.Connection.CredentialDynamicDescription = this.CredentialDynamicDescription;
						break;
					case CredentialSourceMode.PrivateVaultUserSearch:
						this.Connection.CredentialConnectionID =  "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
						this.Connection.CredentialPrivateVaultSearchString = this.txtUserVaultSearch.Text;
						break;
					// Here the credential entry's own ID is stored, with its full name as the
					// saved path that LoadCredentials matches on. Any ID other than the fixed ones
					// is read back as Datasource.
					case CredentialSourceMode.Datasource:
						if (this.cbCredentials.GetActiveIter(out iter ))
						{
							var connection = this.cbCredentials.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
							this.Connection.CredentialConnectionID = connection?.ID.ToString() ?? string.Empty;
							this.Connection.CredentialConnectionSavedPath = connection?.NameFull ?? string.Empty;
							
						}
						this.Connection.CredentialDynamicValue = this.CredentialDynamicValue;
						this.Connection.CredentialDynamicDescription = this.CredentialDynamicDescription;
						break;
					case CredentialSourceMode.PamZeroTrustCredential:
						this.Connection.CredentialConnectionID =  "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE"; 
						break;
				}
				
				// The host ID is kept only in Session mode. Any mode other than Empty also clears
				// the entry's own host value.
				this.Connection.HostConnectionID = string.Empty;
				this.Connection.HostSourceMode = this.HostSourceMode;
				
				if (this.HostSourceMode == HostSourceMode.Session)
				{
					this.Connection.HostConnectionID = this.HostConnectionID;
				}
				
				if (this.Connection.HostSourceMode != HostSourceMode.Empty)
					this.Connection.SetHost(string.Empty);
			}
			
			return isValid;
		}
		
		/// <summary>
		/// Opens a credential picker over the current engine's credentials in Datasource mode, and
		/// over the private vault's credentials otherwise. The picked entry is selected in
		/// cbCredentials only if it is already in that list; otherwise the selection stays
		/// unchanged. Picking the entry that is already active does nothing.
		/// </summary>
		private void BrowseCredentials()
		{			
			var cred = ActionManager.BrowseCredentials(GetCurrentCredentialSourceMode() == CredentialSourceMode.Datasource ? EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries : EngineCurrencyManager.PrivateVaultEngine.CredentialsAndCredentialDataEntries);

			if (cred != null)
			{
				var store = this.cbCredentials.Model as ListStore;
				if (store == null) return;


				TreeIter current;
				if (this.cbCredentials.GetActiveIter(out current))
				{
					var curConnection = (Connection)store.GetValue(current, COMBOBOX_COLUMN_VALUE);
					if (cred.ID == curConnection.ID)
						return;
				}

				// IterNthChild walks the rows by index (0, 1, 2, ...) and returns false past the
				// last row, which ends the loop.
				TreeIter iter;
				int count = 0;
				while (store.IterNthChild(out iter, count++))
				{
					var connection = (Connection) store.GetValue(iter, COMBOBOX_COLUMN_VALUE);
					if (cred.ID == connection.ID)
					{
						this.cbCredentials.SetActiveIter(iter);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Edits the embedded credentials on a clone typed as a PSCredentials entry, so the
		/// original changes only when the editor is accepted. When the embedded credentials are
		/// empty, a credential type is asked for first, and cancelling that step ends the edit.
		/// </summary>
		private void EditEmbeddedCredentialEntry()
		{
			var conn = this.Connection.Clone(true, false);
			conn.ConnectionType = ConnectionType.PSCredentials;
			
			if (this.Connection.Credentials.IsEmptyEmbeddedCredentials)
			{
				var addWindow = new AddConnectionWindow {AddConnectionType = AddConnectionType.Credential};
				try
				{
					if (addWindow.Run() != (int)ResponseType.Accept)
					{
						return;
					}

					conn.Credentials.CredentialType = addWindow.SelectedConnection.Credentials.CredentialType;
					conn.Credentials.ConnectionSubType = addWindow.SelectedConnection.Credentials.ConnectionSubType;
				}
				finally
				{
					addWindow.Destroy();
				}
			}
			
			var editor = ConnectionEditorManager.GetEditor(conn, this.ConnectionEditMode, false, false, true);
			try
			{
				if (editor.Run() != (int)ResponseType.Accept)
				{
					return;
				}
				// Only the credentials are copied back from the clone; any other change made in
				// the editor is discarded.
				Connection.Credentials = conn.Credentials;
			}
			finally
			{
				editor.Destroy();
			}
		}
		
		private void FillCredentialSource()
		{
			var modes = new List<CredentialSourceMode>();

			// The modes left out: SessionOwner for top-level entries, Personal for folders, the
			// private vault search inside the private vault or where there is none, Datasource
			// inside the private vault when the data source setting is off, PersonalSelected
			// outside the private vault, and PAM unless the data source offers it to this type.
			if (this.Connection.Parent == null)
			{
                modes.Add(CredentialSourceMode.SessionOwner);
			}
			
			if (this.Connection.ConnectionType == ConnectionType.Group)
			{
                modes.Add(CredentialSourceMode.Personal);
			}

            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported())
            {
                modes.Add(CredentialSourceMode.PrivateVaultUserSearch);
            }

            if (PrivateConnectionService.IsCurrent && !ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
            {
                modes.Add(CredentialSourceMode.Datasource);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                modes.Add(CredentialSourceMode.PersonalSelected);
            }
            
            // ZeroTrustCredential Support
            if (DataSourceManager.DataSource is RDMSConnectionDataSource ds && ds.ServerInfo.PamEnabled && ds.SupportPAM  && !Connection.IsPrivate)
            {
                var desc = ConnectionTypeManager.Find(Connection);
                if (desc == null || !desc.SupportPAMCredential)
                {
                    modes.Add(CredentialSourceMode.PamZeroTrustCredential);
                }
            }
            else
            {
                modes.Add(CredentialSourceMode.PamZeroTrustCredential);
            }

            modes.Add(CredentialSourceMode.Parent);
            modes.Add(CredentialSourceMode.Inherited);
            modes.Add(CredentialSourceMode.Prompt);
            modes.Add(CredentialSourceMode.UserVault);


            // The combo offers the modes that this page saves and reads back, less those left out
            // above, and preselects the mode decoded from the stored ID.
            var credMode = this.GetCredentialSource(this.Connection.CredentialConnectionID);
            EnumHelper.PopulateLocalizedFromList(cbCredentialSource, CredentialSourceModes, value => value == credMode, modes.ToArray());
		}
		
		/// <summary>
		/// Preselects the entry's stored host mode, then restores the stored host through the
		/// HostConnectionID setter.
		/// </summary>
		private void FillHostSource()
		{
			var modes = new List<HostSourceMode>{HostSourceMode.Inherited};
			EnumHelper.PopulateLocalized(cbHostMode, value => value == this.Connection.HostSourceMode, modes.ToArray());
			this.HostConnectionID = this.Connection.HostConnectionID;
		}
		
		private void FillDisplayMode()
		{
			// Default, Embedded, External and Fullscreen are offered, each of the last three only
			// when the entry's type supports it.
			var descriptor = ConnectionTypeManager.Find(Connection);
			var modes = new List<ConnectionDisplayMode> { ConnectionDisplayMode.Default };

			if (descriptor == null || descriptor.SupportEmbedded) modes.Add(ConnectionDisplayMode.Embedded);
			if (descriptor == null || descriptor.SupportExternal) modes.Add(ConnectionDisplayMode.External);
			if (descriptor == null || descriptor.SupportFullscreen) modes.Add(ConnectionDisplayMode.Fullscreen);

			EnumHelper.PopulateLocalizedFromList(cbDisplayMode, modes.ToArray(), value => value == Connection.DisplayMode);
		}

		/// <summary>
		/// Lists every DisplayMonitor value, with the entry's current monitor preselected.
		/// </summary>
		private void FillDisplayMonitor()
		{
			EnumHelper.PopulateLocalized<DisplayMonitor>(cbDisplayMonitor, value => value == Connection.DisplayMonitor);
		}
		
		
		/// <summary>
		/// Turns a stored CredentialConnectionID back into a mode. A null or empty ID gives Empty,
		/// and each fixed ID gives its mode. Two different IDs both give Personal. Any other
		/// non-empty string is taken as a credential entry's ID and gives Datasource.
		/// </summary>
		private CredentialSourceMode GetCredentialSource(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return CredentialSourceMode.Empty;
			}
			switch (id)
			{
				case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
					return CredentialSourceMode.Embedded;
				case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
				case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
					return CredentialSourceMode.Personal;
				case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
					return CredentialSourceMode.PrivateVaultRoot;
				case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
					return CredentialSourceMode.PersonalSelected;
				case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
					return CredentialSourceMode.Dynamic;
				case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
					return CredentialSourceMode.PrivateVaultUserSearch;
				case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
					return CredentialSourceMode.PamZeroTrustCredential;
				default:
					return CredentialSourceMode.Datasource;
			}
		}
		
		/// <summary>
		/// When nothing is selected this gives Dynamic, so the getters and Save treat an unselected
		/// combo as Dynamic.
		/// </summary>
		private CredentialSourceMode GetCurrentCredentialSourceMode()
		{
			TreeIter iter;
			return !this.cbCredentialSource.GetActiveIter(out iter) ? CredentialSourceMode.Dynamic : (CredentialSourceMode)this.cbCredentialSource.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
		}
		
		/// <summary>
		/// Rebuilds cbCredentials for the current mode. Datasource lists the available credentials,
		/// and every other mode lists the personal ones. The first row is always selected, and each
		/// later row that matches the stored entry selects itself. For example, with rows A, B and
		/// C where B matches, A is selected first and then B. With no match, A stays selected.
		/// </summary>
		private void LoadCredentials()
		{
			var mode = this.GetCurrentCredentialSourceMode();

			var credStore = this.cbCredentials.Model as ListStore;
			credStore?.Clear();
			var credentials = mode == CredentialSourceMode.Datasource ? Helpers.UIHelper.GetAvailableCredentials() : Helpers.UIHelper.GetAvailablePersonalCredentials();
			Predicate<Connection> selectedCred;
			if (mode == CredentialSourceMode.PersonalSelected)
			{
				selectedCred = cred => cred.ID.ToString() == Connection.PersonalConnectionID;
			}
			else
			{
				selectedCred = cred => cred.NameFull == Connection.CredentialConnectionSavedPath;
			}
			var first = true;
			foreach (var item in credentials)
			{
				var iter = credStore?.AppendValues(item.NameFull, item) ?? TreeIter.Zero;
				if (first || selectedCred(item))
				{
					cbCredentials.SetActiveIter(iter);
					first = false;
				}
			}
		}
		
		/// <summary>
		/// For a new entry, when the user may delete it and it is not in a cross-department folder,
		/// the combo lists the distinct groups of every folder that allows adding entries, followed
		/// by an empty row. Otherwise it shows only selectedGroup and is disabled.
		/// </summary>
		private void LoadGroups (Connection connection, string selectedGroup)
		{
			var store = this.cbFolderList.Model as ListStore;
			
			if (ConnectionEditMode != ConnectionEditMode.Edit && ConnectionEditMode != ConnectionEditMode.Clone &&
			    SecurityManager.EnableDelete(Connection) && !(ConnectionService.DataSource.Filters.HasDepartments && GroupConnectionTypeManager.IsCrossDepartment(Connection.Group)))
			{
				var folders = PrivateConnectionManager.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;

				var grpFolders = new List<Connection>();
				foreach (var folder in folders)
				{
					if (folder.GroupDetails.AllowAddEntryInGroup)
					{
						grpFolders.Add(folder);
					}
				}

				// A group whose name ends with the entry's own name is left out; for example, with
				// the name Srv, a group ending in Srv is skipped. A new entry with an empty name
				// keeps every group.
				foreach (var item in grpFolders.Select(conn => conn.Group).Distinct().ToArray())
				{
					if (string.IsNullOrEmpty(connection.Name) || !item.EndsWith(connection.Name))
					{
						var iter = store?.AppendValues(item) ?? TreeIter.Zero;

						if (item == selectedGroup)
						{
							this.cbFolderList.SetActiveIter(iter);
						}
					}
				}

				// The empty row is added last and selected when the entry's group is an empty
				// string, so it overrides a selectedGroup match.
				var empty = store?.AppendValues(string.Empty) ?? TreeIter.Zero;
				if (connection.Group == string.Empty)
				{
					this.cbFolderList.SetActiveIter(empty);
				}
			}
			else
			{
				this.cbFolderList.SetActiveIter(store?.AppendValues(selectedGroup) ?? TreeIter.Zero);
				this.cbFolderList.Sensitive = false;
			}
		}
		
		/// <summary>
		/// Rebuilds the host list from the data source engine's hosts and selects the first row. If
		/// there are no hosts the list stays empty.
		/// </summary>
		private void LoadHosts()
		{
			var store = this.cbHostSession.Model as ListStore;
			store?.Clear();
			
			var data = EngineCurrencyManager.DataSourceEngine.Hosts;
					
			if (data == null)
				return;
					
			var first = true;
			foreach (var item in data)
			{
				var iter = store?.AppendValues(item.NameFull, item) ?? TreeIter.Zero;
				
				if (first)
				{
					this.cbHostSession.SetActiveIter(iter);
				}
				first = false;
			}
		}
		
		#endregion
		
		#region Events
		
		/// <summary>
		/// Opens the folder picker starting from the active folder, and does nothing when no folder
		/// row is active. With virtual groups allowed it offers every connection; otherwise it
		/// offers only the groups available for this entry. The chosen group is then selected in
		/// the combo if a row has exactly that text; otherwise the selection is unchanged.
		/// </summary>
		private void OnBrowseFolder(object sender, EventArgs args)
		{
			var win = new SelectGroupWindow();
			var connections = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.Connections : ConnectionManager.Connections;
				
			if (!this.cbFolderList.GetActiveIter(out var iter))
			{
				return;
			}

			var group = this.folderStore.GetValue(iter, COMBOBOX_COLUMN_TEXT) as string;
				
			win.LoadConnectionList(group, ConnectionManager.DataSourceSettings.AllowVirtualGroups ? connections : GroupConnectionManager.GetAvailableGroups(connections, Connection), true, false);
				
			try
			{
				if (win.Run() != (int)ResponseType.Ok)
				{
					return;
				}

				group = GroupConnectionTypeManager.SanitizeGroup(win.CurrentGroup);
			}
			finally
			{
				win.Destroy();
			}

			// When departments are filtered, the group is rebuilt from its non-empty
			// semicolon-separated parts.
			if (!ConnectionManager.DataSource.Filters.Departments.IsNullOrEmpty())
			{
				var split = group.Split(';');
				group = split.Where(g => !string.IsNullOrEmpty(g)).Aggregate((p, n) => p + ";" + n, string.Empty);
			}
			
			this.folderStore.Foreach((model, path, iter) =>
			{
				if (!(model.GetValue(iter, COMBOBOX_COLUMN_TEXT) is string current) || !current.Equals(group)) return false;
				
				this.cbFolderList.SetActiveIter(iter); 
				return true;
			});
		}

		/// <summary>
		/// Only the local working copy is cleared; the entry changes when Save runs.
		/// </summary>
		private void OnClearCredentialDynamicValue(object sender, EventArgs args)
		{
			this.CredentialDynamicValue = string.Empty;
			this.CredentialDynamicDescription = string.Empty;
			SetControlStates();
		}

		private void OnConfigureJump(object sender, EventArgs args)
		{
		}
		
		private void OnCredentialChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}

		/// <summary>
		/// ConnectBefore makes this handler run before the label's own activate-link handling of
		/// the anchor that SetControlStates builds.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnCredentialDynamicParameter(object sender, ActivateLinkArgs args)
		{
			CredentialDynamicParameterBrowseResult result;

			// This compares against PersonalSelected's fixed ID, so it matches only in that mode.
			// The credential is then looked up in the private vault engine by the personal ID.
			// Every other mode looks up CredentialConnectionID in the current UI engine.
			if (CredentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81")
			{
				result = CredentialTypeManager.BrowseDynamicValue(this.Connection, EngineCurrencyManager.PrivateVaultEngine.FindConnection(PersonalCredentialConnectionID), CredentialDynamicValue, CredentialDynamicDescription);

			}
			else
			{
				result =  CredentialTypeManager.BrowseDynamicValue(this.Connection, EngineCurrencyManager.CurrentUIEngine.FindConnection(CredentialConnectionID), CredentialDynamicValue, CredentialDynamicDescription);
			}

			// A cancelled or failed browse leaves the working value and description as they were.
			if (result is not {Result: true}) return;
			
			this.CredentialDynamicValue = result.Value;
			this.CredentialDynamicDescription = result.Description;
			SetControlStates();
		}

		/// <summary>
		/// Shows the credential list only for Datasource and PersonalSelected, shows the search box
		/// only for PrivateVaultUserSearch, and shows the settings button for the modes
		/// OnCredentialSettings handles. It then reloads the list, tells the other pages about the
		/// new mode and refreshes the control states.
		/// </summary>
		private void OnCredentialModeChanged(object sender, EventArgs args)
		{
			var mode = this.GetCurrentCredentialSourceMode();
			this.cbCredentials.Visible = mode == CredentialSourceMode.Datasource || mode == CredentialSourceMode.PersonalSelected;
			this.txtUserVaultSearch.Visible = mode == CredentialSourceMode.PrivateVaultUserSearch;
            this.butCredentialSettings.Visible = (mode == CredentialSourceMode.PrivateVaultRoot || mode == CredentialSourceMode.Embedded || mode == CredentialSourceMode.Datasource|| mode == CredentialSourceMode.PersonalSelected);
			
			// The dynamic value link is hidden here because SetControlStates returns before
			// setting it when no credential row is selected.
			this.butCredentialDynamicValue.Visible = false;

			this.boxCreds.Visible = this.cbCredentials.Visible || this.txtUserVaultSearch.Visible;


			if (mode == CredentialSourceMode.Datasource || mode == CredentialSourceMode.PersonalSelected)
			{
				LoadCredentials();
			}
			
			// Other pages that watch CredentialConnectionID receive the mode itself, not an ID.
			OptionChangeManager.SignalChanges(this, "CredentialConnectionID", mode);
			
			SetControlStates();
		}

		/// <summary>
		/// Other modes show no settings button, and reaching this handler in those modes does
		/// nothing.
		/// </summary>
		private void OnCredentialSettings(object sender, EventArgs args)
		{
			switch (GetCurrentCredentialSourceMode())
			{
				case CredentialSourceMode.Datasource:
				case CredentialSourceMode.PersonalSelected:
					BrowseCredentials();
					break;
				case CredentialSourceMode.Embedded:
					EditEmbeddedCredentialEntry();
					break;
				case CredentialSourceMode.PrivateVaultRoot:
					ActionManager.EditMyPersonalCredentials();
					break;
			}
		}

		private void OnDisplayModeChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}

		/// <summary>
		/// Entering Session mode reloads the hosts, which selects the first one. The change is
		/// reported before the control states are refreshed, so UseHostRepository already reflects
		/// that host.
		/// </summary>
		private void OnHostModeChanged(object sender, EventArgs args)
		{
			if (HostSourceMode == HostSourceMode.Session)
			{
				LoadHosts();
			}
			
			OptionChangeManager.SignalChanges(this, "UseHostRepository", UseHostRepository);
			
			SetControlStates();
		}

		/// <summary>
		/// Sets the picked host through the HostConnectionID setter, which selects its row or warns
		/// when the row is not in the list.
		/// </summary>
		private void OnHostSession(object sender, EventArgs args)
		{
			var host = ActionManager.BrowseHosts();
			
			if (host != null)
			{
				this.HostConnectionID = host.ID.ToString();
			}
		}
		
		#endregion
		
		#region Methods

		/// <summary>
		/// The monitor choice is disabled in Fullscreen mode. The host widgets are shown only when
		/// the entry's type supports a host repository, and the host session picker only in Session
		/// mode. The dynamic value controls depend on the selected credential and are handled after
		/// the early returns below.
		/// </summary>
		private void SetControlStates()
		{
			this.cbDisplayMonitor.Sensitive = DisplayMode != ConnectionDisplayMode.Fullscreen;
            
            var showHost = ConnectionTypeManager.SupportHostRepository(Connection.ConnectionType, Connection.ConnectionSubType);

			this.cbHostMode.Visible = showHost;
			this.lblHost.Visible = showHost;


			this.butHostSession.Visible = this.cbHostSession.Visible = HostSourceMode == HostSourceMode.Session & showHost;

            this.butClearCredentialDynamicValue.Visible = false;

            
            TreeIter iter;

            // Without a selected credential, the method stops with the clear button hidden and the
            // dynamic value link left as it was.
            if (!this.cbCredentials.GetActiveIter(out iter)) return;


            var connection = this.cbCredentials.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE) as Connection;
			if (connection == null) return;
			
			var mode = GetCurrentCredentialSourceMode();
		
			// Datasource asks about the selected entry through CredentialConnectionID, and
			// PersonalSelected asks with the selected entry's ID and true.
			bool supportDynamic = (
				(mode == CredentialSourceMode.Datasource && CredentialTypeManager.SupportCredentialDynamicValue(CredentialConnectionID)) 
				|| (mode == CredentialSourceMode.PersonalSelected && CredentialTypeManager.SupportCredentialDynamicValue(connection.ID.ToString(), true)));
	
			butCredentialDynamicValue.Visible = supportDynamic;

			var label = UIResources.butCredentialDynamicValue;

			// A stored description replaces the link text and shows the clear button, but only
			// while the credential supports dynamic values.
			if (!string.IsNullOrEmpty(this.CredentialDynamicDescription) && supportDynamic)
			{
				label = CredentialDynamicDescription;
                butClearCredentialDynamicValue.Visible = true;
			}

			// The label text is wrapped in an anchor so the label shows a link that raises
			// activate-link, which OnCredentialDynamicParameter handles.
			butCredentialDynamicValue.Markup = "<a href=\"dummy\">" + label + "</a>";
		}
		#endregion
	}
}
