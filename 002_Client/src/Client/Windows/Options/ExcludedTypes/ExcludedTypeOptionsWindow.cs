/*
 * Shows a checkbox list of connection types, built from the descriptors the caller passes in, so
 * the user can mark which types are excluded; the result is returned as type ids. The ListStore
 * holds one row per ExclusionItem. A TreeModelFilter hides rows whose visible column is false, and
 * a TreeModelSort orders the rows by name. The constructor builds the items and their rows; the
 * caller then sets ExcludedTypes, which rebuilds the rows so their checkboxes reflect that list.
 * Toggling a checkbox updates both the row and excludedList, and OK resyncs excludedList from
 * every row.
 */
using Client.Helpers;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;

namespace Client.Windows.Options.ExcludedTypes
{
    public class ExcludedTypeOptionsWindow : BaseModalDialog
    {
        #region Constants 

        /// <summary>
        /// Store column indices: 0 is the available flag (true means not excluded), 2 the name, 3
        /// the ExclusionItem and 4 the visibility flag. Column 1 holds the icon pixbuf given by
        /// AddToList, so the AppendValues order must match these indices.
        /// </summary>
        private const int MODEL_AVAILABLE_COLUMN_ID = 0;
        private const int MODEL_NAME_COLUMN_ID = 2;
        private const int MODEL_ITEM_COLUMN_ID = 3;
        private const int MODEL_VISIBLE_COLUMN_ID = 4;

        #endregion

        #region Builder 

        [Builder.Object] private readonly Image imgHeader;

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly TreeView tvTypeAvailability;
        [Builder.Object] private readonly ListStore storeTypeAvailability;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly TreeModelSort sortedModel;
        #endregion

        #region Private Fields

        /// <summary>
        /// Excluded type ids; IsExcluded and the toggle handler compare them exactly, but
        /// SaveExclusions removes them case-insensitively.
        /// </summary>
        private readonly List<string> excludedList = new List<string>();
        /// <summary>
        /// Items shown in the store, in row order, since AddToList appends to both together.
        /// </summary>
        private readonly List<ExclusionItem> items = new List<ExclusionItem>();
        /// <summary>
        /// Descriptors supplied by the caller; FillLists turns each one that is supported and not a
        /// system type into an item.
        /// </summary>
        private readonly IConnectionTypeDescriptor[] descriptors;
        private readonly ItemTypeEnum itemType;

        #endregion

        #region Constructors 

        public ExcludedTypeOptionsWindow(IConnectionTypeDescriptor[] descriptors, ItemTypeEnum itemType) : this(descriptors, itemType, BuilderHelper.CreateBuilder())
        { }

        private ExcludedTypeOptionsWindow(IConnectionTypeDescriptor[] descriptors, ItemTypeEnum itemType, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.descriptors = descriptors;
            this.itemType = itemType;

            // Picks a header icon for the item type; any type not listed keeps the image defined
            // by the builder.
            switch (this.itemType)
            {
                case ItemTypeEnum.Contact: this.imgHeader.Pixbuf = ImageResources.RibbonContactLarge; break;
                case ItemTypeEnum.Credentials: this.imgHeader.Pixbuf = ImageResources.RibbonCredentialsLarge; break;
                case ItemTypeEnum.Document: this.imgHeader.Pixbuf = ImageResources.RibbonDocumentLarge; break;
                case ItemTypeEnum.Folder: this.imgHeader.Pixbuf = ImageResources.RibbonGroupLarge; break;
                case ItemTypeEnum.External: this.imgHeader.Pixbuf = ImageResources.RibbonDataEntryLarge; break;
                case ItemTypeEnum.Macro: this.imgHeader.Pixbuf = ImageResources.RibbonSessionToolLarge; break;
                case ItemTypeEnum.VPN: this.imgHeader.Pixbuf = ImageResources.RibbonVPNLarge; break;
                case ItemTypeEnum.GoogleDrive: this.imgHeader.Pixbuf = ImageResources.RibbonSyncLarge; break;
            }

            // Column 4 decides which rows are shown, and rows are sorted ascending by name, so the
            // view order does not follow the descriptor order.
            this.filteredModel.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            this.sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);
            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            // FillLists appends into items. LoadList then gets a copy, because it clears items
            // before re-adding, and passing the list itself would leave it empty.
            FillLists(this.items);

            // excludedList is still empty here, so every row starts as available until
            // ExcludedTypes is set.
            LoadList(this.items.ToArray());
            // Selects the first row of the sorted model, which is the alphabetically first name;
            // nothing is selected when the list is empty.
            SelectFirstItem();
        }

        #endregion

        #region Properties

