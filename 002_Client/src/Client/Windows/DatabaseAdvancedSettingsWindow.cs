/*
 * Edits advanced data source settings held as key=value text: the setter turns the text into one
 * row per allowed key in a two-column tree store, cell edits update the value column, and the
 * getter writes the rows with a value back as lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class DatabaseAdvancedSettingsWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private TreeStore dataSourceStore;

        public DatabaseAdvancedSettingsWindow(string[] availableSettings) : 
            this(availableSettings, BuilderHelper.CreateBuilder())
        {
        }

        private DatabaseAdvancedSettingsWindow(string[] availableSettings, Builder builder) : base(builder.GetRawOwnedObject("DatabaseAdvancedSettingsWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // AvailableSettings is set here, so it is in place before a caller assigns
            // AdvancedSettings, whose setter reads it.
            AvailableSettings = availableSettings;
        }

        public string[] AvailableSettings { get; }

        public string AdvancedSettings
        {
            get
            {
                var text = new StringBuilder();
                if (!dataSourceStore.GetIterFirst(out TreeIter iter))
                {
                    return string.Empty;
                }

                do
                {
                    // Column 0 holds the key and column 1 the value; rows with a blank or
                    // whitespace value are left out, so clearing a cell removes that setting from
                    // the text.
                    string value = (string)dataSourceStore.GetValue(iter, 1);

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // AppendLine ends every line with the platform newline, the last one
                        // included.
                        text.AppendLine((string)dataSourceStore.GetValue(iter, 0) + "=" + value);
                    }
                }
                while (dataSourceStore.IterNext(ref iter));

                return text.ToString();
            }
            set => BuildTreeView(value);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnValueEdited(object sender, EditedArgs args)
        {
            // The cell renderer reports the edited row as a path string, which is turned back into
            // an iterator for the store.
            dataSourceStore.GetIterFromString(out TreeIter iter, args.Path);
            dataSourceStore.SetValue(iter, 1, args.NewText);
        }

        private void BuildTreeView(string value)
        {
            var advValues = new Dictionary<string, string>();
            foreach (var splittedLine in value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The line is split at the first '=' only, so the value keeps any further '='.
                // A line without '=' gets an empty value, and a repeated key keeps its last value.
                var pair = splittedLine.Split(new[] { '=' }, 2);
                advValues[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }

            // Only keys in AvailableSettings become rows, in that order: keys in the text that are
            // not listed are dropped, listed keys absent from the text get an empty value, and
            // rows are appended to whatever the store already holds.
            foreach (var key in AvailableSettings)
            {
                string availableValue = advValues.ContainsKey(key) ? advValues[key] : string.Empty;
                dataSourceStore.AppendValues(key, availableValue);
            }
        }
    }
}
