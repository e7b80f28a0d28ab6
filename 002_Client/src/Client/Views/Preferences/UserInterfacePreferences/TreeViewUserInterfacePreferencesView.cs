/*
 * Shows the tree view preferences: two combo boxes filled from the ShortcutOverlayMode and
 * JumpDisplayClue enums and three check boxes. The constructor preselects the stored values, and
 * Save copies the selections back into OptionManager.Options.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class TreeViewUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object] private readonly ComboBox cbShortcutOverlay;
        [Builder.Object] private readonly ListStore storeShortcutOverlay;
        [Builder.Object] private readonly ComboBox cbJumpDisplayClue;
        [Builder.Object] private readonly ListStore storeJumpDisplayClue;
        [Builder.Object] private readonly CheckButton chkAutoFocusTabOnItemSelect;
        [Builder.Object] private readonly CheckButton chkAutoFocusItemOnTabSelect;
        [Builder.Object] private readonly CheckButton chkDisableDragAndDrop;
        
        public TreeViewUserInterfacePreferencesView() 
            : this(BuilderHelper.CreateBuilder())
        { }
        
        private TreeViewUserInterfacePreferencesView(Builder builder)
            : base(builder.GetRawOwnedObject(nameof(TreeViewUserInterfacePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Name = "treeView";
            Title = UIResources.butTreeView;
            
            // The predicate compares each enum value with the stored option, choosing the row to
            // preselect.
            cbShortcutOverlay.PopulateLocalized<ShortcutOverlayMode>(
                v => v == OptionManager.Options.ShortcutOverlayMode);
            
            cbJumpDisplayClue.PopulateLocalized<JumpDisplayClue>(
                v => v == OptionManager.Options.JumpDisplayClue);

            chkAutoFocusTabOnItemSelect.Active = OptionManager.Options.AutoFocusTabOnItemSelect;
            chkAutoFocusItemOnTabSelect.Active = OptionManager.Options.AutoFocusItemOnTabSelect;
            chkDisableDragAndDrop.Active = OptionManager.Options.DisableDragAndDrop;
        }

        /// <summary>
        /// With no active row, a combo's stored value is left unchanged.
        /// </summary>
        public bool Save()
        {
            // Column 1 of the combo model holds the enum value, which is cast back to its enum
            // type.
            if (cbShortcutOverlay.GetActiveIter(out var iter))
                OptionManager.Options.ShortcutOverlayMode = (ShortcutOverlayMode)cbShortcutOverlay.Model.GetValue(iter, 1);

            // The same iter variable is reused for the second combo box.
            if (cbJumpDisplayClue.GetActiveIter(out iter))
                OptionManager.Options.JumpDisplayClue = (JumpDisplayClue)cbJumpDisplayClue.Model.GetValue(iter, 1);

            // Check box states are copied straight to the options with no validation.
            OptionManager.Options.AutoFocusTabOnItemSelect = chkAutoFocusTabOnItemSelect.Active;
            OptionManager.Options.AutoFocusItemOnTabSelect = chkAutoFocusItemOnTabSelect.Active;
            OptionManager.Options.DisableDragAndDrop = chkDisableDragAndDrop.Active;
            
            return true;
        }
    }
}
