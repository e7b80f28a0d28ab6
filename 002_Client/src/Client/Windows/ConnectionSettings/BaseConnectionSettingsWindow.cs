/*
 * Builds a modal settings dialog for one connection entry from a GTK Builder layout. It pairs a
 * tree view of category rows with a Stack of page widgets, and each page's title is both the row
 * text and the stack child name. The constructor picks pages from the entry's type, the edit mode,
 * whether the type may change and what the data source supports; selecting a row shows the stack
 * child with that name. Pages that implement IOptionChangeAware hear about option changes raised
 * by other pages or by the type tile through DispatchSignal. The window registers with
 * OptionChangeManager during construction, signals readiness once every page exists, and
 * unregisters on Destroy.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Views.Connections.AssetSettings;
using Client.Views.Connections.EventsSettings;
using Client.Windows.Select;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;

namespace Client.Windows.ConnectionSettings
{
    /// <summary>
    /// Subclasses supply the optional first page by overriding GetGeneralSettings and may extend
    /// Save; the rest of the page list is fixed here.
    /// </summary>
    public class BaseConnectionSettingsWindow : BaseModalDialog, IOptionChangeDispatcher
    {
        /// <summary>
        /// Column index of the title in the tree view's ListStore; AppendValues in AddPage writes
        /// the pixbuf to column 0 and the title to column 1.
        /// </summary>
        private const int COLUMN_SETTING_CATEGORY_NAME = 1;

        /// <summary>
        /// Fields marked Builder.ObjectAttribute are filled by builder.Autoconnect in the private
        /// constructor, so they stay null until that call runs.
        /// </summary>
        [Builder.ObjectAttribute]
        private readonly Button butChangeType;

        [Builder.ObjectAttribute]
        private readonly Stack settingsStack;

        [Builder.ObjectAttribute]
        private readonly TreeView tvSettings;

        [Builder.ObjectAttribute]
        private readonly Frame frmChangeType;

        /// <summary>
        /// Type-specific page from the settings view factory, kept so it can be swapped out when
        /// the type changes or moved into the embedded notebook.
        /// </summary>
        private Widget customizedView;

        /// <summary>
        /// Tile showing the current type descriptor; its SubMode is what Save copies back to the
        /// entry.
        /// </summary>
        private ConnectionTypeSelectionView typeSelectionView;

        /// <summary>
        /// Chains to the private constructor with a fresh builder, so readiness is signalled only
        /// after every page and the type tile have been added.
        /// </summary>
        protected BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, ConnectionEditMode connectionEditMode,
                                               bool isNew, bool showGeneral = true, bool canChangeType = false)
            : this(connection, typeDescriptor, connectionEditMode, isNew, showGeneral, canChangeType, BuilderHelper.CreateBuilder())
        {
            OptionChangeManager.SignalDispatcherReady(this);
        }

        private BaseConnectionSettingsWindow(Connection connection, IConnectionTypeDescriptor typeDescriptor, ConnectionEditMode connectionEditMode,
                                             bool isNew, bool showGeneral, bool canChangeType, Builder builder) : base(builder.GetRawOwnedObject("SettingsWindow"))
        {
            Connection = connection;
            // Binds the marked fields and the layout's signal handlers to this instance; every
            // later step uses those widgets, so this must come first.
            builder.Autoconnect(this);

            this.Translate();

            OptionChangeManager.RegisterDispatcher(this, false);

            Title = connection.Name;

            Descriptor = typeDescriptor;
            ConnectionEditMode = connectionEditMode;
            IsNew = isNew;

            butChangeType.Visible = canChangeType;

            // The general page, when a subclass returns one, is added before the custom view so
            // that it becomes the first row and the page SelectFirstPage shows.
            if (showGeneral)
            {
                var generalSettings = this.GetGeneralSettings();

                if (generalSettings != null)
                {
                    this.AddPage(generalSettings, UIResources.lblGeneral,
                        ImageResources.GetSvgSmallImage(SvgNames.General, ImagePaletteType.Light).ToPixbuf());
                }
            }

            this.AddCustomView();

            // When the type may still be changed, only the general and type-specific pages are
            // built and every page below is skipped.
            if (!canChangeType)
            {
                // Root favorites get a single root user-interface page instead of the description,
                // user-interface and custom-field pages.
                if (this.Connection.ConnectionType != ConnectionType.RootFavorite)
                {
                    this.AddPage(new ConnectionMoreInformationSettingsView(connection), UIResources.gbDescription,
                        ImageResources.GetSvgSmallImage(SvgNames.Description, ImagePaletteType.Light).ToPixbuf());
                    this.AddPage(new ConnectionUserInterfaceSettingsView(connection), UIResources.gbUserInterface,
                        ImageResources.GetSvgSmallImage(SvgNames.UserInterface, ImagePaletteType.Light).ToPixbuf());
                    this.AddPage(new ConnectionCustomFieldsSettingsView(connection), UIResources.gbCustomFields,
                        ImageResources.GetSvgSmallImage(SvgNames.CustomField, ImagePaletteType.Light).ToPixbuf());
                }
                else
                {
                    this.AddPage(new ConnectionRootUserInterfaceSettingsView(connection), UIResources.gbUserInterface,
                        ImageResources.GetSvgSmallImage(SvgNames.UserInterface, ImagePaletteType.Light).ToPixbuf());
                }

                if (this.Connection.ConnectionType != ConnectionType.RootFavorite)
                {
                    this.AddPage(new ConnectionVPNSettingsView(connection), UIResources.gbVPNTunnelGateway,
                        ImageResources.GetSvgSmallImage(SvgNames.VPN, ImagePaletteType.Light).ToPixbuf());
                }

                // Permissions need all four: security support in the data source, no private
                // connection as the current one, a top-level (non-child) entry and a data source
                // that is not in web mode.
                if (DataSourceManager.DataSource.IsSecuritySupported
                    && !PrivateConnectionManager.IsCurrent
                    && this.Connection != null && !this.Connection.IsChild
                    && ConnectionManager.DataSource.DataSourceType != DataSourceType.WebMode)
                {
                    this.AddPage(new ConnectionPermissionsSettingsView(connection), UIResources.gbPermissions,
                        ImageResources.GetSvgSmallImage(SvgNames.SecurityPermissions, ImagePaletteType.Light).ToPixbuf());
                }

                // Password management applies to session, credential, data-entry and group
                // entries, except playlist and sync types.
                if (ConnectionDefinitionManager.IsSessionType(this.Connection)
                    || ConnectionDefinitionManager.IsCredentialType(this.Connection)
                    || ConnectionDefinitionManager.IsDataEntryType(this.Connection)
                    || ConnectionDefinitionManager.IsGroupType(this.Connection))
                {
                    if (!ConnectionDefinitionManager.IsPlaylistType(this.Connection) 
                        && !ConnectionDefinitionManager.IsSyncType(this.Connection))
                    {
                        this.AddPage(new ConnectionPasswordManagementSettingsView(connection), UIResources.gbPasswordManagement,
                            ImageResources.GetSvgSmallImage(SvgNames.PasswordManagement, ImagePaletteType.Light).ToPixbuf());
                    }
                }

                // Every non-root entry gets the security page; a root favorite gets it only when
                // the data source supports security.
                if (this.Connection.ConnectionType != ConnectionType.RootFavorite || ConnectionManager.DataSource.IsSecuritySupported)
                {
                    this.AddPage(new ConnectionSecuritySettingsView(connection), UIResources.gbSecuritySettings,
                        ImageResources.GetSvgSmallImage(SvgNames.SecuritySettings, ImagePaletteType.Light).ToPixbuf());
                }

                // Because && binds tighter than ||, this reads as (session type with recording
                // supported for its type and subtype) or group type or root favorite; the data
                // source must then also support recording.
                if (ConnectionDefinitionManager.IsSessionType(this.Connection) && ConnectionTypeManager.SupportSessionRecording(this.Connection.ConnectionType, this.Connection.ConnectionSubType) || ConnectionDefinitionManager.IsGroupType(this.Connection) || this.Connection.ConnectionType == ConnectionType.RootFavorite)
                {
                    if (SessionRecordingManager.IsSupported(DataSourceManager.DataSource))
                    {
                        this.AddPage(new ConnectionSessionRecordingSettingsView(connection), UIResources.gbSessionRecording,
                            ImageResources.GetSvgSmallImage(SvgNames.SessionRecording, ImagePaletteType.Light).ToPixbuf());
                    }
                }

                if (this.Connection.ConnectionType == ConnectionType.RootFavorite)
                {
                    this.AddPage(new ConnectionRootSettingsView(connection), UIResources.gbSettings,
                        ImageResources.GetSvgSmallImage(SvgNames.Options, ImagePaletteType.Light).ToPixbuf());
                }
                else
                {
                    this.AddPage(new ConnectionAssetSettingsView(connection), UIResources.gbAsset,
                        ImageResources.GetSvgSmallImage(SvgNames.Asset, ImagePaletteType.Light).ToPixbuf());

                    // Events are offered only to session and data-entry entries, again excluding
                    // playlist and sync types.
                    if (ConnectionDefinitionManager.IsSessionType(this.Connection)
                        || ConnectionDefinitionManager.IsDataEntryType(this.Connection))
                    {
                        if (!ConnectionDefinitionManager.IsPlaylistType(this.Connection)
                            && !ConnectionDefinitionManager.IsSyncType(this.Connection))
                        {
                            this.AddPage(new ConnectionEventsSettingsView(connection), UIResources.gbEvents,
                                ImageResources.GetSvgSmallImage(SvgNames.Events, ImagePaletteType.Light).ToPixbuf());
                        }
                    }
                }

                // Sub-connections additionally need normal edit mode, so they are never shown in
                // view mode.
                if (ConnectionDefinitionManager.IsSessionType(this.Connection)
                    || ConnectionDefinitionManager.IsContactType(this.Connection)
                    || ConnectionDefinitionManager.IsDataEntryType(this.Connection))
                {
                    if (SubConnectionManager.IsSupported
                        && this.ConnectionEditMode == ConnectionEditMode.Normal
                        && !ConnectionDefinitionManager.IsPlaylistType(this.Connection) 
                        && !ConnectionDefinitionManager.IsSyncType(this.Connection)
                        && this.Connection.ConnectionType != ConnectionType.RootFavorite)
                    {
                        this.AddPage(new ConnectionSubConnectionsSettingsView(connection), UIResources.gbSubConnections,
                            ImageResources.GetSvgSmallImage(SvgNames.SubConnection, ImagePaletteType.Light).ToPixbuf());
                    }
                }

                // Only one logs page is added. Data-entry types take the data-entry log view
                // first; otherwise NetworkVPN entries get the VPN log view and other session or
                // credential entries the session log view. Private entries qualify only when the
                // data source settings include private vault logs.
                if (ConnectionDefinitionManager.IsSessionType(this.Connection)
                    || ConnectionDefinitionManager.IsDataEntryType(this.Connection)
                    || ConnectionDefinitionManager.IsCredentialType(this.Connection))
                {
                    if (ConnectionManager.DataSource.Log.IsSupported && this.Connection != null)
                    {
                        if (!this.Connection.IsPrivate || ConnectionManager.DataSourceSettings.IncludePrivateVaultLogs)
                        {
                            if (!ConnectionDefinitionManager.IsPlaylistType(this.Connection)
                                && !ConnectionDefinitionManager.IsSyncType(this.Connection)
                                && this.Connection.ConnectionType != ConnectionType.RootFavorite)
                            {
                                if (ConnectionDefinitionManager.IsDataEntryType(connection))
                                {
                                    this.AddPage(new ConnectionDataEntryLogSettingsView(connection), UIResources.gbLogs,
                                        ImageResources.GetSvgSmallImage(SvgNames.Log, ImagePaletteType.Light).ToPixbuf());
                                }
                                else if (ConnectionDefinitionManager.IsSessionType(connection) || ConnectionDefinitionManager.IsCredentialType(connection))
                                {
                                    if (connection.ConnectionType == ConnectionType.NetworkVPN)
                                    {
                                        this.AddPage(new ConnectionVPNLogSettingsView(connection), UIResources.gbLogs,
                                            ImageResources.GetSvgSmallImage(SvgNames.Log, ImagePaletteType.Light).ToPixbuf());
                                    }
                                    else
                                    {
                                        this.AddPage(new ConnectionSessionLogSettingsView(connection), UIResources.gbLogs,
                                            ImageResources.GetSvgSmallImage(SvgNames.Log, ImagePaletteType.Light).ToPixbuf());
                                    }
                                }
                            }
                        }
                    }
                }

                if (this.Connection.ConnectionType != ConnectionType.RootFavorite)
                {
                    this.AddPage(new ConnectionAdvancedSettingsView(connection), UIResources.gbAdvanced,
                        ImageResources.GetSvgSmallImage(SvgNames.Advanced, ImagePaletteType.Light).ToPixbuf());
                }

                // Home page and wake-on-LAN are paired: both appear only for session entries that
                // are not playlist, sync or root.
                if (ConnectionDefinitionManager.IsSessionType(this.Connection)
                    && !ConnectionDefinitionManager.IsPlaylistType(this.Connection)
                    && !ConnectionDefinitionManager.IsSyncType(this.Connection) 
                    && this.Connection.ConnectionType != ConnectionType.RootFavorite)
                {
                    this.AddPage(new ConnectionHomePageSettingsView(connection), UIResources.gbHomePage,
                        ImageResources.GetSvgSmallImage(SvgNames.Home, ImagePaletteType.Light).ToPixbuf());
                    this.AddPage(new ConnectionWakeOnLanSettingsView(connection),  UIResources.gbWakeOnLAN,
                        ImageResources.GetSvgSmallImage(SvgNames.WakeOnLan, ImagePaletteType.Light).ToPixbuf());
                }
            }

            // DisableChangeTypes mirrors canChangeType, so the tile allows switching only when the
            // dialog was opened for a type change.
            this.typeSelectionView = new ConnectionTypeSelectionView
            {
                Image = typeDescriptor.DefaultLargeImage,
                Text = typeDescriptor.Name,
                TypeDescriptor = typeDescriptor,
                DisableChangeTypes = !canChangeType
            };

            // The tile is the sender here and is not a stack child, so DispatchSignal passes its
            // change to every option-aware page.
            this.typeSelectionView.SelectedChanged += DispatchSignal; 

            this.typeSelectionView.SubMode = this.Connection.SubMode;
            // The tile is shown and marked selected only when the descriptor matches the entry's
            // type and subtype; a mismatching descriptor leaves it hidden.
            this.typeSelectionView.Visible = this.typeSelectionView.Selected = typeDescriptor.IsOfType(this.Connection.ConnectionType, this.Connection.ConnectionSubType);

            this.frmChangeType.Add(this.typeSelectionView);

            // Selecting the first row raises the selection change, which makes the stack show the
            // matching page.
            this.SelectFirstPage();
        }

        public bool IsReady { get; set; }

        /// <summary>
        /// View mode is the only edit mode reported as read-only by this property.
        /// </summary>
        public bool IsViewMode => ConnectionEditMode == ConnectionEditMode.View;

        protected Connection Connection
        {
            get;
        }

        protected IConnectionTypeDescriptor Descriptor
        {
            get;
            set;
        }

        protected ConnectionEditMode ConnectionEditMode
        {
            get;
            set;
        }

        protected bool IsNew
        {
            get;
        }

        /// <summary>
        /// Unregisters after the base teardown so the option manager stops dispatching to this
        /// window.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            OptionChangeManager.UnregisterDispatcher(this);
        }

        /// <summary>
        /// Relays an option change to every stack page except the one that raised it. For example,
        /// when page A reports "X", pages B and C that implement IOptionChangeAware receive
        /// OptionChanged("X", value), while A and any page without the interface are skipped.
        /// </summary>
        public void DispatchSignal(object sender, string optionName, object option)
        {
            foreach (Widget child in settingsStack.Children)
            {
                if (child != sender)
                {
                    if (child is IOptionChangeAware aware)
                    {
                        aware.OptionChanged(optionName, option);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a separate read-only notebook with the type-specific page, a new description page
        /// and a new asset page. The custom view is taken out of the stack first because a widget
        /// can have only one parent. NoShowAll keeps a later ShowAll on the notebook from changing
        /// these pages' visibility, and SetViewOnly is applied only to pages that derive from
        /// BaseConnectionSettingsView.
        /// </summary>
        public Notebook GetEmbeddedForm()
        {
            var settingsControl = new Notebook();

            if (this.customizedView != null)
            {
                this.customizedView.NoShowAll = true;
                this.settingsStack.Remove(this.customizedView);

                settingsControl.AppendPage(this.customizedView, new Label(this.Descriptor.Name));
            }
            settingsControl.AppendPage(new ConnectionMoreInformationSettingsView(this.Connection) { NoShowAll = true}, new Label(UIResources.gbDescription));
            settingsControl.AppendPage(new ConnectionAssetSettingsView(this.Connection) { NoShowAll = true}, new Label(UIResources.gbAsset));

            foreach (var child  in settingsControl.Children)
            {
                if (child is BaseConnectionSettingsView baseConnectionView)
                {
                    baseConnectionView.SetViewOnly();
                }
            }

            return settingsControl;
        }

        /// <summary>
        /// Returning null means no general page is added.
        /// </summary>
        protected virtual Widget GetGeneralSettings()
        {
            return null;
        }

        /// <summary>
        /// Saves the sub-mode chosen in the type tile first (a type without sub-modes keeps the
        /// entry's), then each page in stack order.
        /// </summary>
        protected virtual void Save()
        {
            if (this.typeSelectionView.SubMode != -1)
                this.Connection.SubMode = this.typeSelectionView.SubMode;
            
            // Pages save in stack order and saving stops at the first failure. Pages before it
            // have already saved, later ones are not saved, and the dialog stays open.
            var hasFail = false;

            foreach (var page in this.settingsStack.Children)
            {
                if (page is ISettingPage settingPage)
                {
                    if (!settingPage.Save())
                    {
                        hasFail = true;
                        break;
                    }
                }
            }

            if (!hasFail)
            {
                // Accept is reported to whoever runs the dialog before it is hidden.
                this.Respond(ResponseType.Accept);
                this.Hide();
            }
        }

        /// <summary>
        /// Removes the previous type-specific page from the stack, asks the factory for one
        /// matching the current descriptor and adds it under the descriptor's name. A null result
        /// leaves no custom page.
        /// </summary>
        private void AddCustomView()
        {
            if (this.customizedView != null)
            {
                this.settingsStack.Remove(this.customizedView);
            }

            this.customizedView = SettingsViewFactories.SettingsView.Create(this.Descriptor, this.Connection);

            if (this.customizedView != null)
            {
                this.AddPage(this.customizedView, this.Descriptor.Name,
                    ImageResources.GetSvgSmallImage(this.Descriptor.SvgName, ImagePaletteType.Light).ToPixbuf());
            }
        }

        /// <summary>
        /// The title doubles as the stack child name, which is how OnSelectionChanged finds the
        /// page for a row. If the tree model is not a ListStore, the method returns early and the
        /// view is added neither to the stack nor to the list.
        /// </summary>
        private void AddPage(Widget view, string title, Pixbuf image)
        {
            var model = this.tvSettings.Model as ListStore;

            if (model == null)
            {
                return;
            }

            this.settingsStack.AddNamed(view, title);
            model.AppendValues(image, title);
        }

        /// <summary>
        /// Clears only the category rows; stack children are left in place.
        /// </summary>
        private void ClearStore()
        {
            if (this.tvSettings.Model is ListStore model)
            {
                model.Clear();
            }
        }

        /// <summary>
        /// Reads the title column of the selected row, or returns an empty string when nothing is
        /// selected.
        /// </summary>
        private string GetSettingPage()
        {
            if (this.tvSettings.Selection.GetSelected(out var model, out var iter))
            {
                return (string) model.GetValue(iter, COLUMN_SETTING_CATEGORY_NAME);
            }

            return string.Empty;
        }

        /// <summary>
        /// On an empty model GetIterFirst fails and no row is selected.
        /// </summary>
        private void SelectFirstPage()
        {
            if (tvSettings.Model.GetIterFirst(out var iter))
            {
                this.tvSettings.Selection.SelectIter(iter);
            }
        }

        /// <summary>
        /// On Ok the descriptor is replaced, all category rows are cleared and the new type's
        /// custom page is added, so the list then holds only that row. The finally block destroys
        /// the selection dialog and reselects the first row whether or not a new type was chosen.
        /// </summary>
        private void OnChangeType(object sender, EventArgs args)
        {
            var windowtypeSelection = new TypeDescriptorSelectionWindow(this.Connection.ConnectionType, this.Descriptor);

            try
            {
                if (windowtypeSelection.Run() == (int) ResponseType.Ok)
                {
                    this.Descriptor = windowtypeSelection.SelectedDescriptor;
                    this.ClearStore();
                    this.AddCustomView();
                }
            }
            finally
            {
                windowtypeSelection.Destroy();
                this.SelectFirstPage();
            }
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Switches the stack instantly, without animation, to the child named after the
            // selected row's title.
            this.settingsStack.SetVisibleChildFull(this.GetSettingPage(), StackTransitionType.None);
        }

        private void OnSave(object sender, EventArgs args)
        {
            // Saving may leave the dialog open when a page reports failure.
            this.Save();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Cancelling only hides the dialog: no page is saved and no response is emitted.
            this.Hide();
        }
    }
}
