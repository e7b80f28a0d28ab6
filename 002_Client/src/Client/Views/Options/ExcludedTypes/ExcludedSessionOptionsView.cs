/*
 * Builds a checklist of connection types for one connection category. A checked row means the type
 * is available, and an unchecked row means its type ID is in the exclusion list. At construction,
 * each non-system descriptor other than VPN becomes an ExclusionItem, and so does each of its
 * sub-templates; LoadList then keeps only the chosen category's items and writes one store row for
 * each. Setting ExcludedTypes seeds the checkboxes, and toggling rows updates both ExcludedTypes
 * and ItemsChanged. Searching only rewrites a visibility column that the filter model reads,
 * without rebuilding the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Options.ExcludedTypes
{
    public class ExcludedSessionOptionsView : Box
    {
        [UI] private readonly Image imgHeader = null;
        [UI] private readonly Entry txtSearch = null;
        [UI] private readonly TreeView tvTypeAvailability = null;
        [UI] private readonly ListStore storeTypeAvailability = null;
        [UI] private readonly TreeModelFilter filteredModel = null;
        [UI] private readonly TreeModelSort sortedModel = null;

        /// <summary>
        /// Store columns are: 0 the availability checkbox, 1 the icon pixbuf (no constant), 2 the
        /// display name, 3 the ExclusionItem itself, and 4 the search visibility flag. AddToList
        /// must append values in this order.
        /// </summary>
        private const int MODEL_AVAILABLE_COLUMN_ID = 0;
        private const int MODEL_NAME_COLUMN_ID = 2;
        private const int MODEL_ITEM_COLUMN_ID = 3;
        private const int MODEL_VISIBLE_COLUMN_ID = 4;

        private readonly ConnectionCategory currentConnectionCategory;

        public ExcludedSessionOptionsView(ConnectionCategory category) : this(category, BuilderHelper.CreateBuilder())
        {

        }

        /// <summary>
        /// Holds the type IDs that are currently excluded. Toggles add and remove entries here, so
        /// ExcludedTypes always returns the live result.
        /// </summary>
        private readonly List<string> excludedList = new List<string>();
        /// <summary>
        /// Holds the items shown in the store. After the first LoadList it contains only the
        /// current category's items, so later reloads never bring back other categories.
        /// </summary>
        private readonly List<ExclusionItem> items = new List<ExclusionItem>();
        /// <summary>
        /// Holds the last toggled state per type ID: true when the type was made available, false
        /// when it was excluded. An entry remains even if the user toggles back to the original
        /// state.
        /// </summary>
        private Dictionary<string, bool> itemsChanged = new Dictionary<string, bool>();

        private ExcludedSessionOptionsView(ConnectionCategory category, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            currentConnectionCategory = category;
            filteredModel.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            // FillLists puts every candidate into items, and LoadList gets a copy because it
            // clears items before re-adding the filtered ones. Passing the list itself would empty
            // the very source being iterated.
            FillLists(items);
            LoadList(items.ToArray());

            // Selects the row whose name sorts first, because the sorted model orders column 2
            // ascending.
            SelectFirstItem();
        }

        public string[] ExcludedTypes
        {
            set
            {
                excludedList.Clear();
                // A null or empty value leaves the list cleared and returns before LoadList, so
                // the store rows keep the checkbox state they already had.
                if(ArrayUtils.IsNullOrEmpty(value))
                    return;

                excludedList.AddRange(value);
                // Rebuilds all rows so that each checkbox reflects the new exclusion list.
                LoadList(items.ToArray());
            }
            get => excludedList.ToArray();
        }

        public Dictionary<string, bool> ItemsChanged
        {
            get { return itemsChanged; }
        }

        /// <summary>
        /// Records the item and appends its row. The checkbox starts as the opposite of IsExcluded,
        /// and the visibility flag starts true whatever the search text is.
        /// </summary>
        private void AddToList(ExclusionItem item)
        {
            items.Add(item);
            storeTypeAvailability.AppendValues(
                !IsExcluded(
                item),
                    ImageResources.GetSvgSmallImage(
                        item.SvgName,
                        item.ImagePaletteType).ToPixbuf(),
                    item.Name,
                item,
                true);
        }

        private void LoadList(ExclusionItem[] items)
        {
            if (this.items == null) 
                return;

            storeTypeAvailability.Clear();
            this.items.Clear();
            // Keeps only the items of the view's category and drops Tunnel items in every case,
            // even when the view's category is Tunnel. A null array leaves the store empty.
            items?.Where(item => item.ConnectionCategory == currentConnectionCategory && item.ConnectionCategory != ConnectionCategory.Tunnel).ForEach(AddToList);
        }

        private void FillLists(List<ExclusionItem> source)
        {
            foreach (var connectionTypeDescriptor in ConnectionTypeManager.Descriptors)
            {
                // System descriptors and the descriptor with type ID VPN get no row, and neither
                // do their sub-templates.
                if (!connectionTypeDescriptor.IsSystem && connectionTypeDescriptor.TypeID != "VPN")
                {
                    var item = new ExclusionItem(connectionTypeDescriptor, TemplateManager.CreateDefaultTypeTemplate(connectionTypeDescriptor.TypeID));

                    item.SvgName = connectionTypeDescriptor.SvgName;
                    item.ImagePaletteType = connectionTypeDescriptor.ImagePaletteType;
                    source.Add(item);

                    foreach (ConnectionSubTemplateDescriptor subTemplate in connectionTypeDescriptor.SubTemplateDescriptors)
                    {
                        string subType = subTemplate.SubTemplateID;
                        // A sub-template item gets the parent type ID with the sub-template ID
                        // appended. For example, type "A" with sub-template "B" gives "AB", so an
                        // exclusion can target one sub-template on its own.
                        string typeID = connectionTypeDescriptor.TypeID + subType;
                        var subItem = new ExclusionItem(connectionTypeDescriptor, TemplateManager.CreateDefaultTypeTemplate(typeID, subType));

                        // The ExclusionItem constructor copied the parent's TypeID and Name, so
                        // these lines overwrite them with the sub-template's values.
                        subItem.TypeId = typeID;
                        subItem.Name = subTemplate.Name;

                        subItem.SvgName = connectionTypeDescriptor.SvgName;
                        subItem.ImagePaletteType = connectionTypeDescriptor.ImagePaletteType;
                        source.Add(subItem);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the type ID exactly and case-sensitively against the exclusion list. A null
        /// item counts as not excluded.
        /// </summary>
        private bool IsExcluded(ExclusionItem item)
        {
            if (item == null)
                return false;

            return excludedList.Contains(item.TypeId);
        }

        private void SelectFirstItem()
        {
            if (sortedModel.GetIterFirst(out var iter))
            {
                tvTypeAvailability.Selection.SelectIter(iter);
            }
        }
        
        private void FilterItems()
        {
            // Walks every store row, hidden or not, and rewrites column 4, which filteredModel
            // uses as its visible column.
            storeTypeAvailability.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }
                else
                {
                    // Matches a substring of the display name case-insensitively by upper-casing
                    // both sides. For example, the search "rd" matches a name containing "RD".
                    bool visible = ((ExclusionItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID)).Name.ToUpper().Contains(txtSearch.Text.ToUpper());
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, visible);
                }

                // Returning false tells Foreach to go on to the next row.
                return false;
            });
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterItems();
        }
        
        private void OnToggleAvailable(object sender, ToggledArgs args)
        {
            // args.Path is the toggled row's path string, which is resolved against sortedModel's
            // rows.
            var item = GetAssignmentFromTreeView(args.Path);
            ModifyColumnCheckboxValue(MODEL_AVAILABLE_COLUMN_ID, item);
        }

        /// <summary>
        /// Flips the given bool column on the row holding this exact item instance, compared by
        /// reference. For the availability column, it then moves the type ID into or out of
        /// excludedList and records the new state in itemsChanged.
        /// </summary>
        private void ModifyColumnCheckboxValue(int columnId, ExclusionItem item)
        {
            if (storeTypeAvailability.GetIterFirst(out var iter))
            {
                do
                {
                    if ((ExclusionItem)storeTypeAvailability.GetValue(iter, MODEL_ITEM_COLUMN_ID) == item)
                    {
                        bool toogledValue = (bool)storeTypeAvailability.GetValue(iter, columnId);
                        storeTypeAvailability.SetValue(iter, columnId, !toogledValue);
                        break;
                    }
                } while (storeTypeAvailability.IterNext(ref iter));
            }


            if (columnId == MODEL_AVAILABLE_COLUMN_ID)
            {
                // Toggling an excluded item makes it available: it is removed from excludedList
                // and recorded as true. Otherwise it is added and recorded as false. For example,
                // toggling an excluded "X" sets itemsChanged["X"] to true, and toggling it again
                // sets it to false.
                if (IsExcluded(item))
                {
                    excludedList.Remove(item.TypeId);
                    if (itemsChanged.ContainsKey(item.TypeId))
                        itemsChanged[item.TypeId] = true;
                    else
                        itemsChanged.Add(item.TypeId, true);
                }
                else
                {
                    excludedList.Add(item.TypeId);
                    if (itemsChanged.ContainsKey(item.TypeId))
                        itemsChanged[item.TypeId] = false;
                    else
                        itemsChanged.Add(item.TypeId, false);
                }
            }
        }

        /// <summary>
        /// Walks the sorted model's top-level rows, comparing their path strings (such as "3") with
        /// the given path. Returns null when no row matches.
        /// </summary>
        private ExclusionItem GetAssignmentFromTreeView(string path)
        {
            if (sortedModel.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    if (sortedModel.GetPath(iter).ToString() == path)
                        return (ExclusionItem)sortedModel.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                } while (sortedModel.IterNext(ref iter));
            }

            return null;
        }

        /// <summary>
        /// Represents one checklist entry. TypeId is the value that exclusions store, and Name is
        /// both what the search matches and what the sorted name column shows.
        /// </summary>
        class ExclusionItem
        {
            public ExclusionItem(ConnectionTypeDescriptor descriptor, Connection connection) 
            {
                ConnectionType = descriptor.ConnectionType;
                ConnectionSubType = descriptor.SubType;
                ConnectionCategory = descriptor.ConnectionCategory;
                Name = descriptor.Name;
                Connection = connection;
                TypeId = descriptor.TypeID;
            }

            public Connection Connection { get; set; }
            public ConnectionCategory ConnectionCategory { get; set; }
            public string ConnectionSubType { get; set; }
            public ConnectionType ConnectionType { get; set; }
            public string SvgName { get; set; }
            public ImagePaletteType ImagePaletteType { get; set; }
            public string Name { get; set; }
            public string TypeId { get; set; }
        }
    }
}
