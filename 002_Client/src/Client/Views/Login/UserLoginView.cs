/*
 * Modal dialog that collects a username, a password and an optional domain, appending the
 * connection name to the title when one is given. The password field is wrapped in a PasswordEntry
 * paired with the visibility toggle button from the same builder. OnTextChange enables OK only
 * while both username and password are non-empty.
 */
using System;
using Client.Helpers;
using Client.Windows;
using Gtk;

namespace Client.Views.Login
{
	public class UserLoginView : BaseModalDialog
	{
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Label lblDomain;
		[Builder.Object] private readonly Entry txtDomain;
		[Builder.Object] private readonly Button butOk;
		private readonly Controls.PasswordEntry txtPassword;

		public UserLoginView(string connectionName = null) : this(connectionName, BuilderHelper.CreateBuilder())
		{
		}

		private UserLoginView(string connectionName, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			Helpers.BuilderHelper.Translate(this);

			if (!string.IsNullOrEmpty(connectionName))
			{
				this.Title += $" - {connectionName}";
			}

			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butTogglePasswordVisibility"));
			this.txtPassword = new Controls.PasswordEntry(
				builder.GetRawOwnedObject("txtPassword"),
				builder.GetObject("butTogglePasswordVisibility") as Button);
		}

		#region Properties

		public string Username
		{
			// A null value is stored as an empty string.
			set => this.txtUsername.Text = value ?? string.Empty;
			get => this.txtUsername.Text;
		}

		public string Password
		{
			get => this.txtPassword.Password;
		}

		public string Domain
		{
			set => this.txtDomain.Text = value ?? string.Empty;
			get => this.txtDomain.Text;
		}

		/// <summary>
		/// The domain label and entry are shown or hidden together; the getter reads only the
		/// entry.
		/// </summary>
		public bool IsDomainVisible
		{
			get => this.txtDomain.Visible;
			set
			{
				this.txtDomain.Visible = value;
				this.lblDomain.Visible = value;
			}
		}
		#endregion

		#region Event Handlers

		public void OnTextChange(object sender, EventArgs args)
		{
			// Example: username "admin" with an empty password leaves OK disabled.
			this.butOk.Sensitive = !string.IsNullOrEmpty(this.Username) && !string.IsNullOrEmpty(this.Password);
		}
		#endregion
	}
}
