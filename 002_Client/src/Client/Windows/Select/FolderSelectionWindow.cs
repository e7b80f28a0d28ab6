/*
 * A modal dialog for editing a list of folder paths. The constructor keeps the caller's list and
 * copies its entries into the tree view's store. Add and remove change only the store. Save clears
 * that same list and refills it from the store, so the caller's list changes in place only when
 * the dialog responds Apply; Cancel leaves it untouched.
 */
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    public class FolderSelectionWindow:BaseModalDialog
    {
        [Builder.Object] private Button btnAdd;
        [Builder.Object] private Button btnRemove;
        [Builder.Object] private Button btnOk;
        [Builder.Object] private Button btnCancel;
        [Builder.Object] private Image imgAdd;
        [Builder.Object] private Image imgRemove;
        [Builder.Object] private TreeView tvPathsList;

        #region Constructors

        public FolderSelectionWindow(List<string> folderList) : this(folderList, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/FolderSelectionWindow.cs"))
        {
        }

        FolderSelectionWindow(List<string> folderList, Builder builder) : base(builder.GetRawOwnedObject("FolderSelectionWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();
            
            // The same list object is kept, not a copy, which lets Save write the result straight
            // back into the caller's list.
            FolderList = folderList;

            AddFromList(folderList, tvPathsList.Model as ListStore);

            // The add and remove button icons are set in code, after the builder has connected the
            // image widgets.
            this.imgAdd.Pixbuf = ImageResources.RibbonAddSmall;
            this.imgRemove.Pixbuf = ImageResources.RibbonDeleteSmall;
        }
        #endregion

        public List<string> FolderList { get; }

        #region Events Behaviors

        public void AddPath(object sender, EventArgs args)
        {
            var fileChooser = new FileChooserDialog(
                string.Empty,
                UIManager.GetCurrentModalWindow(),
                FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Ok);

            // The chooser opens in the user's home folder.
            fileChooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // Run blocks until the chooser answers. Only an OK with a non-blank path adds a row,
            // and nothing stops the same path from being added twice.
            var respond = fileChooser.Run();

            if (respond == (int)ResponseType.Ok && !string.IsNullOrWhiteSpace(fileChooser.Filename))
            {
                var store = tvPathsList.Model as ListStore;
                store?.AppendValues(fileChooser.Filename);
            }

            // The chooser is destroyed on every outcome, because a new one is created on each add.
            fileChooser.Destroy();
        }

        public void RemovePath(object sender, EventArgs args)
        {
            var store = tvPathsList.Model as ListStore;
            if (store == null)
                return;

            TreeIter iter;

            // Several rows may be selected at once, and all of them are removed.
            var paths = tvPathsList.Selection.GetSelectedRows();

            // Rows are removed from the end of the selected list back to its start. With ascending
            // paths, a removal then never shifts a path still waiting. For example, with rows 1
            // and 3 selected, row 3 goes first, then row 1.
            for (var i = paths.Length; i > 0; i--)
            {
                store.GetIter(out iter, paths[i - 1]);
                store.Remove(ref iter);
            }
        }

        public void Cancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        public void Save(object sender, EventArgs args)
        {
            // Clearing first means rows removed in the dialog also vanish from the caller's list.
            FolderList.Clear();

            tvPathsList.Model.Foreach((model, path, iter) =>
            {
                var text = (string) model.GetValue(iter, 0);
                if (!string.IsNullOrEmpty(text))
                    FolderList.Add(text);

                // Returning false keeps Foreach walking every row. Empty strings were skipped just
                // above.
                return false;
            });

            Respond(ResponseType.Apply);
            Hide();
        }

        #endregion

        #region Private Methods

        private void AddFromList(List<string> list, ListStore store)
        {
            if (store == null)
                return;

            // The list must be non-null; its entries are appended in their existing order.
            foreach (var path in list)
                store.AppendValues(path);
        }

        #endregion
    }
}
