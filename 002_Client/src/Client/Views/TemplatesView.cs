/*
 * Shows remote desktop templates in two GTK trees, one for shared (database) templates and one for
 * local ones, each on its own notebook page. RefreshList fills the tree stores and groups
 * templates under top-level folder rows. The templates come either from TemplateManager, filtered
 * by the Only, Hide and UseIn flags, or from the Templates array. Each row holds an icon, name,
 * description, the template object and a visibility flag; the Filter setter writes that flag, the
 * filter models hide rows by it, and the sort models put folders first. Selection is read and
 * restored by template ID through the tree that CurrentTree picks.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Client.Helpers;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Client.Views
{
    public class TemplatesView : Grid
    {
        /// <summary>
        /// Returns the template of the selected row in the active tree. It returns null when no
        /// tree is active, when nothing is selected, or when the selected row is a folder row,
        /// whose value column is null.
        /// </summary>
        public Daldevel.RemoteDesktopManager.Business.Connection CurrentTemplate
        {
            get
            {
                if (CurrentTree != null && CurrentTree.Selection.GetSelected(out var treeModel, out var iter))
                    return treeModel.GetValue(iter, MODEL_VALUE_COLUMN_ID) as Daldevel.RemoteDesktopManager.Business.Connection;

                return null;
            }
        }

        /// <summary>
        /// Checks the hide flags before the notebook page, because hiding a tab removes a page and
        /// shifts the remaining one to index 0. When both are hidden there is no tree.
        /// </summary>
        public Gtk.TreeView CurrentTree
        {
            get
            {
                if (hideLocalTemplates && hideSharedTemplates)
                    return null;

                if (hideLocalTemplates)
                    return tvTemplateDatabase;

                if (hideSharedTemplates)
                    return tvTemplateLocal;

                return noteBook.CurrentPage == PAGE_DATABASE ? tvTemplateDatabase : tvTemplateLocal;
            }
        }

        public string Filter
        {
            get => filter ?? string.Empty;
            // Walks both underlying stores rather than the filtered models, so rows that are
            // already hidden are tested again. Both trees are then expanded so that matches inside
            // folders stay in view.
            set
            {
                filter = value;

                Gtk.TreeModelForeachFunc function = (Gtk.ITreeModel model, Gtk.TreePath path, Gtk.TreeIter iter) =>
                {
                    // A null or empty filter makes every row visible again.
                    if (string.IsNullOrEmpty(filter))
                    {
                        model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                    }
                    else
                    {
                        var name = model.GetValue(iter, MODEL_NAME_COLUMN_ID) as string;
                        var description = model.GetValue(iter, MODEL_DESCRIPTION_COLUMN_ID) as string;

                        // A row missing a name or description is left as it is. Folder rows have
                        // an empty description, not null, so they are still tested.
                        if (name == null || description == null)
                            return false;

                        // This is a case-insensitive substring test on the name or the
                        // description; for example, filter "rdp" matches a template named "Office
                        // RDP". Folder rows are tested on their folder name.
                        bool visible = name.ToUpper().Contains(filter.ToUpper()) || description.ToUpper().Contains(filter.ToUpper());

                        // A matching template forces its folder row visible. Foreach visits a
                        // parent before its children, so the folder's own result is written first
                        // and can then be overridden; a later sibling that does not match does not
                        // hide it again.
                        if (visible && model.IterParent(out var parentIter, iter))
                        {
                            model.SetValue(parentIter, MODEL_VISIBLE_COLUMN_ID, true);
                        }

                        model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, visible);
                    }
                    return false;
                };
                storeTemplateDatabase.Foreach(function);
                storeTemplateLocal.Foreach(function);
                tvTemplateDatabase.ExpandAll();
                tvTemplateLocal.ExpandAll();
            }
        }

        public bool HideCredentialTemplates { get; set; }

        /// <summary>
        /// Reads the mode from the database tree only; the setter keeps both trees in the same
        /// mode.
        /// </summary>
        public bool MultiSelect
        {
            get => tvTemplateDatabase.Selection.Mode == SelectionMode.Multiple;
            set
            {
                tvTemplateDatabase.Selection.Mode = value ? SelectionMode.Multiple : SelectionMode.Single;
                tvTemplateLocal.Selection.Mode = value ? SelectionMode.Multiple : SelectionMode.Single;
            }
        }

        public bool OnlyShowGroupTemplates { get; set; }

        public bool OnlyShowRDPTemplates { get; set; }

        /// <summary>
        /// Collects the IDs of all selected rows in the active tree and skips folder rows. It
        /// returns an empty array when no tree is active or nothing is selected.
        /// </summary>
        public Guid[] SelectedTemplatesID
        {
            get
            {
                List<Guid> ids = new List<Guid>();
                if (CurrentTree == null)
                    return ids.ToArray();

                // The paths refer to the model that treeModel returns, so they can be turned into
                // iters directly.
                var paths = CurrentTree.Selection.GetSelectedRows(out var treeModel);
                
                if (paths.IsEmpty())
                    return ids.ToArray();

                foreach (var path in paths)
                {
                    treeModel.GetIter(out var iter, path);

                    var connection = treeModel.GetValue(iter, MODEL_VALUE_COLUMN_ID) as Daldevel.RemoteDesktopManager.Business.Connection;

                    if (connection != null)
                        ids.Add(connection.ID);
                }

                return ids.ToArray();
            }
            set
            {
                // Clears the old selection first, because SelectConnections only adds to the
                // selection; a null or empty value therefore leaves nothing selected.
                CurrentTree.Selection.UnselectAll();

                if (value.IsNullOrEmpty())
                    return;

                SelectConnections(CurrentTree, value);
            }
        }

        /// <summary>
        /// A non-null array makes RefreshList show only those templates, in the active tree; null
        /// makes it load both trees from TemplateManager.
        /// </summary>
        public Daldevel.RemoteDesktopManager.Business.Connection[] Templates
        {
            get => templates;
            set
            {
                templates = value;
                RefreshList();
            }
        }

        public bool UseInHostEntryOnly { get; set; }

        public bool UseInSessionToolOnly { get; set; }
        
        /// <summary>
        /// Column indexes shared by both tree stores. Column 0 holds the icon, matching the order
        /// of values in AddListToTree and FindOrCreateNode.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_DESCRIPTION_COLUMN_ID = 2;
        private const int MODEL_VALUE_COLUMN_ID = 3;
        private const int MODEL_VISIBLE_COLUMN_ID = 4;
        private const int PAGE_DATABASE = 0;
        private const int PAGE_LOCAL = 1;
        
        [Builder.ObjectAttribute] private readonly Gtk.Notebook noteBook;
        [Builder.ObjectAttribute] private readonly Gtk.TreeView tvTemplateDatabase;
        [Builder.ObjectAttribute] private readonly Gtk.TreeView tvTemplateLocal;
        [Builder.ObjectAttribute] private readonly Gtk.TreeStore storeTemplateDatabase;
        [Builder.ObjectAttribute] private readonly Gtk.TreeStore storeTemplateLocal;
        [Builder.ObjectAttribute] private readonly Gtk.TreeModelFilter filterStoreTemplateDatabase;
        [Builder.ObjectAttribute] private readonly Gtk.TreeModelFilter filterStoreTemplateLocal;
        [Builder.ObjectAttribute] private readonly Gtk.TreeModelSort sortStoreTemplateDatabase;
        [Builder.ObjectAttribute] private readonly Gtk.TreeModelSort sortStoreTemplateLocal;

        private string filter;
        private bool hideLocalTemplates;
        private bool hideSharedTemplates;
        /// <summary>
        /// Set while RefreshList runs, so that SetControlStates does nothing until the refresh
        /// ends.
        /// </summary>
        private bool refreshing = false;
        private Daldevel.RemoteDesktopManager.Business.Connection[] templates;
        
        public TemplatesView() : this(BuilderHelper.CreateBuilder())
        {
            
        }

        private TemplatesView(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            // The filter models read column 4 to decide which rows to show; AddListToTree and the
            // Filter setter write it.
            filterStoreTemplateDatabase.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            filterStoreTemplateLocal.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;

            // Puts folder rows (null value) before templates. Two templates compare by
            // TemplateManager.GetTemplateName in the current UI culture with StringSort; two
            // folders compare by their name column.
            TreeIterCompareFunc function = (ITreeModel model, TreeIter iter1, TreeIter iter2) =>
            {
                var connection1 = model.GetValue(iter1, MODEL_VALUE_COLUMN_ID) as Daldevel.RemoteDesktopManager.Business.Connection;
                var connection2 = model.GetValue(iter2, MODEL_VALUE_COLUMN_ID) as Daldevel.RemoteDesktopManager.Business.Connection;
                if (connection1 == null && connection2 != null)
                    return -1;
                if (connection2 == null && connection1 != null)
                    return 1;

                if (connection1 != null)
                {
                    string name1 = TemplateManager.GetTemplateName(connection1);
                    string name2 = TemplateManager.GetTemplateName(connection2);

                    return string.Compare(name1, name2, Thread.CurrentThread.CurrentUICulture,
                        CompareOptions.StringSort);
                }

                var string1 = model.GetValue(iter1, MODEL_NAME_COLUMN_ID) as string;
                var string2 = model.GetValue(iter2, MODEL_NAME_COLUMN_ID) as string;

                return string.Compare(string1, string2, Thread.CurrentThread.CurrentUICulture,
                    CompareOptions.StringSort);
            };

            // The function is registered for the name column, and that column is then made the
            // active ascending sort.
            sortStoreTemplateDatabase.SetSortFunc(MODEL_NAME_COLUMN_ID, function);
            sortStoreTemplateLocal.SetSortFunc(MODEL_NAME_COLUMN_ID, function);
            sortStoreTemplateDatabase.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);
            sortStoreTemplateLocal.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);
        }

        /// <summary>
        /// Hides localTemplates
        /// </summary>
        public void HideLocalTemplates()
        {
            hideLocalTemplates = true;
            // Removing page 1 leaves the database page at index 0.
            noteBook.RemovePage(PAGE_LOCAL);
        }

        /// <summary>
        /// Hides sharedTemplates
        /// </summary>
        public void HideSharedTemplates()
        {
            hideSharedTemplates = true;
            // Removing page 0 moves the local page to index 0, which is why CurrentTree checks the
            // flags before the page number.
            noteBook.RemovePage(PAGE_DATABASE);
        }

        /// <summary>
        /// Recreate the list of templates
        /// </summary>
        public void RefreshTemplates()
        {
            RefreshList();
        }

        /// <summary>
        /// Set state of controls based on if a datasource is loaded and ready
        /// </summary>
        public void SetControlStates()
        {
            // Returns early when there is no data source or a refresh is running; RefreshList
            // calls this again from its finally block once the flag is cleared. Only the database
            // tree's sensitivity follows ConnectionManager.IsReady.
            if (ConnectionManager.DataSource == null || refreshing)
                return;

            tvTemplateDatabase.Sensitive = ConnectionManager.IsReady;
        }

        /// <summary>
        /// Rebuilds one tree's store from the array, and any tree other than the database tree
        /// writes to the local store. Null entries are skipped. Templates with a folder go under
        /// that folder's row, the others go at the top level, and every row is added visible.
        /// </summary>
        private void AddListToTree(Gtk.TreeView treeView, Connection[] connections)
        {
            if (treeView == null || connections == null)
                return;

            var store = treeView == tvTemplateDatabase ? storeTemplateDatabase : storeTemplateLocal;

            store.Clear();
            foreach (var connection in connections)
            {
                if (connection == null)
                    continue;
                
                var templateName = TemplateManager.GetTemplateName(connection);
                var description = connection.Template.Description;
                // Newlines are replaced with spaces so each description stays on a single row.
                description = description.Replace(Environment.NewLine, " ");

                if (!string.IsNullOrEmpty(connection.Template.Folder))
                {
                    var parent = FindOrCreateNode(store, connection.Template.Folder);

                    store.AppendValues(parent, connection.SmallImage.ToPixbuf(), templateName, description, connection, true);
                }
                else
                {
                    store.AppendValues( connection.SmallImage.ToPixbuf(), templateName, description, connection, true);
                }
            }
        }
        /// <summary>
        /// Fills the two given lists. Local templates pass the group, RDP and credential filters.
        /// Shared templates are drawn from those with Read permission, also pass the host entry and
        /// session tool filters, and are added as the result of Clone(true, true) rather than the
        /// objects TemplateManager returns.
        /// </summary>
        private void FilterTemplateList(Daldevel.RemoteDesktopManager.Business.SortableBindingList<Daldevel.RemoteDesktopManager.Business.Connection> localTemplateList, Daldevel.RemoteDesktopManager.Business.SortableBindingList<Daldevel.RemoteDesktopManager.Business.Connection> sharedTemplateList)
        {
            foreach (Connection template in TemplateManager.LocalTemplates)
            {
                if (this.OnlyShowGroupTemplates && template.ConnectionType != ConnectionType.Group)
                    continue;

                if (this.OnlyShowRDPTemplates && template.ConnectionType != ConnectionType.RDPConfigured)
                    continue;

                if (this.HideCredentialTemplates && template.ConnectionType == ConnectionType.Credential)
                    continue;

                localTemplateList.Add(template);
            }
            foreach (Connection template in TemplateManager.GetTemplatesWithPermission(SecurityRoleRight.Read))
            {
                if (this.OnlyShowGroupTemplates && template.ConnectionType != ConnectionType.Group)
                    continue;

                if (this.OnlyShowRDPTemplates && template.ConnectionType != ConnectionType.RDPConfigured)
                    continue;

                if (this.HideCredentialTemplates && template.ConnectionType == ConnectionType.Credential)
                    continue;

                // With UseInHostEntryOnly set, a template must be marked for host entry and also
                // count as a session type for ConnectionDefinitionManager.
                if (this.UseInHostEntryOnly && (!template.Template.UseInHostEntry || !ConnectionDefinitionManager.IsSessionType(template)))
                    continue;

                if (this.UseInSessionToolOnly && !template.Template.UseInSessionTool)
                    continue;

                var tempTemplate = template.Clone(true, true);
                sharedTemplateList.Add(tempTemplate);
            }

        }

        /// <summary>
        /// Returns the first row anywhere in the store whose name column equals the folder text;
        /// the walk stops on that match. Otherwise it appends a new top-level folder row with a
        /// folder icon, an empty description and a null value, so folder rows only exist at the top
        /// level.
        /// </summary>
        private TreeIter FindOrCreateNode(TreeStore store, string folder)
        {
            var folderIter = TreeIter.Zero;
            store.Foreach(delegate (ITreeModel model, TreePath path, TreeIter iter)
            {
                var modelFolder = model.GetValue(iter, MODEL_NAME_COLUMN_ID) as string;

                if (string.IsNullOrEmpty(modelFolder))
                    return false;

                if (modelFolder != folder)
                    return false;

                folderIter = iter;
                return true;
            });

            // TreeIter.Zero marks that no row matched.
            if (!folderIter.Equals(TreeIter.Zero))
                return folderIter;

            return store.AppendValues(ImageResources.GroupFolderSmall.ToPixbuf(), folder, string.Empty, null, true);
        }

        /// <summary>
        /// Remembers the selected template before the stores are cleared, rebuilds the trees, then
        /// reselects that template by ID, since clearing a store drops its selection.
        /// </summary>
        private void RefreshList(Connection currentTemplate = null)
        {
            if (ApplicationManager.DesignMode)
                return;
            
            refreshing = true;
            try
            {
                if (currentTemplate == null)
                    currentTemplate = CurrentTemplate;

                // With no Templates set, both trees are loaded. The lists are sorted with
                // ConnectionManager.SortConnection first, and the sort models order the rows again
                // for display.
                if (Templates == null)
                {
                    var localTemplateList = new SortableBindingList<Connection>();
                    var sharedTemplateList = new SortableBindingList<Connection>();
                    FilterTemplateList(localTemplateList, sharedTemplateList);

                    sharedTemplateList.Sort(ConnectionManager.SortConnection);
                    localTemplateList.Sort(ConnectionManager.SortConnection);
                    AddListToTree(tvTemplateDatabase, sharedTemplateList.ToArray());
                    AddListToTree(tvTemplateLocal, localTemplateList.ToArray());

                    tvTemplateDatabase.ExpandAll();
                    tvTemplateLocal.ExpandAll();
                }
                else
                {
                    // An explicit Templates array fills only the tree that is active at this
                    // moment.
                    AddListToTree(CurrentTree, this.Templates);
                    CurrentTree?.ExpandAll();
                }

                if (currentTemplate != null)
                    SelectConnections(CurrentTree, new Guid[] { currentTemplate.ID });
            }
            finally
            {
                // Cleared in finally so that an exception while loading does not leave
                // SetControlStates blocked.
                refreshing = false;
                SetControlStates();
            }
        }
        
        /// <summary>
        /// Walks the sorted model the tree view displays, so the iters match its selection.
        /// </summary>
        private void SelectConnections(Gtk.TreeView treeView, Guid[] connections)
        {
            if (connections.IsNullOrEmpty() || treeView == null)
                return;

            var store = treeView.Model;
            
            // Selects each row whose template ID is in the array and leaves the selection of other
            // rows untouched. The callback returns false so the whole model is walked, and folder
            // rows are skipped.
            store.Foreach(delegate (Gtk.ITreeModel model, Gtk.TreePath path, Gtk.TreeIter iter)
            {
                var connection = model.GetValue(iter, MODEL_VALUE_COLUMN_ID) as Daldevel.RemoteDesktopManager.Business.Connection;
                if (connection == null)
                    return false;

                if (connections.Contains(connection.ID))
                    treeView.Selection.SelectIter(iter);

                return false;
            });

            
        }
    }
}
