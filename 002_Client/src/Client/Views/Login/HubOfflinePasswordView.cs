/*
 * Asks for a password and uses it to decrypt the encrypted private key held in the supplied
 * encryption context. On OK, the password's UTF-8 bytes go through Argon2 key derivation with
 * parameters decoded from the context, and the derived key decrypts the base64url-decoded key.
 * Only a successful decrypt answers Ok, hides the dialog and fills PrivateKeyBytes. Cancel answers
 * Cancel and hides without touching the key.
 */
using System;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.Cryptography;
using Daldevel.Cryptography.Argon2;
using Daldevel.Hub.Lucid.Clients;
using Gdk;
using GLib;
using Gtk;
namespace Client.Views.Login
{
	using Utils = Daldevel.Cryptography.Utils;
	public class HubOfflinePasswordView : BaseModalDialog
	{
		[Builder.Object] private readonly Label lblInvalidPassword;
		[Builder.Object] private readonly Entry txtPassword;
		private readonly PasswordVisibilityButton visibilityButton;

		public HubOfflinePasswordView(EncryptionContext lucidEncryptionContext) : this(lucidEncryptionContext, Helpers.BuilderHelper.CreateBuilder())
		{
		}

		private HubOfflinePasswordView(EncryptionContext lucidEncryptionContext, Builder builder) : base(builder.GetRawOwnedObject("HubOfflinePasswordWindow"))
		{
			builder.Autoconnect(this);
			Helpers.BuilderHelper.Translate(this);

			this.lblInvalidPassword.Text = Daldevel.RemoteDesktopManager.Properties.MsgResources.InvalidPasswordEntered;

			this.LucidEncryptionContext = lucidEncryptionContext;
		}

		#region Properties

		/// <summary>
		/// Set only by a successful ValidatePassword; it stays null after Cancel or after attempts
		/// that fail.
		/// </summary>
		public byte[] PrivateKeyBytes { get; private set; }

		private bool HideErrorMessage
		{
			set => this.lblInvalidPassword.Visible = !value;
		}

		private EncryptionContext LucidEncryptionContext { get; }

		private string Password
		{
			set => this.txtPassword.Text = value;
			get => this.txtPassword.Text;
		}
		#endregion

		#region Event Handlers

		private void OnCancel(object sender, EventArgs args)
		{
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

		private void OnOk(object sender, EventArgs args)
		{
			// A failed check leaves the dialog open so the user can try again.
			if (!this.ValidatePassword())
			{
				return;
			}

			this.Respond(ResponseType.Ok);
			this.Hide();
		}
		#endregion

		#region Internal Methods

		private bool ValidatePassword()
		{
			try
			{
				var passwordBytes = Utils.StringToUtf8ByteArray(this.Password);
				var encryptedPrivateKeyBytes = Utils.DecodeFromBase64Url(this.LucidEncryptionContext.EncryptedPrivateKey);
				var lucidDeriveParameters = Argon2Parameters.FromByteArray(Utils.DecodeFromBase64Url(this.LucidEncryptionContext.DerivationParams));
				var derivedKeyParams = Managed.DeriveKeyArgon2(passwordBytes, lucidDeriveParameters);
				var privateKeyBytes = Managed.Decrypt(encryptedPrivateKeyBytes, derivedKeyParams);
				// A null result returns false without clearing the field or showing the error
				// label; only the exception path below does that.
				if (privateKeyBytes == null)
				{
					return false;
				}

				this.PrivateKeyBytes = privateKeyBytes;
				return true;
			}
			catch
			{
				// Any exception from decoding, parameter parsing, derivation or decryption clears
				// the entry and shows the invalid password label.
				this.Password = string.Empty;
				this.HideErrorMessage = false;
				return false;
			}
		}

		#endregion
	}
}
