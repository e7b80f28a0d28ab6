/*
 * Context menu for a transfer row, loaded from the "WaykCustomListItemMenu" Gtk.Builder object
 * with its labels translated. Its six items, clear, show, pause, cancel, resume and retry, are
 * exposed through read-only properties, and the menu itself attaches no handlers.
 */
using Client.Helpers;
using Gtk;
using UI = Gtk.Builder.ObjectAttribute;

namespace Client.Views.Controls.WaykNow
{
    public class WaykCustomListItemMenu : Gtk.Menu
    {
        [UI] private readonly MenuItem mnuClear;
        [UI] private readonly MenuItem mnuShow;
        [UI] private readonly MenuItem mnuPause;
        [UI] private readonly MenuItem mnuCancel;
        [UI] private readonly MenuItem mnuResume;
        [UI] private readonly MenuItem mnuRetry;

        private IWaykMenu waykMenu;

        public WaykCustomListItemMenu() : this(BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect fills the [UI] fields from the builder by name, so the object IDs in the UI
        /// definition must match the field names.
        /// </summary>
        private WaykCustomListItemMenu(Builder builder) : base(builder.GetRawOwnedObject("WaykCustomListItemMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }
        
        public MenuItem MnuClear => mnuClear;

        public MenuItem MnuShow => mnuShow;

        public MenuItem MnuPause => mnuPause;
        
        public MenuItem MnuCancel => mnuCancel;
        
        public MenuItem MnuResume => mnuResume;
        
        public MenuItem MnuRetry => mnuRetry;
    }
}
