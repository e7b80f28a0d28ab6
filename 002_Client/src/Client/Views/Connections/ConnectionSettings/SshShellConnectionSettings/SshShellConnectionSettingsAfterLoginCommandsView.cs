using System;
using System.Collections.Generic;
using Client.Helpers;
using Gtk;
using Client;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

using GLib;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// Settings page for the commands sent after login: an ordered list of commands, a delay and
    /// whether Enter follows each one.
    /// </summary>
    public class SshShellConnectionSettingsAfterLoginCommandsView : BaseSshShellConnectionSettingsView
    {
        // Store indices
        private const int COMMAND_INDEX = 0;

        // Private Variables
        [UI] private readonly CheckButton ckbAutomaticEnter = null;
        [UI] private readonly SpinButton spinDelay = null;
        [UI] private readonly TreeView treeCommands = null;
        [UI] private readonly TreeStore commandStore = null;
        [UI] private readonly Entry txtCommand = null;
        [UI] private readonly Button butAdd = null;
        [UI] private readonly Button butRemove = null;

        /// <summary>
        /// The builder is built here and passed on, so the widgets exist before Autoconnect binds
        /// the [UI] fields.
        /// </summary>
        public SshShellConnectionSettingsAfterLoginCommandsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        // This constructor is required to avoid resources ambiguity.
        // As these views can be used for multiple connections that inherit their parent protocol settings (defined in another <Connection> node), 
        // resources files can cause conflict and throw a build error if resources in XAML have the same name.
        // Therefore, we reuse the same resource for every similar protocol settings views in our app. It also prevent to duplicate multiple Strings [Please update this documentation 
        // if you are planning to move or refactor this class or if a better sample of instruction could be found.Thank you]
        private SshShellConnectionSettingsAfterLoginCommandsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();
            // The store is filled only here, so the list shows exactly the commands saved on the
            // connection.
            this.LoadSettings(connection);
        }

        // Commands
        private string SelectedCommand
        {
            get
            {
                // Returns null when nothing is selected, which the Remove button's sensitivity
                // depends on.
                return treeCommands.Selection.GetSelected(out ITreeModel model, out TreeIter iter) ? model.GetValue(iter, COMMAND_INDEX)?.ToString() : null;
            }
        }

        public override bool Save(Connection connection)
        {
            // Macros
            List<string> macros = new List<string>();
            // The store is flat, so walking top-level rows with IterNext visits every command in
            // display order.
            if (commandStore.GetIterFirst(out TreeIter headerIter))
            {
                do
                {
                    macros.Add(commandStore.GetValue(headerIter, COMMAND_INDEX)?.ToString());
                } while (commandStore.IterNext(ref headerIter));
            }
            // An empty list is saved as an empty array, never null.
            connection.Terminal.AfterConnectMacros = macros.IsEmpty() ? new string[0] : macros.ToArray();

            // Settings
            connection.Terminal.AfterConnectMacroEnterAfterCommand = ckbAutomaticEnter.Active;
            // The spin button's value is stored as a whole number.
            connection.Terminal.AfterConnectMacroDelay = spinDelay.ValueAsInt;

            return true;
        }

        // Restore values from the model and update UI related to these changes
        private void LoadSettings(Connection connection)
        {
            connection.Terminal.AfterConnectMacros.ForEach(value =>
            {
                // Each command becomes one row with a single column at COMMAND_INDEX.
                commandStore.AppendValues(new[] {value});
            });
            ckbAutomaticEnter.Active = connection.Terminal.AfterConnectMacroEnterAfterCommand;
            spinDelay.Value = connection.Terminal.AfterConnectMacroDelay;
        }

        private void OnAddCommand(object sender, EventArgs args)
        {
            // Preconditions
            if (string.IsNullOrEmpty(txtCommand.Text))
            {
                // Empty text adds no row; duplicates are still accepted.
                return;
            }

            // Main
            commandStore.AppendValues(txtCommand.Text);
            // Clearing the entry also disables Add through the text-changed handler.
            txtCommand.Text = string.Empty;
        }

        private void OnRemoveCommand(object sender, EventArgs args)
        {
            if (treeCommands.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                // Does nothing when no row is selected.
                commandStore.Remove(ref iter);
            }
        }

        private void OnCommandTextChange(object sender, EventArgs args)
        {
            butAdd.Sensitive = !string.IsNullOrEmpty(txtCommand.Text);
        }

        private void OnCommandSelected(object sender, EventArgs args)
        {
            butRemove.Sensitive = SelectedCommand != null;
        }
    }
}
