/*
 * Loads the RDP defaults from OptionManager.Options into this preferences page and writes them
 * back on Save. Each combo box has its own store whose rows hold a localized label in column 0 and
 * an enum value in column 1, and the row matching the current option is made active as the store
 * is filled. Save reads column 1 of each active row and copies the spin and check buttons across.
 * The keyboard layout works differently: OnKeyboardLayout writes it into the options immediately,
 * and Cancel restores the value kept at open.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Interfaces;
using DefaultBoolean = Daldevel.RemoteDesktopManager.DefaultBoolean;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class RDPSessionTypePreferencesView : BasePreferencesView, ISettingPage
    {
        [UI] private readonly Button butKeyboardLayout = null;
        [UI] private readonly CheckButton chkAutoLogOff = null;
        [UI] private readonly CheckButton chkDisableLogOffMultipleSelection = null;
        [UI] private readonly SpinButton spinWidth = null;
        [UI] private readonly SpinButton spinHeight = null;
        [UI] private readonly ComboBox cbGatewayTransport = null;
        [UI] private readonly ComboBox cbMacroType = null;
        [UI] private readonly ComboBox cbCodecLevel = null;
        [UI] private readonly ComboBox cbDisplay = null;
        [UI] private readonly ComboBox cbMonitor = null;
        [UI] private readonly ComboBox cbRemoteDesktopSize = null;
        [UI] private readonly ComboBox cbSandboxing = null;
        [UI] private readonly ComboBox cbScreenSizingMode = null;
        [UI] private readonly ComboBox cbUnicode = null;
        [UI] private readonly ListStore gatewayTransportStore = null;
        [UI] private readonly ListStore macroTypeStore = null;
        [UI] private readonly ListStore codecLevelStore = null;
        [UI] private readonly ListStore displayStore = null;
        [UI] private readonly ListStore monitorStore = null;
        [UI] private readonly ListStore remoteDesktopSizeStore = null;
        [UI] private readonly ListStore screenSizingModeStore = null;
        [UI] private readonly ListStore unicodeStore = null;

        /// <summary>
        /// Holds the keyboard layout at open. Cancel restores it because OnKeyboardLayout writes
        /// each choice into the options immediately.
        /// </summary>
        private readonly string oldKeyboardLayout;

        public RDPSessionTypePreferencesView() : this(BuilderHelper.CreateBuilder())
        {
        }

        private RDPSessionTypePreferencesView(Builder builder) : base(builder.GetRawOwnedObject(nameof(RDPSessionTypePreferencesView)))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            Name = "rdp";
            Title = UIResources.butRDP;

            oldKeyboardLayout = (string)OptionManager.Options.RDPKeyboardLayout.Clone();

            butKeyboardLayout.Label = RDPService.GetKeyboardLayoutName(OptionManager.Options.RDPKeyboardLayout);
            chkAutoLogOff.Active = OptionManager.Options.RDPLogOffWhenDisconnecting;
            chkDisableLogOffMultipleSelection.Active = OptionManager.Options.RDPLogOffDisableOnMultipleSelection;

            // The custom size values load whatever size is selected; OnRemoteDesktopSizeChange
            // decides whether they can be edited.
            spinHeight.Value = OptionManager.Options.RDPCustomHeight;
            spinWidth.Value = OptionManager.Options.RDPCustomWidth;

            // Each callback receives an enum value and its localized text, appends a row, and
            // activates that row when it equals the stored option. If nothing matches, the combo
            // has no active row and Save leaves that option unchanged.
            EnumHelper.EachLocalizedValue<FreeRDPGatewayTransport>(
                (gatewayTransportMode, value) =>
                {
                    var iter = gatewayTransportStore.AppendValues(value, gatewayTransportMode);
                    if (gatewayTransportMode == OptionManager.Options.FreeRDPGatewayTransport)
                        cbGatewayTransport.SetActiveIter(iter);
                }, new[] { FreeRDPGatewayTransport.NotDefined });

            // Macro
            EnumHelper.EachLocalizedValue<RDPLogOffMacroType>(
                (macroType, value) =>
                {
                    var iter = macroTypeStore.AppendValues(value, macroType);
                    if (macroType == OptionManager.Options.RDPLogOffMacroType)
                        cbMacroType.SetActiveIter(iter);
                }, new[] { RDPLogOffMacroType.NotDefined });

            // Codec Level
            EnumHelper.EachLocalizedValue<FreeRDPCodecLevel>(
                (codecLevel, value) =>
                {
                    var iter = codecLevelStore.AppendValues(value, codecLevel);
                    if (codecLevel == OptionManager.Options.FreeRDPCodecLevel)
                        cbCodecLevel.SetActiveIter(iter);
                },
                new[] { FreeRDPCodecLevel.NotDefined });

            EnumHelper.EachLocalizedValue<ConnectionDisplayMode>(
                (displayMode, value) =>
                {
                    var iter = displayStore.AppendValues(value, displayMode);
                    if (displayMode == OptionManager.Options.RDPDisplayMode)
                        cbDisplay.SetActiveIter(iter);
                }, new[] { ConnectionDisplayMode.Custom });

            EnumHelper.EachLocalizedValue<DisplayMonitor>(
                (displayMonitor, value) =>
                {
                    var iter = monitorStore.AppendValues(value, displayMonitor);
                    if (displayMonitor == OptionManager.Options.RDPDisplayMonitor)
                        cbMonitor.SetActiveIter(iter);
                });

            EnumHelper.EachLocalizedValue<ScreenSize>(
                (screenSize, value) =>
                {
                    var iter = remoteDesktopSizeStore.AppendValues(value, screenSize);
                    if (screenSize == OptionManager.Options.RDPDisplaySize)
                        cbRemoteDesktopSize.SetActiveIter(iter);
                });

            // Unlike the other combos, this store is taken from the combo's own model. Its rows
            // hold DefaultBoolean rather than the option's type, so the stored
            // ApplicationIntegrationMode is translated before the comparison.
            var sandboxingStore = cbSandboxing.Model as ListStore;
            EnumHelper.EachLocalizedValue<DefaultBoolean>(
                (sandboxing, value) =>
                {
                    var iter = sandboxingStore?.AppendValues(value, sandboxing) ?? TreeIter.Zero;
                    if (sandboxing == GetSandboxingValue(OptionManager.Options.RDPApplicationIntegrationMode))
                        cbSandboxing.SetActiveIter(iter);
                });

            EnumHelper.EachLocalizedValue<RDPScreenSizingMode>(
                (screenSize, value) =>
                {
                    var iter = screenSizingModeStore.AppendValues(value, screenSize);
                    if (screenSize == OptionManager.Options.RDPScreenSizingMode)
                        cbScreenSizingMode.SetActiveIter(iter);
                },
                new[] { RDPScreenSizingMode.Custom, RDPScreenSizingMode.Resize, RDPScreenSizingMode.ResizeMonitors });

            // Uses DefaultBoolean, which is the option's own type, so the unicode setting is
            // compared and stored directly with no translation.
            EnumHelper.EachLocalizedValue<DefaultBoolean>(
                (inputAsUnicode, value) =>
                {
                    var iter = unicodeStore.AppendValues(value, inputAsUnicode);
                    if (inputAsUnicode == OptionManager.Options.RDPSendInputAsUnicode)
                        cbUnicode.SetActiveIter(iter);
                });
        }

        /// <summary>
        /// Each combo option is written only when its combo has an active row, while spin values
        /// and checkboxes are always written. The keyboard layout is not written here because
        /// OnKeyboardLayout has already stored it. Always returns true.
        /// </summary>
        public bool Save()
        {
            if (cbGatewayTransport.GetActiveIter(out var gatewayModeIter))
                OptionManager.Options.FreeRDPGatewayTransport = (FreeRDPGatewayTransport)gatewayTransportStore.GetValue(gatewayModeIter, 1);

            if (cbMacroType.GetActiveIter(out var macroIter))
                OptionManager.Options.RDPLogOffMacroType = (RDPLogOffMacroType)macroTypeStore.GetValue(macroIter, 1);
            
            if (cbCodecLevel.GetActiveIter(out var codecIter))
                OptionManager.Options.FreeRDPCodecLevel = (FreeRDPCodecLevel)codecLevelStore.GetValue(codecIter, 1);

            if (cbDisplay.GetActiveIter(out var displayIter))
                OptionManager.Options.RDPDisplayMode = (ConnectionDisplayMode)displayStore.GetValue(displayIter, 1);

            if (cbMonitor.GetActiveIter(out var monitorIter))
                OptionManager.Options.RDPDisplayMonitor = (DisplayMonitor)monitorStore.GetValue(monitorIter, 1);

            if (cbRemoteDesktopSize.GetActiveIter(out var remoteDesktopIter))
                OptionManager.Options.RDPDisplaySize = (ScreenSize)remoteDesktopSizeStore.GetValue(remoteDesktopIter, 1);

            // Reads through cbSandboxing.Model because there is no store field for it, then
            // converts the DefaultBoolean back to an integration mode.
            if (cbSandboxing.GetActiveIter(out var sandIter))
                OptionManager.Options.RDPApplicationIntegrationMode = GetSandboxingValue((DefaultBoolean)cbSandboxing.Model.GetValue(sandIter, 1));
            if (cbScreenSizingMode.GetActiveIter(out var screenIter))
                OptionManager.Options.RDPScreenSizingMode = (RDPScreenSizingMode)screenSizingModeStore.GetValue(screenIter, 1);

            if (cbUnicode.GetActiveIter(out var unicodeIter))
                OptionManager.Options.RDPSendInputAsUnicode = (DefaultBoolean)unicodeStore.GetValue(unicodeIter, 1);

            // Both custom dimensions are saved even when CustomSize is not the selected size.
            OptionManager.Options.RDPCustomHeight = spinHeight.ValueAsInt;
            OptionManager.Options.RDPCustomWidth = spinWidth.ValueAsInt;
            OptionManager.Options.RDPLogOffWhenDisconnecting = chkAutoLogOff.Active;
            OptionManager.Options.RDPLogOffDisableOnMultipleSelection = chkDisableLogOffMultipleSelection.Active;

            return true;
        }

        /// <summary>
        /// Undoes any keyboard layout picked during this session. The other settings need no undo
        /// because only Save writes them.
        /// </summary>
        public override void Cancel()
        {
            OptionManager.Options.RDPKeyboardLayout = oldKeyboardLayout;
        }


        /// <summary>
        /// Sandboxing is the inverse of application integration: Enable maps to False, Disable maps
        /// to True, and any other value maps to NotDefined.
        /// </summary>
        private DefaultBoolean GetSandboxingValue(ApplicationIntegrationMode value)
        {
            switch (value)
            {
                case ApplicationIntegrationMode.Enable:
                    return DefaultBoolean.False;
                case ApplicationIntegrationMode.Disable:
                    return DefaultBoolean.True;
                default:
                    return DefaultBoolean.NotDefined;
            }
        }

        /// <summary>
        /// Inverts the overload above so a round trip keeps the value. For example, True gives
        /// Disable, which maps back to True, and NotDefined stays NotDefined.
        /// </summary>
        private ApplicationIntegrationMode GetSandboxingValue(DefaultBoolean value)
        {
            switch (value)
            {
                case DefaultBoolean.True:
                    return ApplicationIntegrationMode.Disable;
                case DefaultBoolean.False:
                    return ApplicationIntegrationMode.Enable;
            }

            return ApplicationIntegrationMode.NotDefined;
        }
        
        private void OnRemoteDesktopSizeChange(object sender, EventArgs args)
        {
            if (cbRemoteDesktopSize.GetActiveIter(out var iter))
            {
                // The width and height spins are editable only while CustomSize is the selected
                // size. With no active row, they keep their current sensitivity.
                spinHeight.Sensitive = spinWidth.Sensitive = (ScreenSize)remoteDesktopSizeStore.GetValue(iter, 1) == ScreenSize.CustomSize;
            }
        }
        
        private void OnKeyboardLayout(object sender, EventArgs args)
        {
            // Returns without changes if the selector reports no choice. Otherwise the layout goes
            // into the options at once, and the button label shows its name.
            if (!UIManager.ShowKeyboardSelector(out var keyboardLayout))
                return;

            OptionManager.Options.RDPKeyboardLayout = keyboardLayout;
            butKeyboardLayout.Label = RDPService.GetKeyboardLayoutName(keyboardLayout);
        }
    }
}
