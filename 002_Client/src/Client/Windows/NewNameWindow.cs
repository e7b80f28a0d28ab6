/*
 * Prompts for a name and enables OK only while the typed name is non-empty and differs from the
 * starting name. Callers set the header text, image, label and OldName, and setting OldName also
 * fills the entry. Every text change re-runs SetControlStates, and NewName returns the entry text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Windows
{
	public class NewNameWindow : BaseModalDialog
	{
		#region Private Members
		[Builder.Object] private readonly Image imgTitle;
		[Builder.Object] private readonly Label lblTitle;
		[Builder.Object] private readonly Label lblName;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Button butOk;

		private string oldName = string.Empty;
		#endregion

		#region Constructors
		public NewNameWindow() : this(BuilderHelper.CreateBuilder())
		{
		}
		private NewNameWindow(Builder builder) : base(builder.GetRawOwnedObject("NewNameWindow"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			SetControlStates();
		}
		#endregion

		#region Properties

		public string HeaderTitle
		{
			set { this.lblTitle.Text = value; }
		}

		public Pixbuf HeaderImage
		{
			set { this.imgTitle.Pixbuf = value; }
		}

		public bool HideText
		{
			// Setting this to true masks the typed characters.
			set { this.txtName.Visibility = !value; }
		}

		public string Label
		{
			set { this.lblName.Text = value; }
		}

		public string NewName
		{
			get { return this.txtName.Text; }
		}

		public string OldName
		{
			get { return this.oldName; }
			// oldName is assigned before the entry text, so a text-changed callback fired by this
			// assignment compares against the new starting name. With OldName set to "Alpha", the
			// entry shows "Alpha" and OK stays disabled until the text is edited.
			set { this.oldName = value; this.txtName.Text = value; }
		}
		#endregion

		#region Protected Methods

		private void SetControlStates()
		{
			// An empty entry and an unchanged name both keep OK disabled.
			this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtName.Text) && this.txtName.Text != this.oldName;
		}

		#endregion Protected Methods

		#region Events

		private void OnTextChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}

		#endregion Events
	}
}
