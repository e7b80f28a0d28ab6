/*
 * Runs a modal GTK dialog where the user picks the kind of new entry to create. A set of CanLoad*
 * flags, fixed in the constructor and optionally narrowed through AddConnectionType, decides which
 * categories and tiles are built. Nothing is built until the Shown event: OnShown fills the
 * category list (tvCategory) and adds one ConnectionTypeEntry tile per descriptor or template to
 * the FlowBox. The FlowBox's filter callback (CanAdd/IsFiltered) and sort callback then decide
 * which tiles are shown and in what order, based on the selected category, the search text and the
 * two check boxes. Callers must set IsChild and the CanLoad* flags before the dialog is shown.
 * After OK, the new entry is read from SelectedConnection or GetList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Business;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Client.Views.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Core.Graphics;

namespace Client.Windows
{
    /// <summary>
    /// Tiles carry a prototype Connection. The chosen category and tile are saved to
    /// OptionManager.Options, and the next showing restores them.
    /// </summary>
    public class AddConnectionWindow : BaseModalDialog
    {
        /// <summary>
        /// Index of the ItemTypeEnum value in each category row. AddCategory appends pixbuf, text
        /// and item type, so the type is the third column (index 2).
        /// </summary>
        private const int MODEL_COLUMN_TYPE = 2;

        /// <summary>
        /// The [Builder.Object] fields are readonly but are filled by builder.Autoconnect in the
        /// constructor. They are null until that call has run.
        /// </summary>
        [Builder.Object]
        private readonly Button butOk;

        [Builder.Object]
        private readonly CheckButton chkShowDeprecatedEntry;

        [Builder.Object]
        private readonly CheckButton chkShowSubTypes;

        [Builder.Object]
        private readonly Entry txtSearchFilter;

        [Builder.Object]
        private readonly TreeView tvCategory;

        [Builder.Object]
        private readonly FlowBox fbConnectionTypes;

        /// <summary>
        /// Starts as Unset, which leaves the flags computed in the constructor untouched.
        /// </summary>
        private AddConnectionType addConnectionType = AddConnectionType.Unset;


        public AddConnectionWindow() : this(BuilderHelper.CreateBuilder())
        {

        }

        /// <summary>
        /// Autoconnect must run before any widget field is read. The flags set here only take
        /// effect when OnShown builds the content, so callers can still change them after
        /// construction.
        /// </summary>
        private AddConnectionWindow(Builder builder) : base(builder.GetRawOwnedObject("AddConnectionWindow"))
        {
            builder.Autoconnect(this);
			BuilderHelper.Translate(this);

            chkShowDeprecatedEntry.Active = OptionManager.Options.ShowDeprecatedEntry;
            chkShowSubTypes.Active = OptionManager.Options.IncludeSubConnectionsInFilter;


			CanLoadCredentialTypes = true;
			// Documents are allowed unless the private vault is current and its data source lacks
			// private attachment support.
			CanLoadDocumentTypes = !PrivateConnectionManager.IsCurrent || DataSourceManager.GetCurrentDataSource().Attachment.IsPrivateAttachmentSupported;
			CanLoadContactTypes = true;
			CanLoadVPNTypes = true;
			CanLoadSyncTypes = true;
            CanLoadImportTypes = true;
			CanLoadGroupTypes = true;
			CanLoadSessionToolTypes = true;
			// Users with the Remote license type get neither session tiles nor the General
			// category.
			CanLoadSessionTypes = ConnectionManager.DataSource.Security.GetUserLicenseType() != UserLicenceTypeMode.Remote;
			CanLoadGeneral = ConnectionManager.DataSource.Security.GetUserLicenseType() != UserLicenceTypeMode.Remote;
            CanLoadTemplates = true;
            CanLoadDataEntryTypes = true;

            Shown += OnShown;

            // FlowBox calls these callbacks for each child. InvalidateFilter makes it re-run
            // FilterConnections, which is how category, search and check-box changes take effect.
            fbConnectionTypes.FilterFunc = FilterConnections;
            fbConnectionTypes.SortFunc = SortConnections;
		}

        /// <summary>
        /// Any value other than Unset turns every flag off and then enables exactly one group. For
        /// example, Group leaves only CanLoadGroupTypes true. General and Templates therefore
        /// disappear for every such value, and a value with no matching case leaves everything off.
        /// </summary>
        public AddConnectionType AddConnectionType
        {
            get
            {
                return addConnectionType;
            }
            set
            {
                addConnectionType = value;

                // Unset returns without restoring flags that an earlier assignment switched off.
                if (value == AddConnectionType.Unset)
                    return;

                // disable the types
                CanLoadNothing();

                switch (value)
                {
                    case AddConnectionType.Group:
                        CanLoadGroupTypes = true;
                        break;
                    case AddConnectionType.Information:
                        CanLoadDataEntryTypes = true;
                        break;
                    case AddConnectionType.SessionTool:
                        CanLoadSessionToolTypes = true;
                        break;
                    case AddConnectionType.Contact:
                        CanLoadContactTypes = true;
                        break;
                    case AddConnectionType.Document:
                        CanLoadDocumentTypes = true;
                        break;
                    case AddConnectionType.Credential:
                        CanLoadCredentialTypes = true;
                        break;
                    case AddConnectionType.Session:
                        // Session keeps the same license check as the constructor, so a Remote
                        // license still gets nothing here.
                        CanLoadSessionTypes = ConnectionManager.DataSource.Security.GetUserLicenseType() != UserLicenceTypeMode.Remote;
                        break;
                    case AddConnectionType.Import:
                        CanLoadImportTypes = true;
                        break;
                    default:
                        break;
                }
            }
        }

        public int AddBatch => 1;

        public bool CanLoadContactTypes { get; set; }
        public bool CanLoadCredentialTypes { get; set; }
        public bool CanLoadDataEntryTypes { get; set; }
        public bool CanLoadDocumentTypes { get; set; }
        public bool CanLoadGeneral { get; set; }
        public bool CanLoadGroupTypes { get; set; }
        public bool CanLoadImportTypes { get; set; }
        public bool CanLoadMisc => CanLoadSessionTypes;

        public bool CanLoadSessionToolTypes { get; set; }

        public bool CanLoadSessionTypes { get; set; }

        public bool CanLoadSyncTypes { get; set; }

        public bool CanLoadTemplates { get; set; }

        public bool CanLoadVPNTypes { get; set; }
        
        public Connection CurrentConnectionForTemplates { get; set; }

        /// <summary>
        /// Holds the Id of the first selected tile, or null when nothing is selected or the child
        /// is not a ConnectionTypeEntry. SaveOptions stores it as the last chosen item.
        /// </summary>
        public string CurrentNewEntryItem => (fbConnectionTypes.SelectedChildren.Length > 0 && fbConnectionTypes.SelectedChildren[0] is ConnectionTypeEntry connEntry) ? connEntry.Id : null;

        public bool IsChild { get; set; }

        /// <summary>
        /// Follows tile selection as the tile's prototype connection. OnOK replaces it with a
        /// freshly created entry.
        /// </summary>
        public Connection SelectedConnection { get; private set; }

        /// <summary>
        /// Returns an array with zero or one element, depending on whether a connection was chosen.
        /// </summary>
        public Connection[] GetList()
        {
            List<Connection> connections = new List<Connection>();
            if (SelectedConnection != null)
            {
                connections.Add(SelectedConnection);
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Rows are appended only when the tree's model is a ListStore; otherwise the call does
        /// nothing. The value order must stay in step with MODEL_COLUMN_TYPE.
        /// </summary>
        private void AddCategory(string text, ItemTypeEnum itemType, string svgName)
        {
            if (tvCategory.Model is ListStore l)
            {
                l.AppendValues(ImageResources.GetSvgSmallImage(svgName, ImagePaletteType.IconSelected).ToPixbuf(), text, itemType);
            }
        }

        /// <summary>
        /// Each Add*Types method follows the same pattern. It returns at once when its flag is off
        /// and skips descriptors the connection manager excludes. For each remaining descriptor it
        /// fills a tile's common fields through AddEntryItem, then attaches a new prototype
        /// connection carrying the descriptor's type and subtype.
        /// </summary>
        private void AddContactTypes()
        {
            if (!CanLoadContactTypes)
                return;

            foreach (var contactType in ContactTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(contactType))
                    continue;
                // Contact tiles always use ItemTypeEnum.Contact rather than a category from the
                // descriptor, so they appear only under the Contact category.
                var connItem = new ConnectionTypeEntry(ItemTypeEnum.Contact);
                AddEntryItem(connItem, contactType);
                connItem.Image = (Pixbuf)contactType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Contact);
                connItem.Connection.MetaInformation.ContactType = contactType.ConnectionType;
                connItem.Connection.MetaInformation.ConnectionSubType = contactType.SubType;
                fbConnectionTypes.Add(connItem);
            }
        }

        private void AddCredentialTypes()
        {
            if (!CanLoadCredentialTypes)
                return;

            foreach (CredentialResolverConnectionTypeDescriptor credType in CredentialTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(credType))
                    continue;

                var connItem = new ConnectionTypeEntry(credType.Category);
                AddEntryItem(connItem, credType);
                connItem.Image = (Pixbuf)credType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential);
                connItem.Connection.Credentials.CredentialType = credType.ConnectionType;
                connItem.Connection.Credentials.ConnectionSubType = credType.SubType;
                // The suffix labels the tile's kind next to its name.
                connItem.Suffix = UIResources.lblCredentials;
                fbConnectionTypes.Add(connItem);
            }
        }

        private void AddDataEntryTypes()
        {
            if (!CanLoadDataEntryTypes)
                return;

            foreach (var dataEntryType in DataEntryConnectionTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(dataEntryType))
                    continue;

                if (dataEntryType == null)
                    return;

                var connItem = new ConnectionTypeEntry(dataEntryType.Category);
                AddEntryItem(connItem, dataEntryType);
                connItem.Image = (Pixbuf)dataEntryType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry);
                // A data entry prototype records its type as a DataEntryConnectionTypeInfo added
                // to the connection's type list, rather than as a single field.
                connItem.Connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(dataEntryType.ConnectionType, dataEntryType.SubType));
                fbConnectionTypes.Add(connItem);
            }
        }

        private void AddDocumentTypes()
        {
            if (!CanLoadDocumentTypes)
                return;

            foreach (var docType in Kernel.DocumentTypeService.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(docType))
                    continue;

                var connItem = new ConnectionTypeEntry(docType.Category);
                AddEntryItem(connItem, docType);
                connItem.Image = (Pixbuf)docType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Document);
                connItem.Connection.Document.DocumentType = docType.ConnectionType;
                connItem.Connection.Document.ConnectionSubType = docType.SubType;
                fbConnectionTypes.Add(connItem);
            }
        }

        private void AddGroupTypes()
        {
            if (!CanLoadGroupTypes)
                return;

            foreach (GroupConnectionTypeDescriptor groupType in GroupConnectionTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(groupType))
                    continue;

                var connItem = new ConnectionTypeEntry(groupType.Category);
                AddEntryItem(connItem, groupType);
                connItem.Image = (Pixbuf)groupType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Group);
                connItem.Connection.GroupDetails.GroupType = groupType.ConnectionType;
                connItem.Connection.GroupDetails.ConnectionSubType = groupType.SubType;
                connItem.Suffix = UIResources.lblFolder;
                fbConnectionTypes.Add(connItem);
            }
        }

        private void AddSessionToolTypes()
        {
            if (!CanLoadSessionToolTypes)
                return;

            foreach (SessionToolConnectionTypeDescriptor toolType in SessionToolTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(toolType))
                    continue;

                var connItem = new ConnectionTypeEntry(toolType.Category);
                AddEntryItem(connItem, toolType);
                connItem.Image = (Pixbuf)toolType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.SessionTool);
                connItem.Connection.Tools.ConnectionType = toolType.ConnectionType;
                connItem.Connection.Tools.ConnectionSubType = toolType.SubType;
                connItem.Suffix = UIResources.lblMacroScriptTool;
                fbConnectionTypes.Add(connItem);
            }
        }

        /// <summary>
        /// Types in the Information and SessionTool categories are skipped here; the data entry and
        /// session tool loaders cover those. Repository types are skipped when repositories are
        /// unsupported.
        /// </summary>
        private void AddSessionTypes()
        {
            if (!CanLoadSessionTypes)
                return;
            
            foreach (var connectionType in ConnectionTypeManager.Descriptors)
            {
                if (connectionType.ConnectionCategory == ConnectionCategory.Information || connectionType.ConnectionCategory == ConnectionCategory.SessionTool)
                    continue;
                
                if (connectionType is RepositoryConnectionTypeDescriptor && !RepositoryManager.IsSupported)
                    continue;

                // The image and the prototype connection are created once and reused by every
                // sub-template tile of this type.
                Daldevel.Drawing.Image image = connectionType.GetLargeImage(null);
                var conn = ConnectionManager.CreateConnectionInstance(connectionType.ConnectionType);
                if (!ConnectionManager.IsExcludedType(connectionType))
                {
                    var connItem = new ConnectionTypeEntry(connectionType.ConnectionCategory) {Connection = conn};
                    AddEntryItem(connItem, connectionType);
                    connItem.Connection.ConnectionSubType = connectionType.SubType;
                    fbConnectionTypes.Add(connItem);
                }

                // sub templates
                if (!ArrayUtils.IsNullOrEmpty(connectionType.SubTemplateDescriptors))
                {
                    foreach (var subTemplate in connectionType.SubTemplateDescriptors)
                    {
                        // The sub-template key is the type's TypeID with the SubTemplateID
                        // appended. It is used both for the exclusion check and as
                        // DefaultTemplateId, which OnOK passes to CreateDefaultTypeTemplate.
                        string subTypeId = connectionType.TypeID + subTemplate.SubTemplateID;
                        if (ConnectionManager.IsExcludedType(subTypeId) || ConnectionManager.IsExcludedType(connectionType))
                            continue;

                        // The sub-template's own settings are not applied to the prototype here.
                        // OnOK applies them through SubTemplateDescriptor after creating the
                        // entry.
                        var connItem = new ConnectionTypeEntry(connectionType.ConnectionCategory);
                        connItem.Image = (Pixbuf)image;
                        connItem.Name = subTemplate.Name;
                        connItem.Connection = conn;
                        connItem.Connection.ConnectionSubType = connectionType.SubType;
                        connItem.Keywords = connectionType.Keywords;
						connItem.IsAddOn = connectionType.IsAddOn;
						// A sub-type tile counts as deprecated if either the parent type or the
						// sub-template is. IsSubTemplate lets IsFiltered hide it unless
						// chkShowSubTypes is checked.
						connItem.IsDeprecated = connectionType.IsDeprecated || subTemplate.IsDeprecated;
						connItem.IsExcludedFromFree = connectionType.IsExcludedFromFree;
                        connItem.DefaultTemplateId = subTypeId;
                        connItem.SubTemplateId = subTemplate.SubTemplateID;
                        connItem.SubTemplateDescriptor = subTemplate;
                        connItem.IsSubTemplate = true;
                        fbConnectionTypes.Add(connItem);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the fields shared by every descriptor-based tile. DefaultTemplateId gets the
        /// plain TypeID, which OnOK uses to create the entry from the type's saved defaults.
        /// </summary>
        private void AddEntryItem(ConnectionTypeEntry item, IConnectionTypeDescriptor connectionTypeDescriptor)
        {
            item.Name = connectionTypeDescriptor.Name;
            item.DefaultTemplateId = connectionTypeDescriptor.TypeID;
            item.Image = connectionTypeDescriptor.GetLargeImage(null).ToPixbuf();
            item.Keywords = connectionTypeDescriptor.Keywords;
            item.IsAddOn = connectionTypeDescriptor.IsAddOn;
            item.IsDeprecated = connectionTypeDescriptor.IsDeprecated || connectionTypeDescriptor.IsDeprecated;
            item.IsExcludedFromFree = connectionTypeDescriptor.IsExcludedFromFree;
            item.IsGeneral = connectionTypeDescriptor.IsGeneral;
            item.IsMisc = connectionTypeDescriptor.IsMisc;
		}

        private void AddSyncTypes()
        {
            if (!CanLoadSyncTypes)
                return;

            foreach (var syncType in SyncTypeManager.Descriptors)
            {
                if (ConnectionManager.IsExcludedType(syncType))
                    continue;

                var connItem = new ConnectionTypeEntry(ItemTypeEnum.Sync);
                AddEntryItem(connItem, syncType);
                connItem.Image = (Pixbuf)syncType.GetLargeImage(null);
                connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Sync);
                connItem.Connection.Sync.SyncType = syncType.ConnectionType;
                connItem.Connection.Sync.ConnectionSubType = syncType.SubType;
                connItem.Suffix = UIResources.lblSynchronizer;
                fbConnectionTypes.Add(connItem);
            }
        }

		/// <summary>
		/// Template tiles hold the template connection itself, and OnOK creates the entry from its
		/// ID. Only templates flagged UseInAdd are offered. In child mode, document, sync and group
		/// templates are left out.
		/// </summary>
		private void AddTemplates()
        {
            if (!CanLoadTemplates)
                return;

            foreach (var template in TemplateManager.Templates)
            {
                if (IsChild && (ConnectionDefinitionManager.IsDocumentType(template, false) || ConnectionDefinitionManager.IsSyncType(template, false) || ConnectionDefinitionManager.IsGroupType(template, false)))
                    continue;

                if (!template.Template.UseInAdd)
                    continue;

                string templateName = TemplateManager.GetTemplateName(template);
                
                var connItem = new ConnectionTypeEntry(ItemTypeEnum.Template)
                {
                    Image = ImageManager.GetLargeImage(template).ToPixbuf(),
                    Name = templateName,
                    Connection = template,
                    Suffix = UIResources.lblTemplate,
                };

                fbConnectionTypes.Add(connItem);
            }

        }

        private void AddVPNTypes()
        {
            if (!CanLoadVPNTypes)
                return;

            // Embedded-only VPN types are never offered. Exclusion is checked through VPNManager
            // rather than ConnectionManager.
            foreach (Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor vpnType in VPNManager.Descriptors)
            {
                if (vpnType.IsEmbeddedOnly ||  VPNManager.IsExcludedType(vpnType))
                    continue;
                // When no data source engine source is set, every remaining VPN type is offered;
                // otherwise only the types that source supports.
                if (EngineCurrencyManager.DataSourceEngine.DataSource == null || EngineCurrencyManager.DataSourceEngine.DataSource.IsVPNTypeSupported(vpnType))
                {
                    var connItem = new ConnectionTypeEntry(vpnType.Category);
                    AddEntryItem(connItem, vpnType);
                    connItem.Image = (Pixbuf)vpnType.GetLargeImage(null);
                    connItem.Connection = ConnectionManager.CreateConnectionInstance(ConnectionType.VPN);
                    connItem.Connection.VPN.Application = vpnType.Application;
                    connItem.Connection.VPN.ApplicationSubType = vpnType.ApplicationSubType;
                    fbConnectionTypes.Add(connItem);
                }
            }
        }

        /// <summary>
        /// Decides tile visibility for the selected category. Under General and Misc, typing search
        /// text widens the match to every unfiltered tile, whichever category it belongs to. With
        /// an empty search, only tiles flagged IsGeneral or IsMisc show. These two branches return
        /// before the free-edition Sync check below.
        /// </summary>
        private bool CanAdd(ConnectionTypeEntry item)
        {
            if (currentItemType == ItemTypeEnum.General)
            {
                if (!string.IsNullOrEmpty(txtSearchFilter.Text))
                    return !IsFiltered(item);
                return item.IsGeneral && !IsFiltered(item);
            }
            
            if (currentItemType == ItemTypeEnum.Misc)
            {
                if (!string.IsNullOrEmpty(txtSearchFilter.Text))
                    return !IsFiltered(item);
                return item.IsMisc && !IsFiltered(item);
            }

            if (RegistrationManager.IsFreeEdition && item.ItemType == ItemTypeEnum.Sync)
                return false;

            // general
            if (currentItemType == ItemTypeEnum.Unknown)
            {
                if (item.ItemType == ItemTypeEnum.Template || item.ItemType == ItemTypeEnum.Import)
                    return false;
                
                return !IsFiltered(item);
            }

            // connection
            if (currentItemType == ItemTypeEnum.Connection)
            {
                if (item.ItemType != ItemTypeEnum.Connection)
                    return false;

                if (item.ConnectionCategory == ConnectionCategory.SessionTool)
                    return false;
                
                return !IsFiltered(item);
            }

            // import
            if (currentItemType == ItemTypeEnum.Import)
                return false; // not on this screen

            // macro
            if (currentItemType == ItemTypeEnum.Macro)
            {
                if (item.ItemType != ItemTypeEnum.Macro)
                    return false;
                return !IsFiltered(item);
            }

            // Remaining categories need an exact type match. For example, with Credential
            // selected, a Credential tile that passes IsFiltered is shown and a Contact tile is
            // not.
            return (item.ItemType == currentItemType) && !IsFiltered(item);
        }

        /// <summary>
        /// Used by the AddConnectionType setter before it enables one group. Like that setter, it
        /// does not touch CanLoadMisc, which simply follows CanLoadSessionTypes.
        /// </summary>
        private void CanLoadNothing()
        {
            CanLoadCredentialTypes = false;
            CanLoadDocumentTypes = false;
            CanLoadContactTypes = false;
            CanLoadSyncTypes = false;
            CanLoadVPNTypes = false;
            CanLoadDataEntryTypes = false;
            CanLoadGroupTypes = false;
            CanLoadSessionToolTypes = false;
            CanLoadSessionTypes = false;
            CanLoadGeneral = false;
            CanLoadTemplates = false;
            CanLoadImportTypes = false;
        }
        /// <summary>
        /// Returns Unknown when no row is selected, which CanAdd treats as "show everything".
        /// </summary>
        private ItemTypeEnum GetSelectedCategory()
        {
            if (tvCategory.Selection.GetSelected(out var model, out var iter))
                return (ItemTypeEnum) model.GetValue(iter, MODEL_COLUMN_TYPE);

            return ItemTypeEnum.Unknown;
        }

        /// <summary>
        /// Returns true to hide a tile. The checks run in order: deprecated, free edition, add-on
        /// policy, child mode, sub-template, then search text. The search is case-insensitive
        /// through ToUpper. For example, the filter "shell" becomes "SHELL" and matches the name
        /// "My Shell". A tile whose name does not match and whose Keywords is null is hidden.
        /// </summary>
        private bool IsFiltered(ConnectionTypeEntry item)
        {
            var showDeprecated = chkShowDeprecatedEntry.Active;

            if (item.IsDeprecated && !showDeprecated)
                return true;

            if (item.IsExcludedFromFree && RegistrationManager.IsFreeEdition)
                return true;

            if (PolicyManager.Policy.DisableAddOn || PolicyManager.Policy.DisableAddOnEntries)
            {
                if (item.IsAddOn)
                    return true;
            }

            // In child mode, only these item types may be added; for example, Document, Group, VPN
            // and Import tiles are hidden.
            if (IsChild && item.ItemType != ItemTypeEnum.Connection && item.ItemType != ItemTypeEnum.Information && item.ItemType != ItemTypeEnum.Contact && item.ItemType != ItemTypeEnum.Macro && item.ItemType != ItemTypeEnum.Template && item.ItemType != ItemTypeEnum.Sync && item.ItemType != ItemTypeEnum.SessionTool && item.ItemType != ItemTypeEnum.Credential)
                return true;

            if (item.IsSubTemplate && !chkShowSubTypes.Active)
                return true;

            if (string.IsNullOrEmpty(txtSearchFilter.Text))
                return false;

            var filter = txtSearchFilter.Text.ToUpper();
            if (item.Name.ToUpper().Contains(filter))
                return false;

            return item.Keywords == null || !item.Keywords.Any(k => k.ToUpper().Contains(filter));
        }

        /// <summary>
        /// The order of these calls is the order rows appear in the category list. Each row is
        /// gated by the flag of the loader that fills its tiles.
        /// </summary>
        private void LoadTreeView()
        {
            // When the policy restricts the private vault to credentials and that vault is
            // current, only the Credential row and, when not in child mode, the Group row are
            // offered.
            if (PolicyManager.Policy.OnlyAllowCredentialsInPrivateVault && PrivateConnectionManager.IsCurrent)
            {
                // dedicated mode for private vault
                if (CanLoadCredentialTypes)
                    AddCategory(BusinessResources.ConnectionType_Credential, ItemTypeEnum.Credential, SvgNames.Credentials);
                if (!IsChild && CanLoadGroupTypes)
                    AddCategory(BusinessResources.ConnectionType_Group, ItemTypeEnum.Group, SvgNames.Folder);
                return;
            }


			if (CanLoadGeneral)
				AddCategory(UIResources.lblGeneral, ItemTypeEnum.General, SvgNames.Root);

			if (CanLoadSessionTypes)
                AddCategory(BusinessResources.ConnectionType_Session, ItemTypeEnum.Connection, SvgNames.Session);

			if (CanLoadDataEntryTypes)
				AddCategory(UIResources.lblInformation, ItemTypeEnum.Information, SvgNames.DataEntry);

			if (CanLoadContactTypes)
				AddCategory(BusinessResources.ConnectionType_Contact, ItemTypeEnum.Contact, SvgNames.Contact);

			if (CanLoadCredentialTypes)
                AddCategory(BusinessResources.ConnectionType_Credential, ItemTypeEnum.Credential, SvgNames.Credentials);

            // Child entries get no Document, Group, Sync or VPN rows, matching the types
            // IsFiltered hides in child mode.
            if (!IsChild)
            {
                if (CanLoadDocumentTypes)
                    AddCategory(BusinessResources.ConnectionType_Document, ItemTypeEnum.Document, SvgNames.Document);

                if (CanLoadGroupTypes)
                    AddCategory(BusinessResources.ConnectionType_Group, ItemTypeEnum.Group, SvgNames.Folder);

                if (CanLoadSyncTypes && !RegistrationManager.IsFreeEdition)
                    AddCategory(BusinessResources.ConnectionType_Sync, ItemTypeEnum.Sync, SvgNames.Sync);

				if (CanLoadVPNTypes)
                    AddCategory(BusinessResources.ConnectionType_VPN, ItemTypeEnum.VPN, SvgNames.VPN);
			}

			if (CanLoadSessionToolTypes)
                AddCategory(BusinessResources.ConnectionType_SessionTool, ItemTypeEnum.SessionTool, SvgNames.SessionTool);

			// Misc reuses the session flag, since its tiles come from the session type loader.
			if (CanLoadSessionTypes)
				AddCategory(UIResources.gbMiscellaneous, ItemTypeEnum.Misc, SvgNames.Category);

			if (!IsChild && CanLoadImportTypes)
			{
				// Import needs the import permission, and is blocked in the private vault only
				// when the policy says so.
				if (SecurityManager.CanImport && (!PolicyManager.Policy.DisableImportInPrivateVault || !PrivateConnectionManager.IsCurrent))
					AddCategory(UIResources.gbImport, ItemTypeEnum.Import, SvgNames.Import);
			}

			if (CanLoadTemplates)
                AddCategory(UIResources.gbTemplate, ItemTypeEnum.Template, SvgNames.Template);
        }

        #region Events
        /// <summary>
        /// When no tile is selected, SelectedConnection keeps whatever OnConnectionTypeChanged last
        /// set, which may be null.
        /// </summary>
        private void OnOK(object sender, EventArgs args)
        {
            // A template tile holds the template itself and the sub-type tiles of a type share
            // one entry: the new entry is an instance of the template, or of the tile's type
            // (its saved default settings first) with its sub-type applied.
            if (fbConnectionTypes.SelectedChildren.FirstOrDefault() is ConnectionTypeEntry item)
            {
                if (item.ItemType == ItemTypeEnum.Template)
                {
                    SelectedConnection = TemplateManager.CreateFromTemplate(item.Connection.ID.ToString());
                }
                else
                {
                    // Falls back to the tile's prototype connection when no default template
                    // instance is returned.
                    SelectedConnection = TemplateManager.CreateDefaultTypeTemplate(item.DefaultTemplateId, item.SubTemplateId, true, null, true) ?? item.Connection;
                    item.SubTemplateDescriptor?.Apply(SelectedConnection);
                }
            }

            // The chosen category and tile are persisted only on OK. Cancel leaves the saved
            // choice from the last OK in place.
            SaveOptions();
            Respond(ResponseType.Accept);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnChildActivated(object sender, ChildActivatedArgs args)
        {
            // Activating a tile clicks the OK button programmatically, so it takes the same path
            // as pressing OK.
            butOk.Click();
        }

        private ItemTypeEnum currentItemType;

        /// <summary>
        /// After re-filtering, the first visible tile is selected, so a category change always
        /// leaves a selection when any tile qualifies.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs args)
        {
            currentItemType = GetSelectedCategory();

            fbConnectionTypes.InvalidateFilter();
            SelectDefaultItem();
        }

        /// <summary>
        /// An empty selection returns early, so OK's sensitivity and SelectedConnection keep their
        /// previous values.
        /// </summary>
        private void OnConnectionTypeChanged(object sender, EventArgs args)
        {
            var items = fbConnectionTypes.SelectedChildren;
            if (items.Length == 0)
            {
                return;
            }

            var item = items[0] as ConnectionTypeEntry;
            if (item == null)
                return;

            butOk.Sensitive = true;
            SelectedConnection = item.Connection;
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            fbConnectionTypes.InvalidateFilter();
        }

        private void OnShowDeprecatedToggled(object sender, EventArgs args)
        {
            // This option is saved as soon as the box is toggled, unlike the category and item,
            // which are saved only on OK.
            OptionManager.Options.ShowDeprecatedEntry = chkShowDeprecatedEntry.Active;
            fbConnectionTypes.InvalidateFilter();
        }

        /// <summary>
        /// Order matters here. Category rows must exist before SelectTreeNode looks for the saved
        /// one, and tiles must exist before SelectListItem searches the visible ones.
        /// </summary>
        private void OnShown(object sender, EventArgs e)
        {
            LoadTreeView();

            AddSessionTypes();
            AddGroupTypes();
            AddDataEntryTypes();
            AddCredentialTypes();
            AddContactTypes();
            AddDocumentTypes();
            AddVPNTypes();
            AddSyncTypes();
            AddSessionToolTypes();
            AddTemplates();

            SelectTreeNode(OptionManager.Options.SelectedNewEntryNode);
            SelectListItem(OptionManager.Options.SelectedNewEntryItem);

            txtSearchFilter.GrabFocus();
        }

        private void OnShowSubTypes(object sender, EventArgs args)
        {
            OptionManager.Options.IncludeSubConnectionsInFilter = chkShowSubTypes.Active;
            fbConnectionTypes.InvalidateFilter();
        }

        #endregion

        /// <summary>
        /// Children that are not ConnectionTypeEntry tiles are always hidden.
        /// </summary>
        private bool FilterConnections(FlowBoxChild child)
        {
            var item = child as ConnectionTypeEntry;
            if (item == null)
                return false;

            return CanAdd(item);
        }

        /// <summary>
        /// Without a selected category row, neither the node nor the item is saved.
        /// </summary>
        private void SaveOptions()
        {
            if (!tvCategory.Selection.GetSelected(out var model, out var iter))
                return;
            
            OptionManager.Options.SelectedNewEntryNode = (ItemTypeEnum) model.GetValue(iter, MODEL_COLUMN_TYPE);
            OptionManager.Options.SelectedNewEntryItem = CurrentNewEntryItem;
        }

        /// <summary>
        /// Selects the first child in Children order that is visible and passes the filter. When
        /// none qualifies, the selection is left as it is.
        /// </summary>
        private void SelectDefaultItem()
        {
            if (fbConnectionTypes.Children.Length == 0)
                return;

            foreach (Widget child in fbConnectionTypes.Children)
            {
                if (child is FlowBoxChild flowBoxChild && flowBoxChild.IsVisible && flowBoxChild.ChildVisible)
                {
                    fbConnectionTypes.SelectChild(flowBoxChild);
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on the type of each visible tile's prototype connection and selects the first
        /// match, clearing any earlier selection.
        /// </summary>
        private void SelectListItem(ConnectionType connectionType)
        {
            foreach (Widget child in fbConnectionTypes.Children)
            {
                if (child is ConnectionTypeEntry flowBoxChild && child.IsVisible && child.ChildVisible && flowBoxChild.Connection.ConnectionType == connectionType)
                {
                    fbConnectionTypes.UnselectAll();
                    fbConnectionTypes.SelectChild(flowBoxChild);
                    return;
                }
            }
        }

        /// <summary>
        /// Looks for the visible tile whose Id equals the saved id. If none exists, it falls back
        /// to a default connection type chosen by the ApplicationManager flag, and if that also
        /// finds nothing, the selection is unchanged.
        /// </summary>
        private void SelectListItem(string id)
        {
            foreach (Widget child in fbConnectionTypes.Children)
            {
                if (child.IsVisible && child.ChildVisible)
                {
                    if (child is ConnectionTypeEntry flowBoxChild)
                    {
                        if (flowBoxChild.Id == id)
                        {
                            fbConnectionTypes.UnselectAll();
                            fbConnectionTypes.SelectChild(flowBoxChild);
                            return;
                        }
                    }
                }
            }

            SelectListItem(ApplicationManager.IsRemoteDesktopManager ? ConnectionType.Session : ConnectionType.DataEntry);
        }

        /// <summary>
        /// Returning true from the Foreach callback stops the walk at the first matching row. If no
        /// row matches, the first row is selected. An empty model selects nothing.
        /// </summary>
        private void SelectTreeNode(ItemTypeEnum selectedNewEntryNode)
        {
            bool nodeSelected = false;
            tvCategory.Model.Foreach((model, path, iter) =>
            {
                if ((ItemTypeEnum)model.GetValue(iter, MODEL_COLUMN_TYPE) != selectedNewEntryNode) return false;

                nodeSelected = true;
                tvCategory.Selection.SelectIter(iter);
                return true;
            });

            if (!nodeSelected && tvCategory.Model.GetIterFirst(out var iter))
            {
                tvCategory.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// Children that are not tiles sort after tiles. Names compare ordinally, so the comparison
        /// is case-sensitive: "Zeta" sorts before "alpha" because uppercase letters have lower
        /// codes.
        /// </summary>
        private int SortConnections(FlowBoxChild child1, FlowBoxChild child2)
        {
            var conn1 = child1 as ConnectionTypeEntry;
            var conn2 = child2 as ConnectionTypeEntry;

            if (conn1 == null)
                return 1;

            if (conn2 == null)
                return -1;

            return string.Compare(conn1.Name, conn2.Name, StringComparison.Ordinal);
        }
    }


}
