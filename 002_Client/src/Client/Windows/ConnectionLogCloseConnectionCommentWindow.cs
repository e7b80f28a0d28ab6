/*
 * Modal dialog for the comment and ticket number recorded when a connection closes, with start and
 * end times shown. IsRequired, IsTicketRequired and each comment or ticket edit rerun
 * SetControlStates, which gates OK and disables Cancel while anything is required. On OK, a
 * non-empty, editable comment is added to the shared close-comment recent list and the options are
 * saved. The last comment button refills the text from the first entry of that list.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;
using Daldevel.RemoteDesktopManager;
using Client.Windows.ConnectionSettings;
using Client.Views.Connections.CredentialSettings;
using Daldevel.RemoteDesktopManager.Business;
using Pango;

namespace Client.Windows
{
	public partial class ConnectionLogCloseConnectionCommentWindow : BaseModalDialog
	{
		[Builder.ObjectAttribute] private readonly Label lblTitle;
		[Builder.ObjectAttribute] private readonly Entry txtName;
		[Builder.ObjectAttribute] private readonly Entry txtStart;
		[Builder.ObjectAttribute] private readonly Entry txtEnd;
		[Builder.ObjectAttribute] private readonly Entry txtTicketNumber;
		[Builder.ObjectAttribute] private readonly TextView txtComment;
		[Builder.ObjectAttribute] private readonly Button butCancel;
		[Builder.ObjectAttribute] private readonly Button butOk;
		[Builder.ObjectAttribute] private readonly Button butLastComment;

		/// <summary>
		/// These are set through IsRequired and IsTicketRequired so that the button states are
		/// recomputed. Writing the fields directly would leave OK and Cancel stale.
		/// </summary>
		private bool isRequired;
		private bool isTicketRequired;
		
		
		public ConnectionLogCloseConnectionCommentWindow(DateTime? startDateTime, DateTime? endDateTime, bool readOnly = false) : this(startDateTime,endDateTime,readOnly, BuilderHelper.CreateBuilder())
		{
			
		}
		private ConnectionLogCloseConnectionCommentWindow(DateTime? startDateTime, DateTime? endDateTime, bool readOnly, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			
			BuilderHelper.Translate(this);

			// Read-only mode disables editing and hides the recent-comment button. It also stops
			// OnOk from saving the comment, because txtComment is then insensitive.
			if (readOnly)
			{
				this.lblTitle.Text = UIResources.lblViewEntryComment;
				this.txtComment.Sensitive = false;
				this.txtTicketNumber.Sensitive = false;
				this.butLastComment.Visible = false;
			}
			else
			{
				// The button is usable only when the recent list's first entry has text, and that
				// text becomes its tooltip.
				this.butLastComment.Sensitive = !string.IsNullOrEmpty(OptionExtension.LastClosePromptMru.First);
				if (this.butLastComment.Sensitive)
				{
					this.butLastComment.TooltipText = OptionExtension.LastClosePromptMru.First;
				}
			}

			this.txtStart.Text = startDateTime.ToText();
			this.txtEnd.Text = endDateTime.ToText();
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

		public void DisableEditTicketNumber()
		{
			this.txtTicketNumber.Sensitive = false;
		}

		/// <summary>
		/// Treats null, empty and whitespace text as empty: a value made only of line breaks and
		/// spaces trims to nothing.
		/// </summary>
		private static bool IsEmpty(string s)
		{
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
			this.txtComment.Buffer.Text = OptionExtension.LastClosePromptMru.First;
		}

		private void OnOk(object sender, EventArgs args)
		{
			if (!IsEmpty(Comment) && this.txtComment.Sensitive)
			{
				OptionExtension.LastClosePromptMru.Add(Comment);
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
			// OK needs each required field to be non-empty. For example, with only IsRequired set,
			// a blank comment disables OK whatever the ticket holds. Cancel is disabled as soon as
			// either field is required.
			this.butOk.Sensitive = (!IsEmpty(Comment) || !isRequired) && (!IsEmpty(TicketNumber) || !isTicketRequired);
			this.butCancel.Sensitive = !isRequired && !isTicketRequired;
		}
	}
}
