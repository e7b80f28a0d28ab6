/*
 * Abstract base of the password generator mode panels: a GTK grid wrapping a builder-made native
 * handle, with the save and load hooks each mode implements.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.PasswordGenerator
{
    public abstract class PasswordGeneratorModeView : Gtk.Grid
    {
        public abstract void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration);
        public abstract void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration);

        protected PasswordGeneratorModeView(IntPtr handle) : base(handle) { }
    }
}
