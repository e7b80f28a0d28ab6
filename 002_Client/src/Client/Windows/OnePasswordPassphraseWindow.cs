/*
 * Collects a database value and a password from the user. The caller can preset Database and read
 * it back, and Password returns the typed text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Windows
{
	public class OnePasswordPassphraseWindow : BaseModalDialog
	{
		#region Private Members
		[Builder.Object] private readonly Entry txtDatabase;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Button butOk;
		#endregion

		#region Constructors
		public OnePasswordPassphraseWindow() : this(BuilderHelper.CreateBuilder())
		{
		}
		private OnePasswordPassphraseWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}
		#endregion

		#region Properties
		public string Database
		{
			get { return this.txtDatabase.Text; }
			set { this.txtDatabase.Text = value; }
		}

		public string Password
		{
			get { return this.txtPassword.Text; }
		}
		#endregion

		#region Events

		/// <summary>
		/// OK is enabled only while the password entry has text. Its state before the first change
		/// is not set here.
		/// </summary>
		private void OnPasswordChange(object sender, EventArgs args)
		{
			this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtPassword.Text);
		}
		#endregion
	}
}
