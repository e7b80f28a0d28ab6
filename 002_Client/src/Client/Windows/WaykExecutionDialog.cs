/*
 * Lets the user enter or load a command to run remotely and raises OnExecuteCommand with it. The
 * execution type chosen at construction decides the layout. Wayk keeps the parameter and directory
 * entries, and other types hide them. Types ordered before Shell use a single-line entry; Shell
 * and later types use a multi-line view plus a browse button. On Execute, GetCommand builds a
 * RemoteCommand from whichever input is visible, the event fires, and the dialog responds Ok.
 */
using Daldevel.RemoteDesktopManager;
using Gtk;
using System;
using System.Collections.Generic;
using System.IO;
using Client.Views.Controls.WaykNow;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using File = System.IO.File;
using static Gtk.Builder;

namespace Client.Windows
{
    public class WaykExecutionDialog : BaseModalDialog
    {
        [ObjectAttribute] private readonly Label lblTitle;
        [ObjectAttribute] private readonly Button butExecute;
        [ObjectAttribute] private readonly Button butCancel;
        [ObjectAttribute] private readonly Label lblDescription;
        [ObjectAttribute] private readonly TextView txtCommandMultiLine;
        [ObjectAttribute] private readonly Entry txtCommandSingleLine;
        [ObjectAttribute] private readonly Entry txtParameters;
        [ObjectAttribute] private readonly Entry txtDirectory;
        [ObjectAttribute] private readonly Button butLoadScript;

        private Daldevel.Wayk.Native.NowExecSessionParameters nowExecSessionParameters;
        private WaykRemoteExecutionType type;
        private Action<RemoteCommand> addCommandAction;
        private Delegate commandAction;

        /// <summary>
        /// Maps an execution type to the file filter used by the browse panel. Types missing here
        /// fall back to ALL_FILES_FILTER.
        /// </summary>
        private readonly Dictionary<WaykRemoteExecutionType, string[]> fileNameExtensions =
            new Dictionary<WaykRemoteExecutionType, string[]>()
            {
                { WaykRemoteExecutionType.CMD, FilterConsts.BATCHSCRIPT_FILTER },
                { WaykRemoteExecutionType.BASH, FilterConsts.APPLESCRIPT_FILTER },
                { WaykRemoteExecutionType.PowerShell, FilterConsts.POWERSHELL_FILTER },
                { WaykRemoteExecutionType.Shell, FilterConsts.SHELLSCRIPT_FILTER }
            };

        /// <summary>
        /// The command text is read from whichever input the constructor left visible; the
        /// single-line entry wins when shown.
        /// </summary>
        private string commandText => !txtCommandSingleLine.Visible
            ? txtCommandMultiLine.Buffer.Text
            : txtCommandSingleLine.Text;

        public delegate void OnExecuteCommandHandler(RemoteCommand command, string parameters, string directory);

        public event OnExecuteCommandHandler OnExecuteCommand;

        public WaykExecutionDialog(
            string title,
            string description,
            string execText,
            string cancelText,
            WaykRemoteExecutionType type) : this(title, description, execText, cancelText, Helpers.BuilderHelper.CreateBuilder(), type)
        {
        }

        private WaykExecutionDialog(
            string title,
            string description,
            string execText,
            string cancelText,
            Builder builder, WaykRemoteExecutionType type)
            : base(builder.GetRawOwnedObject("WaykExecutionDialog"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            this.type = type;

            lblTitle.Text = title;
            lblDescription.Text = description;

            butCancel.Label = cancelText;
            butExecute.Label = execText;
            butLoadScript.Label = UIResources.butBrowse;

            txtCommandSingleLine.PlaceholderText = title;
            txtParameters.PlaceholderText = UIResources.lblParameters;
            txtDirectory.PlaceholderText = UIResources.lblDirectory;

            // The lambda captures the constructor's type argument, which is also stored in the
            // field.
            butLoadScript.Clicked += (sender, args) => { butLoadScript_Clicked(type); };

            if (type != WaykRemoteExecutionType.Wayk)
            {
                txtParameters.Hide();
                txtDirectory.Hide();
            }

            // Relies on the enum's numeric order: every type below Shell gets the single-line
            // layout and returns early. Only Shell and later types reach the hide of the
            // single-line entry.
            if (type < WaykRemoteExecutionType.Shell)
            {
                txtCommandMultiLine.Hide();
                butLoadScript.Hide();
                return;
            }

            txtCommandSingleLine.Hide();
        }

        private RemoteCommand GetCommand()
        {
            RemoteCommand command = new RemoteCommand
            {
                Type = type
            };

            // Single-line types always send the text as-is under the custom name. For multi-line
            // types, text naming an existing file is treated as a script path. Example:
            // "/home/u/run.sh", if it exists, becomes CommandName "/home/u/run.sh" with the file's
            // contents as Command.
            if (type < WaykRemoteExecutionType.Shell || !File.Exists(commandText))
            {
                command.CommandName = UIResources.lblCustom;
                command.Command = commandText;
                return command;
            }

            command.CommandName = commandText;
            command.Command = File.ReadAllText(commandText);

            return command;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }

        private void OnExecute(object sender, EventArgs args)
        {
            var command = GetCommand();
            // The event fires before Respond, passing the parameter and directory texts even when
            // those entries are hidden.
            OnExecuteCommand?.Invoke(command, txtParameters.Text, txtDirectory.Text);
            Respond(Gtk.ResponseType.Ok);
            Hide();
        }

        private void butLoadScript_Clicked(WaykRemoteExecutionType type)
        {
            string[] filterList = fileNameExtensions.TryGetValue(type, out string[] value)
                ? value
                : FilterConsts.ALL_FILES_FILTER;

            // The open panel starts in the user's personal folder.
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            UIManager.ShowOpenPanel(filterList, false, delegate(string[] strings)
            {
                // The first selected path is written into the multi-line view. An empty selection
                // keeps the current text. The path is later read as a file by GetCommand.
                txtCommandMultiLine.Buffer.Text = strings.Length > 0 ? strings[0] : txtCommandMultiLine.Buffer.Text;
            }, directory);
        }
    }
}
