/*
 * A single selectable entry in a connection-type picker, made of an image, a name label, a radio
 * button and an optional combo of sub-modes. Its properties map straight onto those widgets, and
 * setting TypeDescriptor fills the sub-mode combo. OnSelectedChanged reports the active sub-mode's
 * name through the SelectedChanged callback under the key "ConnectionType".
 */
using Client.Helpers;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;


namespace Client.Views.Connections
{
    public class ConnectionTypeSelectionView : Gtk.Grid
    {
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.Image image;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.ComboBox cbSubMode;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.ListStore storeSubMode;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.RadioButton rdSelected;
        [Gtk.Builder.ObjectAttribute]
    private readonly Gtk.Label lblConnectionName;
        private bool disableChangeTypes;
        private ITypeDescriptor connectionTypeDescriptor;

        public ConnectionTypeSelectionView() : this(BuilderHelper.CreateBuilder ("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionTypeSelectionView.cs"))
        {
        }

        private ConnectionTypeSelectionView(Gtk.Builder builder) : base (builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);
        }

        public Action<object, string, object> SelectedChanged { get; set; }

        /// <summary>
        /// Explicit casts convert between the drawing Image and a Gdk pixbuf in each direction.
        /// </summary>
        public Image Image
        {
            get => (Image) this.image.Pixbuf;
            set => this.image.Pixbuf = (Gdk.Pixbuf) value;
        }

        public bool Selected
        {
            get => this.rdSelected.Active;
            set => this.rdSelected.Active = value;
        }

        /// <summary>
        /// The getter returns the combo's active index, or -1 when no row is active.
        /// </summary>
        public int SubMode
        {
            get => this.cbSubMode.Active;
            set
            {
                int count = 0;
                // Walks the rows counting from 0 and selects the row whose index equals value,
                // returning true to stop. Example: with three rows, 5 matches none, so Active then
                // differs from 5 and falls back to 0.
                this.storeSubMode.Foreach ((model, path, iter) =>
              {
            if (value != count++)
                    return false;
                  this.cbSubMode.SetActiveIter(iter);
                  return true;
                });
                // A value equal to the current index returns here, including -1 while nothing is
                // active.
                if (value == this.cbSubMode.Active)
                    return;
                this.cbSubMode.Active = 0;
            }
        }

        public string Text
        {
            get => this.lblConnectionName.Text;
            set => this.lblConnectionName.Text = value;
        }

        public ITypeDescriptor TypeDescriptor
        {
            get => this.connectionTypeDescriptor;
            set
            {
                // Rows are appended to whatever the store already holds; a descriptor that is not
                // a ConnectionTypeDescriptor adds none.
                this.connectionTypeDescriptor = value;
                // The combo lists the type's sub-modes; a type without any shows neither it nor its label.
                foreach (var subMode in (value as ConnectionTypeDescriptor)?.GetSubModes() ?? ArrayUtils.Empty)
                    this.AddSubMode(subMode);
                this.cbSubMode.Visible = this.storeSubMode.IterNChildren() > 0;
            }
        }

        public bool DisableChangeTypes
        {
            get => this.disableChangeTypes;
            // Stores the flag and hides the radio button while it is true.
            set => this.rdSelected.Visible = !(this.disableChangeTypes = value);
        }

        public void OnSelectedChanged (object sender, EventArgs args)
        {
            // Does nothing when no sub-mode is active or column 0 holds no string.
            if (!this.cbSubMode.GetActiveIter (out Gtk.TreeIter iter) || !(this.storeSubMode.GetValue (iter, 0) is string modeUiName))
                return;
            SelectedChanged?.Invoke (sender, "ConnectionType", modeUiName);
        }

        private void AddSubMode(string value)
        {
            this.storeSubMode.AppendValues(value);
        }
    }
}
