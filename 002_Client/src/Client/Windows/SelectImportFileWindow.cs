/*
 * Builds a list of files to import and lets the user choose the root or the current folder as the
 * destination. OnAdd appends files picked in a multi-select file chooser, OnRemove drops the
 * selected row, and OnSelectionChange keeps the remove button enabled only while a row is
 * selected. Callers read the result through FilesList and SelectedFolder.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Builder = Gtk.Builder;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{
    public class SelectImportFileWindow : BaseModalDialog
    {
        [Builder.Object] private readonly RadioButton radImportInRoot;
        [Builder.Object] private readonly RadioButton radImportInFolder;
        [Builder.Object] private readonly Label lblFolderName;
        [Builder.Object] private readonly Button butRemove;
        [Builder.Object] private readonly TreeView treeImports;
        [Builder.Object] private readonly ListStore storeImports;

        public SelectImportFileWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private SelectImportFileWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.lblFolderName.Text = string.Empty;
        }

        /// <summary>
        /// Returns the paths from column 0 in store order; duplicates added across several OnAdd
        /// calls are kept.
        /// </summary>
        public string[] FilesList
        {
            get
            {
                var files = new List<string>();

                this.storeImports.Foreach((model, path, iter) =>
                {
                    files.Add((string)model.GetValue(iter, 0));
                    return false;
                });

                return files.ToArray();
            }
        }

        public string CurrentFolder
        {
            get => this.lblFolderName.Text;
            set
            {
                this.lblFolderName.Text = value;
                // The folder option can only be picked once a non-empty folder name is set.
                this.radImportInFolder.Sensitive = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Empty when the root option is chosen, so callers get a folder name only for the folder
        /// option.
        /// </summary>
        public string SelectedFolder => this.radImportInFolder.Active ? this.CurrentFolder : string.Empty;

        public string[] ImportFilter { get; set; }

        private void OnAdd(object sender, EventArgs args)
        {
            // Falls back to the application descriptor's filter only when none was assigned, and
            // keeps it for later calls.
            ImportFilter ??= ApplicationManager.Descriptor.ImportFilter;

            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter(),
                SelectMultiple = true
            };

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // All extensions go into one filter; an extension csv becomes the pattern *.csv.
            Array.ForEach(this.ImportFilter, ext =>
            {
                dialog.Filter.AddPattern("*." + ext);
            });

            try
            {
                if (dialog.Run() != (int)ResponseType.Accept)
                    return;

                dialog.Filenames.ForEach(filename => this.storeImports.AppendValues(filename));
            }
            finally
            {
                // The dialog is destroyed on accept, cancel or exception, including the early
                // return.
                dialog.Destroy();
            }
        }

        private void OnRemove(object sender, EventArgs args)
        {
            if (!this.treeImports.Selection.GetSelected(out var treeIter))
                return;

            this.storeImports.Remove(ref treeIter);
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butRemove.Sensitive = this.treeImports.Selection.GetSelected(out _);
        }
    }
}
