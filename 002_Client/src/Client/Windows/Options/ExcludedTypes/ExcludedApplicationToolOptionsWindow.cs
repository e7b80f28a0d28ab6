/*
 * Shows one row per session tool with a check box, where a cleared box means the tool's ID is in
 * the exclusion list. The constructor wraps each tool in an ExclusionItem and appends it to a
 * ListStore. The store's visibility column drives a filter model and its name column drives a sort
 * model, and toggle paths and the first selection are resolved against the sorted model. Callers
 * set ExcludedTypes to mark rows, run the dialog and read ExcludedTypes back after OK. Toggles
 * update the list at once, and OK walks the store again to bring the list in line with every check
 * box.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;

namespace Client.Windows.Options.ExcludedTypes
{
    public class ExcludedApplicationToolOptionsWindow : BaseModalDialog
    {
        #region Private Classes
        /// <summary>
        /// Wraps one session tool as a row payload. The same instance sits in the row's item column
        /// and in items, and ModifyColumnCheckboxValue finds a row by comparing this reference.
        /// </summary>
        class ExclusionItem
        {
            public ExclusionItem(SessionTool sessionTool)
            {
                this.Name = sessionTool.Name;
                this.SessionTool = sessionTool;
                // TypeId is the tool's ID and is the value kept in the exclusion list.
                this.TypeId = sessionTool.ID;
            }

            public string SvgName { get; set; }

            public string Name { get; set; }
            public SessionTool SessionTool { get; set; }
            public string TypeId { get; private set; }
        }
        #endregion Private Classes

        #region constant

        /// <summary>
        /// Store layout: 0 availability check box, 1 icon pixbuf, 2 display name, 3 the
        /// ExclusionItem, 4 the visibility flag read by the filter model. AddToList must append
        /// values in this order.
        /// </summary>
        private const int MODEL_AVAILABLE_COLUMN_ID = 0;
        private const int MODEL_NAME_COLUMN_ID = 2;
        private const int MODEL_ITEM_COLUMN_ID = 3;
        private const int MODEL_VISIBLE_COLUMN_ID = 4;

        #endregion constant

        #region ui

        [Builder.Object] Image imgHeader;
        [Builder.Object] Entry txtSearch;
        [Builder.Object] TreeView tvTypeAvailability;
        [Builder.Object] ListStore storeTypeAvailability;
        [Builder.Object] TreeModelFilter filteredModel;
        [Builder.Object] TreeModelSort sortedModel;
        #endregion ui

        #region Fields

        /// <summary>
        /// IDs of excluded tools. A tool shows as available when its TypeId is not in this list,
        /// using the exact, case-sensitive match in IsExcluded.
        /// </summary>
        readonly List<string> excludedList = new List<string>();
        /// <summary>
        /// Rows now in the store; LoadList empties it and AddToList refills it.
        /// </summary>
        readonly List<ExclusionItem> items = new List<ExclusionItem>();
        readonly SessionTool[] sessionTools;

        #endregion Fields

        #region Constructors

        public ExcludedApplicationToolOptionsWindow(SessionTool[] sessionTools) : this(sessionTools, BuilderHelper.CreateBuilder()) { }

        ExcludedApplicationToolOptionsWindow(SessionTool[] sessionTools, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.sessionTools = sessionTools;

            filteredModel.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            FillLists(items);
            // A copy is passed because LoadList clears items before appending, so passing the list
            // itself would leave it empty. excludedList is still empty here, so every row starts
            // checked.
            LoadList(items.ToArray());//Load with all connections and apps
            SelectFirstItem();
        }

        #endregion Constructors

        #region Properties

        public string[] ExcludedTypes
        {
            get
            {
                return excludedList.ToArray();
            }
            set
            {
                // Null or empty input clears the list but returns before reloading, so the rows
                // keep the check states they already show.
                this.excludedList.Clear();
                if (ArrayUtils.IsNullOrEmpty(value))
                {
                    return;
                }

                this.excludedList.AddRange(value);

                // Rebuilds the store so the availability column reflects the new list.
                LoadList(items.ToArray());//Load with all connections and apps
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Column 0 is the inverse of IsExcluded, so a checked box means the tool is not excluded.
        /// </summary>
        void AddToList(ExclusionItem item)
        {
            items.Add(item);
            this.storeTypeAvailability.AppendValues(new object[] {
                !IsExcluded(item),
                ImageResources.GetSvgSmallImage(item.SvgName).ToPixbuf(),
                item.Name,
                item,
                true
            });
        }

        void LoadList(ExclusionItem[] items)
        {
            if (this.items == null)
            {
                return;
            }

            this.storeTypeAvailability.Clear();
            this.items.Clear();
            if (items != null)
            {
                // Each item goes back through AddToList, which re-adds it to this.items and
                // recomputes its check box.
                items.ForEach(AddToList);
            }
        }
        void FillLists(List<ExclusionItem> source)
        {
            // Builds one ExclusionItem per session tool in array order; the sort model handles
            // display order.
            foreach (var sessionTool in sessionTools)
            {
                var item = new ExclusionItem(sessionTool);
                item.SvgName = sessionTool.svgName;
                source.Add(item);
            }
        }

        bool IsExcluded(ExclusionItem item)
        {
            if (item == null)
            {
                return false;
            }

            return excludedList.Contains(item.TypeId);
        }

        void SelectFirstItem()
        {
            if (this.sortedModel.GetIterFirst(out TreeIter first))
            {
                this.tvTypeAvailability.Selection.SelectIter(first);
            }
        }

        /// <summary>
        /// Runs on OK and walks every store row to make excludedList match its check box. A checked
        /// row removes every entry equal to its TypeId, ignoring case. An unchecked row adds its
        /// TypeId unless an exact match is already there.
        /// </summary>
        void SaveExclusions()
        {
            this.storeTypeAvailability.Foreach((model, path, iter) =>
            {
                var item = model.GetValue(iter, MODEL_ITEM_COLUMN_ID) as ExclusionItem;
                if (item == null)
                {
                    return false;
                }

                if ((bool)model.GetValue(iter, MODEL_AVAILABLE_COLUMN_ID))
                {
                    excludedList.RemoveAll(x => string.Equals(x, item.TypeId, StringComparison.InvariantCultureIgnoreCase));
                }
                else if (!excludedList.Contains(item.TypeId))
                {
                    excludedList.Add(item.TypeId);
                }

                // Returning false lets Foreach go on to the next row.
                return false;
            });
        }

        /// <summary>
        /// Rewrites every row's visibility column so the filter model shows or hides it. An empty
        /// search shows all rows. Otherwise a row stays only if its name contains the search text,
        /// ignoring case: searching 'ssh' keeps a row named 'SSH Tunnel'.
        /// </summary>
        void FilterItems()
        {
            this.storeTypeAvailability.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }
                else
                {
                    var value = ((ExclusionItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID)).Name.ToUpper().Contains(txtSearch.Text.ToUpper());
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, value);
                }
                return false;
            });
        }

        /// <summary>
        /// Flips the bool in columnId on the store row that holds this exact item instance. For the
        /// availability column it then mirrors the flip in excludedList: an excluded item is
        /// removed and shows checked, any other item is added and shows unchecked.
        /// </summary>
        void ModifyColumnCheckboxValue(int columnId, ExclusionItem item)
        {
            //modfiy store
            TreeIter iter;
            if (this.storeTypeAvailability.GetIterFirst(out iter))
            {
                do
                {
                    var value = (ExclusionItem)this.storeTypeAvailability.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                    if (value == item)
                    {
                        bool currentValue = (bool)(this.storeTypeAvailability.GetValue(iter, columnId));
                        this.storeTypeAvailability.SetValue(iter, columnId, !currentValue);
                        break;
                    }
                } while (this.storeTypeAvailability.IterNext(ref iter));
            }

            //modify values
            if (columnId == MODEL_AVAILABLE_COLUMN_ID)
            {
                if (IsExcluded(item))
                {
                    this.excludedList.Remove(item.TypeId);
                }
                else
                {
                    this.excludedList.Add(item.TypeId);
                }
            }
        }

        /// <summary>
        /// Turns a toggle path string such as '2' into the ExclusionItem at that row of the sorted
        /// model. It walks the top-level rows and compares path strings, and returns null when none
        /// matches.
        /// </summary>
        ExclusionItem GetAssignmentFromTreeView(string path)
        {
            TreeIter iter;
            if (this.sortedModel.GetIterFirst(out iter))
            {
                do
                {
                    if (this.sortedModel.GetPath(iter).ToString() == path)
                    {
                        return (ExclusionItem)this.sortedModel.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                    }
                } while (this.sortedModel.IterNext(ref iter));
            }

            return null;
        }

        #endregion Private Methods

        #region Events

        void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterItems();
        }

        void OnToggleAvailable(object sender, ToggledArgs args)
        {
            var item = GetAssignmentFromTreeView(args.Path);
            ModifyColumnCheckboxValue(MODEL_AVAILABLE_COLUMN_ID, item);
        }

        void OnOk(object sender, EventArgs args)
        {
            // Syncs the exclusion list with the check boxes before answering OK, so ExcludedTypes
            // read afterwards matches what the dialog shows.
            SaveExclusions();

            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        #endregion Events
    }
}
