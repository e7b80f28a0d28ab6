/*
 * Modal dialog for the comment and ticket number asked for when a connection is opened or
 * credentials are viewed, with the title switched for the credentials case. IsRequired,
 * IsTicketRequired and each comment or ticket edit rerun SetControlStates to gate OK. OK saves a
 * non-empty, editable comment to the shared open-comment recent list and persists the options. The
 * last comment button copies that list's first entry back in.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public partial class ConnectionLogOpenConnectionCommentWindow : BaseModalDialog
	{
		[Builder.ObjectAttribute] private readonly Button butLastComment;
		[Builder.ObjectAttribute] private readonly Button butOk;
		[Builder.ObjectAttribute] private readonly Label lblTitle;
		[Builder.ObjectAttribute] private readonly TextView txtComment;
		[Builder.ObjectAttribute] private readonly Entry txtName;
		[Builder.ObjectAttribute] private readonly Entry txtTicketNumber;

		private bool isRequired;
		private bool isTicketRequired;
		
		
		public ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment = false, bool readOnly = false) : this(isOpenCredentialComment,readOnly, BuilderHelper.CreateBuilder())
		{
			
		}
		private ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment, bool readOnly, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);

			if (isOpenCredentialComment)
			{
				this.lblTitle.Text = UIResources.lblCredentialsViewedComment;
			}
			// Read-only mode disables editing and hides the recent-comment button. The button's
			// sensitivity is still set below, but a hidden button cannot be clicked.
			this.txtComment.Sensitive = !readOnly;
			this.txtTicketNumber.Sensitive = !readOnly;
			this.butLastComment.Visible = !readOnly;
			this.butLastComment.Sensitive = !string.IsNullOrEmpty(OptionExtension.LastOpenPromptMru.First);
			if (this.butLastComment.Sensitive)
			{
				this.butLastComment.TooltipText = OptionExtension.LastOpenPromptMru.First;
			}
		}

		public string Comment
		{
			get => this.txtComment.Buffer.Text;
			set => this.txtComment.Buffer.Text = value;
		}

		public bool IsRequired
		{
			get => isRequired;
			set
			{
				isRequired = value;
				SetControlStates();
			}
		}

		public bool IsTicketRequired
		{
			get => isTicketRequired;
			set
			{
				isTicketRequired = value;
				SetControlStates();
			}
		}

		public string Name
		{
			get => this.txtName.Text;
			set => this.txtName.Text = value;
		}

		public string TicketNumber
		{
			get => this.txtTicketNumber.Text;
			set => this.txtTicketNumber.Text = value;
		}

		private static bool IsEmpty(string s)
		{
			// Line breaks become spaces before trimming, so text made only of breaks and spaces
			// counts as empty.
			return s == null || string.IsNullOrEmpty(s.Replace("\r\n", " ").Trim());
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void OnCommentChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}

		private void OnLastComment(object sender, EventArgs args)
		{
			this.txtComment.Buffer.Text = OptionExtension.LastOpenPromptMru.First;
		}

		private void OnOk(object sender, EventArgs args)
		{
			// The Sensitive check keeps read-only views from adding the displayed comment to the
			// recent list.
			if (!IsEmpty(Comment) && this.txtComment.Sensitive)
			{
				OptionExtension.LastOpenPromptMru.Add(Comment);
				OptionManager.SaveOptionExtension();
			}

			Respond(ResponseType.Ok);
			Hide();
		}

		private void OnTicketChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}

		private void SetControlStates()
		{
			// Both conditions must hold. For example, a required but empty ticket keeps OK
			// disabled even with a comment typed. Unlike the close dialog, Cancel is never
			// disabled here.
			this.butOk.Sensitive = (!IsEmpty(Comment) || !isRequired) && (!IsEmpty(TicketNumber) || !isTicketRequired);
		}
	}
}
