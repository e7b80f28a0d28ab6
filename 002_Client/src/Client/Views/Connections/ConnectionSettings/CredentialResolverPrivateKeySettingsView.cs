/*
 * Edits the private key settings of a connection: the key can come from a file, from pasted key
 * text, or from a vault or repository entry chosen in a combo box. The constructors build the
 * widgets from a Builder, then LoadSettings fills the combo stores and the fields from a
 * DataPrivateKey. OnPrivateKeyTypeChange switches which controls are enabled and which store the
 * vault combo shows. The Save overloads all call SaveToDataPrivateKey, which checks the input and
 * builds a new DataPrivateKey. Each overload then copies that result to a different target: the
 * connection's credentials, its terminal key, or its SSH gateway key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Helpers;
using Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;
using ListStore = Gtk.ListStore;

namespace Client.Views.Connections.ConnectionSettings
{
	[EditorForTypeDescriptor(typeof(PrivateKeyCredentialResolverConnectionTypeDescriptor))]
	public class CredentialResolverPrivateKeySettingsView : BaseSshShellConnectionSettingsView, Client.Interfaces.ISettingPage
	{
		/// <summary>
		/// Column of the combo stores that holds the stored object. Rows are appended as (display
		/// text, value), so column 0 is the text shown and column 1 is the enum or Connection read
		/// back here.
		/// </summary>
		private const int COMBOBOX_INDEX_VALUE = 1;

		[Builder.Object] private readonly Entry txtFile;
		[Builder.Object] private readonly Button butPrivateKeyTypeBrowse;
		[Builder.Object] private readonly Button butShowPassphrase;
		[Builder.Object] private readonly Button butPasswordGenerator;
		[Builder.Object] private readonly Button butFileBrowse;
		[Builder.Object] private readonly Button butExport;
		[Builder.Object] private readonly Button butClear;
		[Builder.Object] private readonly Button butPaste;
		[Builder.Object] private readonly Button butPrivateKeyBrowse;
		[Builder.Object] private readonly Button butViewPrivateKey;
		[Builder.Object] private readonly Button butGenerateKey;
		[Builder.Object] private readonly CheckButton ckbAlwaysAskPassphrase;
		[Builder.Object] private readonly TextView txtVwPrivateKey;
		[Builder.Object] private readonly ComboBox cbPrivateKeyType;
		[Builder.Object] private readonly ComboBox cbVaultRepository;
		[Builder.Object] private readonly ListStore privateKeyTypeStore;
		[Builder.Object] private readonly ListStore vaultStore;
		[Builder.Object] private readonly ListStore repositoryStore;
		private readonly PasswordEntry txtPassphrase;
		/// <summary>
		/// Only set by the Connection constructor; it stays null when the view is built straight
		/// from a DataPrivateKey.
		/// </summary>
		private readonly Connection connection;

		/// <summary>
		/// Runs the private constructor first, so LoadSettings has already filled the fields before
		/// this body stores the connection. TouchConnection is set again here because the private
		/// constructor read the field while it was still unassigned.
		/// </summary>
		public CredentialResolverPrivateKeySettingsView(Connection connection) : this(ConnectionToPrivateKey(connection))
		{
			this.connection = connection;
			txtPassphrase.TouchConnection = connection;
		}

		public CredentialResolverPrivateKeySettingsView(DataPrivateKey dataPrivateKey) : this(dataPrivateKey, BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// Autoconnect must run before anything else, because it fills the readonly widget fields
		/// that the rest of the constructor and LoadSettings use.
		/// </summary>
		private CredentialResolverPrivateKeySettingsView(DataPrivateKey dataPrivateKey, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassphrase"));
			// Inside this constructor, connection names the field, not a parameter, and it is
			// still null at this point.
			txtPassphrase = new PasswordEntry(builder.GetRawOwnedObject("txtPassphrase"), butShowPassphrase) { TouchConnection = connection };

			LoadSettings(dataPrivateKey);
		}

		/// <summary>
		/// Falls back to the enum's default value when no row is active, so callers never see an
		/// exception from an empty selection.
		/// </summary>
		private PrivateKeyType CurrentPrivateKeyType
		{
			get
			{
				if (cbPrivateKeyType.GetActiveIter(out var iter))
				{
					return (PrivateKeyType)privateKeyTypeStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
				}

				return default(PrivateKeyType);
			}
		}

		/// <summary>
		/// Reads from whichever store is currently attached to the combo. Returns null when no row
		/// is active, and the null-conditional guards against the Model being set to null for key
		/// types that don't use a vault.
		/// </summary>
		private Connection CurrentVaultOrRepository
		{
			get
			{
				if (cbVaultRepository.GetActiveIter(out var iter))
				{
					return (Connection)this.cbVaultRepository.Model?.GetValue(iter, COMBOBOX_INDEX_VALUE);
				}

				return null;
			}
		}

		/// <summary>
		/// Writes the edited key into the connection's own credentials. The prompt flag only
		/// survives if the passphrase is empty. Example: with Filename chosen and the box ticked,
		/// no passphrase is stored, so the flag stays true. With the box unticked and a passphrase
		/// of "abc", the flag becomes false.
		/// </summary>
		public bool Save()
		{
			if (!this.SaveToDataPrivateKey(out var dataPrivateKey))
				return false;

			this.connection.PrivateKeyConnectionID = dataPrivateKey.PrivateKeyConnectionID;
			this.connection.Credentials.PrivateKeyData = dataPrivateKey.PrivateKeyData;
			this.connection.Credentials.PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
			this.connection.Credentials.PrivateKeyType = dataPrivateKey.PrivateKeyType;
			this.connection.Credentials.PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
			this.connection.Credentials.PrivateKeyOverrideUsername = dataPrivateKey.PrivateKeyOverrideUsername;
			this.connection.Credentials.PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(this.connection.Credentials.PrivateKeyPassPhrase);

			return true;
		}

		/// <summary>
		/// Same validation and build as the parameterless Save, but the result is handed to the
		/// given connection's terminal settings instead of its credentials.
		/// </summary>
		public override bool Save(Connection connection)
		{
			if (!this.SaveToDataPrivateKey(out var dataPrivateKey))
				return false;

			connection.Terminal.SetPrivateKey(dataPrivateKey);

			return true;
		}

		internal bool SaveGatewayPrivateKeyData(Connection connection)
		{
			if (!this.SaveToDataPrivateKey(out var dataPrivateKey))
				return false;

			connection.Terminal.SetSSHGatewayPrivateKey(dataPrivateKey);

			return true;
		}

		/// <summary>
		/// The credentials' key data carries no connection ID, so it is copied in from the
		/// connection so that LoadSettings can preselect the matching vault or repository row.
		/// </summary>
		private static DataPrivateKey ConnectionToPrivateKey(Connection connection)
		{
			var dataPrivateKey = connection.Credentials.ToPrivateKey();
			dataPrivateKey.PrivateKeyConnectionID = connection.PrivateKeyConnectionID;

			return dataPrivateKey;
		}

		private void LoadSettings(DataPrivateKey dataPrivateKey)
		{
			// Fills the key type combo and marks as active the entry equal to the stored type;
			// this selection drives the first OnPrivateKeyTypeChange.
			EnumHelper.PopulateLocalized<PrivateKeyType>(cbPrivateKeyType, (value) => value == dataPrivateKey.PrivateKeyType);

			List<Connection> vaultRepositories = new List<Connection>();

			// Only connections whose credential type is PasswordManager become vault choices,
			// sorted by full name with an ordinal, case-sensitive comparison.
			EngineCurrencyManager.DataSourceEngine.CredentialsWithSubConnections.Where(x => x.Credentials.CredentialType == CredentialResolverConnectionType.PasswordManager).ForEach(credential => vaultRepositories.Add(credential));
			vaultRepositories.Sort((a, b) => String.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));

			vaultRepositories.ForEach(value => 
			{
				var iter = this.vaultStore.AppendValues(value.NameFull, value);
				// A row is preselected only when the stored type matches this list and its ID
				// string equals the stored connection ID.
				if (dataPrivateKey.PrivateKeyType == PrivateKeyType.CredentialResolverVault)
				{
					if (dataPrivateKey.PrivateKeyConnectionID == value.ID.ToString())
					{
						this.cbVaultRepository.SetActiveIter(iter);
					}
				}
			});

			List<Connection> repositories = new List<Connection>();

			// When PrivateConnectionManager.Engine is null, the list stays empty and the
			// repository store gets no rows.
			PrivateConnectionManager.Engine?.CredentialsWithSubConnections.Where(credential => credential.Credentials.CredentialType == CredentialResolverConnectionType.PasswordManager).ForEach(credential => repositories.Add(credential));
			repositories.Sort((a, b) => String.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));
			
			repositories.ForEach(value => 
			{
				var iter = this.repositoryStore.AppendValues(value.NameFull, value);
				if (dataPrivateKey.PrivateKeyType == PrivateKeyType.RDM)
				{
					if (dataPrivateKey.PrivateKeyConnectionID == value.ID.ToString())
					{
						this.cbVaultRepository.SetActiveIter(iter);
					}
				}
			});

			this.txtPassphrase.Password = dataPrivateKey.PrivateKeyPassPhrase;
			this.ckbAlwaysAskPassphrase.Active = dataPrivateKey.PrivateKeyPromptForPassPhrase;
			this.txtFile.Text = dataPrivateKey.PrivateKeyFileName;
			this.txtVwPrivateKey.Buffer.Text = dataPrivateKey.PrivateKeyData;
		}

		/// <summary>
		/// Validation stops at the first error, shows a message and returns false. Text mode needs
		/// a non-empty key. Filename mode needs a name whose path exists after ExpandVariables, but
		/// the name is stored unexpanded. Other types are not checked.
		/// </summary>
		private bool SaveToDataPrivateKey(out DataPrivateKey dataPrivateKey)
		{
			dataPrivateKey = new DataPrivateKey();

			if (this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyText && string.IsNullOrEmpty(this.txtVwPrivateKey.Buffer.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.PrivateKeyDataIsRequired);
				return false;
			}
			else if (this.CurrentPrivateKeyType == PrivateKeyType.Filename)
			{
				if (string.IsNullOrEmpty(this.txtFile.Text))
				{
					UIManager.ShowErrorMessage(MsgResources.PrivateKeyFilenameIsRequired);
					return false;
				}
				else if (!File.Exists(VariableManager.ExpandVariables(this.txtFile.Text)))
				{
					UIManager.ShowErrorMessage(MsgResources.PrivateKeyFileDoesNotExist);
					return false;
				}
			}

			// Fields not filled by the branch below stay empty strings, so data from a type that
			// is no longer selected is dropped.
			dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
			dataPrivateKey.PrivateKeyData = string.Empty;
			dataPrivateKey.PrivateKeyConnectionID = string.Empty;
			dataPrivateKey.PrivateKeyPromptForPassPhrase = this.ckbAlwaysAskPassphrase.Active;
			dataPrivateKey.PrivateKeyType = this.CurrentPrivateKeyType;

			switch (dataPrivateKey.PrivateKeyType)
			{
				case PrivateKeyType.Filename:
					// When the prompt box is ticked, the passphrase is left empty even if the
					// field still holds text.
					if (!dataPrivateKey.PrivateKeyPromptForPassPhrase)
					{
						dataPrivateKey.PrivateKeyPassPhrase = this.txtPassphrase.Password;
					}
					dataPrivateKey.PrivateKeyFileName = this.txtFile.Text;
					break;

				case PrivateKeyType.PrivateKeyText:
					if (!dataPrivateKey.PrivateKeyPromptForPassPhrase)
					{
						dataPrivateKey.PrivateKeyPassPhrase = this.txtPassphrase.Password;
					}
					dataPrivateKey.PrivateKeyFileName = this.txtFile.Text;
					dataPrivateKey.PrivateKeyData = this.txtVwPrivateKey.Buffer.Text;
					break;

				case PrivateKeyType.RDM:
				case PrivateKeyType.CredentialResolverVault:
					// Saves an empty ID when no vault or repository row is selected, so saving
					// still succeeds.
					dataPrivateKey.PrivateKeyConnectionID = this.CurrentVaultOrRepository?.ID.ToString() ?? string.Empty;
					break;
			}

			return true;
		}

		/// <summary>
		/// Recomputes every control's state from the current type. Passphrase controls are enabled
		/// only for Filename or PrivateKeyText, and only while the prompt box is unticked. File
		/// controls are enabled only for Filename, and key text buttons only for PrivateKeyText.
		/// </summary>
		private void OnPrivateKeyTypeChange(object sender, EventArgs args)
		{
			this.butPrivateKeyTypeBrowse.Visible = this.CurrentPrivateKeyType == PrivateKeyType.CredentialResolver;
			this.cbVaultRepository.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.RDM || this.CurrentPrivateKeyType == PrivateKeyType.CredentialResolverVault;
			this.txtPassphrase.Sensitive = this.butShowPassphrase.Sensitive = this.butPasswordGenerator.Sensitive = (this.CurrentPrivateKeyType == PrivateKeyType.Filename || this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyText) && !ckbAlwaysAskPassphrase.Active;
			this.ckbAlwaysAskPassphrase.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.Filename || this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyText;
			this.txtFile.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.Filename;
			this.butFileBrowse.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.Filename;
			this.butClear.Sensitive = this.butPaste.Sensitive = this.butPrivateKeyBrowse.Sensitive = this.butViewPrivateKey.Sensitive = this.butGenerateKey.Sensitive = this.butExport.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyText;

			// The same combo shows the repository list for RDM and the vault list for
			// CredentialResolverVault. Any other type detaches the model, so
			// CurrentVaultOrRepository returns null.
			switch (this.CurrentPrivateKeyType)
			{
				case PrivateKeyType.RDM:
					this.cbVaultRepository.Model = this.repositoryStore;
					break;

				case PrivateKeyType.CredentialResolverVault:
					this.cbVaultRepository.Model = this.vaultStore;
					break;

				default:
					this.cbVaultRepository.Model = null;
					break;
			}
		}

		private void OnPrivateKeyTypeBrowse(object sender, EventArgs args)
		{
			ActionService.EditMyPersonalPrivateKey();
		}

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			String result = UIManager.ShowPasswordGenerator();
			// An empty or null result from the generator, such as after cancelling, keeps the
			// current passphrase.
			this.txtPassphrase.Password = !string.IsNullOrEmpty(result) ? result : this.txtPassphrase.Password;
		}

		private void OnAlwaysAskPassphraseToggle(object sender, EventArgs args)
		{
			// Only changes the passphrase controls. The checkbox itself is enabled and disabled by
			// OnPrivateKeyTypeChange.
			this.txtPassphrase.Sensitive = this.butShowPassphrase.Sensitive = this.butPasswordGenerator.Sensitive = !ckbAlwaysAskPassphrase.Active;
		}

		/// <summary>
		/// Picks a key file name, starting in the user's profile folder and filtered to the listed
		/// extensions. Only an accepted dialog changes txtFile, and the dialog is destroyed either
		/// way.
		/// </summary>
		private void OnFileBrowse(object sender, EventArgs args)
		{
			string[] extensions = new[] { "ppk" };

			FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
				UIResources.lblCancel, ResponseType.Cancel,
				UIResources.lblOpen, ResponseType.Accept)
			{
				Filter = new FileFilter()
			};
			dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

			if (dialog.Run() == (int)ResponseType.Accept)
			{
				txtFile.Text = dialog.Filename;
			}

			dialog.Destroy();
		}

		/// <summary>
		/// Does nothing when there is no key text. Write errors are caught and shown as a message,
		/// and the finally block destroys the dialog on every path, including the early return.
		/// </summary>
		private void OnExport(object sender, EventArgs args)
		{
			if (string.IsNullOrEmpty(txtVwPrivateKey.Buffer.Text))
				return;

			string[] extensions = FilterConsts.PRIVATE_KEY_FILTER_PRI_PPK_ALL;

			FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save,
				UIResources.lblCancel, ResponseType.Cancel,
				UIResources.lblSave, ResponseType.Accept)
			{
				Filter = new FileFilter()
			};
			Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

			try
			{
				if (dialog.Run() == (int)ResponseType.Accept)
				{
					if (string.IsNullOrEmpty(dialog.Filename))
						return;

					bool containsExtension = false;

					// The check ignores case, so "id.PPK" counts as having an extension for "ppk".
					foreach (var ext in extensions)
					{
						if (dialog.Filename.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
						{
							containsExtension = true;
							break;
						}
					}

					// A name that ends with none of the listed extensions gets the second entry of
					// the filter list as its extension, through Path.ChangeExtension.
					File.WriteAllText(containsExtension ? dialog.Filename : System.IO.Path.ChangeExtension(dialog.Filename, extensions[1]), txtVwPrivateKey.Buffer.Text);
				}
			}
			catch (Exception ex)
			{
				UIManager.ShowErrorMessage(ex.Message);
			}
			finally
			{
				dialog.Destroy();
			}
		}

		/// <summary>
		/// The key text is replaced only when the generator window returns Ok and reports a key as
		/// generated; the window is destroyed on every path.
		/// </summary>
		private void OnGenerateKey(object sender, EventArgs args)
		{
			SSHKeyGeneratorWindow window = new SSHKeyGeneratorWindow(connection);
			try
			{
				if (window.Run() != (int)ResponseType.Ok)
					return;

				if (!window.PrivateKeyGenerated)
					return;

				this.txtVwPrivateKey.Buffer.Text = window.PrivateKeyText;
			}
			finally
			{
				window.Destroy();
			}
		}

		private void OnPrivateKeyView(object sender, EventArgs args)
		{
			if (string.IsNullOrEmpty(txtVwPrivateKey.Buffer.Text))
				return;

			// The viewer only gets a copy of the text; nothing it does is read back into the
			// buffer.
			var wnd = new ShowPrivateKeyWindow
			{
				PrivateKeyData = this.txtVwPrivateKey.Buffer.Text
			};

			wnd.Run();

			wnd.Destroy();
		}

		private void OnPrivateKeyPaste(object sender, EventArgs args)
		{
			// Asks for confirmation only when the buffer already has text; an empty buffer is
			// filled with the clipboard text without asking.
			if (!string.IsNullOrEmpty(txtVwPrivateKey.Buffer.Text) && UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOverridePrivateKeyInformations) != System.Windows.Forms.DialogResult.Yes)
				return;

			txtVwPrivateKey.Buffer.Text = ClipboardManager.GetText();
		}

		private void OnPrivateKeyClear(object sender, EventArgs args)
		{
			// Like paste: an empty buffer is cleared without a prompt, and a non-empty one only
			// when the user answers Yes.
			if (!string.IsNullOrEmpty(txtVwPrivateKey.Buffer.Text) && UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToDeletePrivateKeyInformations) != System.Windows.Forms.DialogResult.Yes)
				return;

			txtVwPrivateKey.Buffer.Clear();
		}

		private void OnPrivateKeyDataBrowse(object sender, EventArgs args)
		{
			string[] extensions = new[] { "ppk" };

			FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
				UIResources.lblCancel, ResponseType.Cancel,
				UIResources.lblOpen, ResponseType.Accept)
			{
				Filter = new FileFilter()
			};
			dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
			Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

			if (dialog.Run() == (int)ResponseType.Accept)
			{
				try
				{
					string privateKeyData = File.ReadAllText(dialog.File.Path);
					// TrimEnd removes every trailing character that appears in the newline string,
					// not just one newline. Example: on Linux, "key\n\n" becomes "key". On
					// Windows, a file ending with a lone "\n" fails the EndsWith check and is left
					// as it is.
					if (privateKeyData.EndsWith(Environment.NewLine))
					{
						privateKeyData = privateKeyData.TrimEnd(Environment.NewLine.ToCharArray());
					}

					this.txtVwPrivateKey.Buffer.Text = privateKeyData;
				}
				catch (Exception ex)
				{
					// A read failure is logged and then reported, and the buffer keeps its
					// previous text.
					LogManager.LogSilentError(ex);
					UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheData + "\r\n" + ex.Message);
				}
			}

			dialog.Destroy();
		}
	}
}
