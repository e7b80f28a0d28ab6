/*
 * Builds the context menu for the selected connections from the SessionMenu layout. The private
 * constructor loads and translates the layout and wraps each action item with the action state
 * that decides its availability. It then applies those states once for the current selection. The
 * public constructor's body runs afterwards through chaining and relabels the edit, open, delete,
 * rename and export items for a single entry, a group, or several entries. Because that
 * relabelling comes last, it overrides the translated layout texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Menus
{
    public class SessionMenu : Menu
    {
        /// <summary>
        /// Autoconnect fills these from the layout objects of the same name. They are kept as
        /// fields because the public constructor relabels them; the other items are fetched by name
        /// only once.
        /// </summary>
        [Builder.Object]
        private readonly MenuItem mnuEditConnection;

        [Builder.Object]
        private readonly MenuItem mnuOpenConnection;

        [Builder.Object]
        private readonly MenuItem mnuDeleteConnection;

        [Builder.Object]
        private readonly MenuItem mnuRenameConnection;

        [Builder.Object]
        private readonly MenuItem mnuExportSelection;

        /// <summary>
        /// Holds one wrapper per action item; RefreshActionButtons pushes the selection state to
        /// each.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();

        /// <summary>
        /// Calling CreateBuilder without arguments passes this file's path, which selects the
        /// layout resource named after it.
        /// </summary>
        public SessionMenu(IConnectionSource source) : this(source, BuilderHelper.CreateBuilder())
        {
            // This snapshot is separate from the one RefreshActionButtons builds, though both read
            // the same source.
            var states = new ConnectionControlStates(source);

            var connections = states.CurrentConnections;

            // A selected group other than the root gets the group wording for Edit.
            if (states.IsGroupSelected && !states.IsRootSelected)
            {
                mnuEditConnection.Label = UIResources.mnuEditConnection_Group;
            }
            else
            {
                mnuEditConnection.Label = UIResources.mnuEditConnection;
            }


            var arrayLength = connections.Length;
            // Counts the selected connections that are not open yet, and the group Open label
            // shows that count. With three selected and one already open, Open reads 2 while
            // Delete still shows 3.
            var connectedCount = connections.Count(c => !OpenedConnectionManager.IsOpened(c));

            if (arrayLength > 1)
            {
                if (states.IsGroupSelected)
                {
                    mnuOpenConnection.Label = string.Format(UIResources.mnuOpenConnection_GroupMultiSelect, connectedCount);
                    mnuDeleteConnection.Label = string.Format(UIResources.mnuDeleteConnection_GroupMultiSelect, arrayLength);
                    mnuRenameConnection.Label = UIResources.mnuRenameConnection_Group;
                    mnuExportSelection.Label = UIResources.mnuExportRDMConnection_Group;
                }
                else
                {
                    mnuOpenConnection.Label = string.Format(UIResources.mnuOpenConnection_MultiSelect, arrayLength);
                    mnuDeleteConnection.Label = string.Format(UIResources.mnuDeleteConnection_MultiSelect, arrayLength);
                    mnuRenameConnection.Label = UIResources.mnuRenameConnection;
                    mnuExportSelection.Label = string.Format(UIResources.mnuExportRDMConnection_MultiSelect, arrayLength);
                }
            }
            else
            {
                mnuOpenConnection.Label = UIResources.mnuOpenConnection;
                mnuExportSelection.Label = UIResources.mnuExportRDMConnection;
                if (Source.CurrentGroupConnection != null)
                {
                    mnuDeleteConnection.Label = UIResources.mnuDeleteConnection_Group;
                    mnuRenameConnection.Label = UIResources.mnuRenameConnection_Group;
                }
                else
                {
                    mnuDeleteConnection.Label = UIResources.mnuDeleteConnection;
                    mnuRenameConnection.Label = UIResources.mnuRenameConnection;
                }
            }
        }

        /// <summary>
        /// Autoconnect must run before the wrappers below, since they use the fields it fills.
        /// Source must also be set before RefreshActionButtons reads it.
        /// </summary>
        private SessionMenu(IConnectionSource source, Builder builder) : base(builder.GetRawOwnedObject("SessionMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Source = source;

            // Items not kept as fields are looked up by their layout name. A name missing from the
            // layout, or an object that is not a MenuItem, gives null here.
            actionButtons.Add(new ActionButton(builder.GetObject("mnuClose") as MenuItem)
            {
                ActionState = ActionStateManager.CloseSessionState
            });
            
            actionButtons.Add(new ActionButton(mnuOpenConnection)
            {
                ActionState = ActionStateManager.OpenSessionState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuView") as MenuItem)
            {
                ActionState = ActionStateManager.ViewState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuViewPassword") as MenuItem)
            {
                ActionState = ActionStateManager.ViewPasswordState
            });

            // Several items share one state. This item and Open both use OpenSessionState, Add and
            // Add Entry share AddEntryState, and the two Export Selection and two Export All items
            // also share theirs.
            actionButtons.Add(new ActionButton(builder.GetObject("mnuCustomOpen") as MenuItem, false)
            {
                ActionState = ActionStateManager.OpenSessionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuOpenFullScreenConnection") as MenuItem)
            {
                ActionState = ActionStateManager.OpenFullscreenState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuOpenFromTemplate") as MenuItem)
            {
                ActionState = ActionStateManager.OpenFromTemplateState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuOpenEmbeddedConnection") as MenuItem)
            {
                ActionState = ActionStateManager.OpenEmbeddedState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuOpenFromCredentialEntry") as MenuItem)
            {
                ActionState = ActionStateManager.OpenFromCredentialEntry
            });
            
            actionButtons.Add(new ActionButton(mnuDeleteConnection)
            {
                ActionState = ActionStateManager.DeleteConnectionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuCloneConnection") as MenuItem)
            {
                ActionState = ActionStateManager.CloneConnectionState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuAdd") as MenuItem, false)
            {
                ActionState = ActionStateManager.AddEntryState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddConnection") as MenuItem)
            {
                ActionState = ActionStateManager.AddConnectionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddCredential") as MenuItem)
            {
                ActionState = ActionStateManager.AddCredentialState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddDocument") as MenuItem)
            {
                ActionState = ActionStateManager.AddDocumentEntryState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddDataEntry") as MenuItem)
            {
                ActionState = ActionStateManager.AddDataEntryState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddEntry") as MenuItem)
            {
                ActionState = ActionStateManager.AddEntryState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuAddGroup") as MenuItem)
            {
                ActionState = ActionStateManager.AddGroupState
            });

            actionButtons.Add(new ActionButton(mnuEditConnection)
            {
                ActionState = ActionStateManager.EditConnectionState
            });
            
            actionButtons.Add(new ActionButton(mnuRenameConnection)
            {
                ActionState = ActionStateManager.RenameConnectionState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuImportConnection") as MenuItem)
            {
                ActionState = ActionStateManager.ImportConnectionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuImportRDP") as MenuItem)
            {
                ActionState = ActionStateManager.ImportRDPState
            });

            actionButtons.Add(new ActionButton(mnuExportSelection)
            {
                ActionState = ActionStateManager.ExportSelectionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuExportRDP") as MenuItem)
            {
                ActionState = ActionStateManager.ExportRDPState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuExportSelectionXml") as MenuItem)
            {
                ActionState = ActionStateManager.ExportSelectionState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuExportAll") as MenuItem)
            {
                ActionState = ActionStateManager.ExportAllConnectionsState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuExportAllXml") as MenuItem)
            {
                ActionState = ActionStateManager.ExportAllConnectionsState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuOpenExternalConnection") as MenuItem)
            {
                ActionState = ActionStateManager.OpenExternalState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuExpandAll") as MenuItem)
            {
                ActionState = ActionStateManager.ExpandAllState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuCollapseAll") as MenuItem)
            {
                ActionState = ActionStateManager.CollapseAllState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuProperties") as MenuItem)
            {
                ActionState = ActionStateManager.PropertiesState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuFlagAsFavorite") as MenuItem)
            {
                ActionState = ActionStateManager.AddToLocalFavoritesState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuUnflagFavorite") as MenuItem)
            {
                ActionState = ActionStateManager.RemoveFromLocalFavoritesState
            });
            
            actionButtons.Add(new ActionButton(builder.GetObject("mnuCheckIn") as MenuItem)
            {
                ActionState = ActionStateManager.CheckInState
            });

            actionButtons.Add(new ActionButton(builder.GetObject("mnuCheckOut") as MenuItem)
            {
                ActionState = ActionStateManager.CheckOutState
            });
            
            // The states are applied only here; nothing in this class refreshes them later, so
            // they reflect the selection when the menu was built.
            RefreshActionButtons();
        }

        /// <summary>
        /// Set once in the private constructor; both constructors' later steps and
        /// RefreshActionButtons read it.
        /// </summary>
        private IConnectionSource Source { get; }

        private void RefreshActionButtons()
        {
            // A fresh snapshot is taken on each call, so the states follow the source's current
            // selection.
            var states = new ConnectionControlStates(Source);
            
            actionButtons.ForEach(button => { button.SetControlState(Source, states); });
        }
    }
}
