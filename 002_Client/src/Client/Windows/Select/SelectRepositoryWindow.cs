/*
 * Lets the user choose a repository from a filterable list. The constructor adds one row per
 * repository to the ListStore that sits under the tree view's TreeModelFilter, and preselects the
 * row whose ID matches the initial selection. The search text is kept in upper case and applied
 * through VisibleFunc. Each selection change updates Repository and whether OK is enabled, and OK
 * or a double-click closes the dialog with Ok while a row is selected.
 */
using System;
using System.Linq;

using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows.Select
{
    public class SelectRepositoryWindow : BaseModalDialog
    {
        /// <summary>
        /// Column positions in the ListStore: the name is at 1 and the RepositoryEntity is at 2.
        /// </summary>
        private const int NAME_COL_INDEX = 1;
        private const int OBJECT_COL_INDEX = 2;

#pragma warning disable 649
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly SearchEntry seSearchRepo;
        [Builder.Object] private readonly TreeView tvRepositories;
#pragma warning restore 649

        public SelectRepositoryWindow(RepositoryEntity[] repositories, RepositoryEntity initialSelection)
            : this(repositories, initialSelection, BuilderHelper.CreateBuilder()) { }

        private SelectRepositoryWindow(RepositoryEntity[] repositories, RepositoryEntity initialSelection, Builder builder) : base(builder.GetRawOwnedObject(nameof(SelectRepositoryWindow)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            //Update treeview models
            if (!(this.tvRepositories.Model is TreeModelFilter filteringModel) || !(filteringModel.ChildModel is ListStore repositoriesModel))
                return;

            filteringModel.VisibleFunc = this.VisibleFunc;
            var image = ImageResources.RibbonRepositoryLarge.ToPixbuf();
            foreach (var repo in repositories)
            {
                // The values are added in column order: the image, then the name at
                // NAME_COL_INDEX, then the entity at OBJECT_COL_INDEX.
                var repoIter = repositoriesModel.AppendValues(image, repo.Name, repo, 5, 5, 13000);
                if (repo.ID == initialSelection?.ID)
                {
                    this.tvRepositories.Selection.SelectIter(repoIter);
                }
            }
        }
        
        public RepositoryEntity Repository { get; private set; }
        private string SearchText { get; set; }

        private bool VisibleFunc(ITreeModel model, TreeIter iter)
        {
            // Rows without a name are always hidden. SearchText is already in upper case, so
            // "prod" becomes "PROD" and matches "Production".
            if (!(model.GetValue(iter, NAME_COL_INDEX) is string name) || string.IsNullOrEmpty(name)) return false;
            return string.IsNullOrEmpty(SearchText) || name.ToUpper().Contains(SearchText);
        }

        /// <summary>
        /// ConnectBefore makes this handler run before the tree view's own handling. Only a
        /// double-click over a row passes the checks and calls OnOk.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            var eventButton = args.Event;
            var mouseX = (int)eventButton.X;
            var mouseY = (int)eventButton.Y;
            if (eventButton.Type != Gdk.EventType.TwoButtonPress) return;
            if (!this.tvRepositories.GetPathAtPos(mouseX, mouseY, out var path)) return;
            this.OnOk(this, EventArgs.Empty);
        }

        /// <summary>
        /// Repository is cleared so a caller that reads it after Cancel gets null.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.Repository = null;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Without a selection OK does nothing. Repository has already been set by
            // OnSelectionChanged.
            if (!this.tvRepositories.Selection.GetSelected(out _)) return;
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            if (!(sender is SearchEntry searchRepo)) return;
            // Refilter runs VisibleFunc again for each row with the new text.
            this.SearchText = searchRepo.Text.ToUpper();
            (this.tvRepositories.Model as TreeModelFilter)?.Refilter();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // The iter belongs to the filter model, so the entity is read from column 2 of that
            // model.
            this.Repository = this.tvRepositories.Selection.GetSelected(out var model, out var iter)
                ? (RepositoryEntity) model.GetValue(iter, OBJECT_COL_INDEX)
                : null;

            this.butOk.Sensitive = this.Repository != null;
        }
    }

}
