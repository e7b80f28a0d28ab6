/*
 * Shows the result of a finished remote command in a modal dialog. The title is the command type's
 * name followed by the translated "completed" text in parentheses. The command text and its output
 * fill two text views, and Close responds with ResponseType.Close and hides the dialog.
 */
using Client.Views.Controls.WaykNow;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaykRemoteExecutionResultDialog : BaseModalDialog
    {
        [ObjectAttribute] private readonly Label lblTitle;
        [ObjectAttribute] private readonly Label lblOutput;
        [ObjectAttribute] private readonly TextView txtCommand;
        [ObjectAttribute] private readonly TextView txtOutput;
        [ObjectAttribute] private readonly Button butClose;

        private RemoteCommand command;

        public WaykRemoteExecutionResultDialog(RemoteCommand command) : this(command, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private WaykRemoteExecutionResultDialog(RemoteCommand command, Builder builder) : base(builder.GetRawOwnedObject("WaykRemoteExecutionResultDialog"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            this.command = command;

            butClose.Label = UIResources.butClose;

            // The enum is converted by name. For example, a PowerShell command is titled
            // "PowerShell (" plus lblCompleted plus ")".
            lblTitle.Text = this.command.Type + " (" + UIResources.lblCompleted + ")";
            lblOutput.Text = UIResources.lblOutput;

            txtCommand.Buffer.Text = this.command.Command;
            // A null Output comes from the caller's RemoteCommand; nothing here fills it in.
            txtOutput.Buffer.Text = this.command.Output;
        }

        private void OnClose(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Close);
            Hide();
        }
    }
}