        public string[] ExcludedTypes
        {
            get => excludedList.ToArray();
            set
            {
                this.excludedList.Clear();

                if (value.IsNullOrEmpty())
                    return;

                this.excludedList.AddRange(value);
                // Rebuilds the rows from a copy of items so that each checkbox reflects the new
                // exclusions.
                LoadList(this.items.ToArray());
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Pairs a descriptor's name and type id with a default template connection and the icon
        /// data used to draw its row.
        /// </summary>
        private class ExclusionItem
        {
            public ExclusionItem(IConnectionTypeDescriptor descriptor, Connection connection)
            {
                Name = descriptor.Name;
                Connection = connection;
                TypeId = descriptor.TypeID;
            }
            public Connection Connection { get; set; }

            public ImagePaletteType ImagePaletteType { get; set; }

            public string Name { get; set; }
            public string SvgName { get; set; }
            public string TypeId { get; private set; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The available column is the inverse of IsExcluded, and the row starts visible whatever
        /// the current search text is.
        /// </summary>
        private void AddToList(ExclusionItem item)
        {
            this.items.Add(item);

            storeTypeAvailability.AppendValues(!IsExcluded(item),
                                                ImageResources.GetSvgSmallImage(item.SvgName, item.ImagePaletteType).ToPixbuf(),
                                                item.Name,
                                                item,
                                                true);
        }

        /// <summary>
        /// Clears the store and items, then re-adds each entry of the given array; a null array
        /// leaves both empty.
        /// </summary>
        private void LoadList(ExclusionItem[] items)
        {
            if (this.items == null)
                return;

            storeTypeAvailability.Clear();
            this.items.Clear();

            if (items != null)
                items.ForEach(AddToList);
        }

        /// <summary>
        /// Builds one ExclusionItem per descriptor that is supported and not a system type, each
        /// with a default template for its type id; it writes only to source and adds no rows.
        /// </summary>
        private void FillLists(List<ExclusionItem> source)
        {
            foreach (var item in descriptors)
            {
                if (item.IsSystem || !item.IsSupported)
                    continue;

                var exclusionItem = new ExclusionItem(item, TemplateManager.CreateDefaultTypeTemplate(item.TypeID))
                {
                    SvgName = item.SvgName,
                    ImagePaletteType = item.ImagePaletteType
                };

                source.Add(exclusionItem);
            }
        }

        /// <summary>
        /// Exact, case-sensitive membership test on the type id; a null item counts as not
        /// excluded.
        /// </summary>
        private bool IsExcluded(ExclusionItem item)
        {
            if (item == null)
                return false;

            return this.excludedList.Contains(item.TypeId);
        }

        private void SelectFirstItem()
        {
            if (this.sortedModel.GetIterFirst(out var iter))
            {
                this.tvTypeAvailability.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Walks every store row, hidden ones included, and makes excludedList agree with the
        /// available column. A checked row removes all case-insensitive matches of its type id, and
        /// an unchecked row adds the id unless it is already present. Returning false from the
        /// callback continues the walk.
        /// </summary>
        private void SaveExclusions()
        {
            this.storeTypeAvailability.Foreach((model, path, iter) =>
            {
                var val = model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                if (!(val is ExclusionItem exclusion))
                    return false;

                if ((bool)model.GetValue(iter, MODEL_AVAILABLE_COLUMN_ID))
                {
                    this.excludedList.RemoveAll(x => string.Equals(x, exclusion.TypeId, System.StringComparison.InvariantCultureIgnoreCase));
                }
                else if (!this.excludedList.Contains(exclusion.TypeId))
                {
                    this.excludedList.Add(exclusion.TypeId);
                }
                return false;
            });
        }

        /// <summary>
        /// Sets each row's visibility from the search text. Empty text shows every row; otherwise a
        /// row stays visible when its upper-cased name contains the upper-cased text, so "sh"
        /// matches a name containing "SH".
        /// </summary>
        private void FilterItems()
        {
            this.storeTypeAvailability.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(this.txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }
                else
                {
                    var isVisible = ((ExclusionItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID)).Name.ToUpper().Contains(this.txtSearch.Text.ToUpper());
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, isVisible);
                }

                return false;
            });
        }

        /// <summary>
        /// Finds the store row holding this exact item instance by reference and flips the bool in
        /// columnId. For the available column it also flips the item's membership in excludedList,
        /// so the list follows the checkbox before OK is pressed.
        /// </summary>
        private void ModifyColumnCheckboxValue(int columnId, ExclusionItem item)
        {
            if (this.storeTypeAvailability.GetIterFirst(out var iter))
            {
                do
                {
                    if ((ExclusionItem)this.storeTypeAvailability.GetValue(iter, MODEL_ITEM_COLUMN_ID) == item)
                    {
                        var current = (bool)this.storeTypeAvailability.GetValue(iter, columnId);
                        this.storeTypeAvailability.SetValue(iter, columnId, !current);
                        break;
                    }

                } while (this.storeTypeAvailability.IterNext(ref iter));
            }

            switch (columnId)
            {
                case MODEL_AVAILABLE_COLUMN_ID:
                {
                    if (IsExcluded(item))
                    {
                        this.excludedList.Remove(item.TypeId);
                    }
                    else
                    {
                        this.excludedList.Add(item.TypeId);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Scans the sorted model's top-level rows for one whose path string equals path, for
        /// example "2" for the third row, and returns its item, or null when no row matches.
        /// </summary>
        private ExclusionItem GetAssignmentFromTreeView(string path)
        {
            if (this.sortedModel.GetIterFirst(out var iter))
            {
                do
                {
                    if (this.sortedModel.GetPath(iter).ToString() == path)
                    {
                        return (ExclusionItem) this.sortedModel.GetValue(iter, MODEL_ITEM_COLUMN_ID);
                    }

                } while (this.sortedModel.IterNext(ref iter));
            }

            return null;
        }

        #endregion

        #region Event Handlers

        private void OnFilterTextChanged(object sender, System.EventArgs args)
        {
            FilterItems();
        }

        /// <summary>
        /// Resolves the toggled path to an item, then flips that item's row in the store and its
        /// exclusion.
        /// </summary>
        private void OnToggleAvailable(object sender, ToggledArgs args)
        {
            var item = GetAssignmentFromTreeView(args.Path);

            ModifyColumnCheckboxValue(MODEL_AVAILABLE_COLUMN_ID, item);
        }

        /// <summary>
        /// SaveExclusions rebuilds excludedList from all rows before responding, so ExcludedTypes
        /// read afterwards matches the checkboxes.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            SaveExclusions();

            Respond(ResponseType.Ok);
            Hide();
        }

        #endregion
    }
}
