/*
 * Base for preference pages: a GTK Box with a Title and a Cancel that does nothing by default.
 */
using Gtk;

namespace Client.Views.Preferences
{
    public class BasePreferencesView : Box
    {
        protected BasePreferencesView(nint handle)
            : base(handle)
        {
        }

        public string Title { get; protected set; }

        public virtual void Cancel()
        {
        }
    }
}
