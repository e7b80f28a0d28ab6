/*
 * A modal dialog that lists the supported descriptors of a connection type and returns the one
 * chosen. The constructor fills the store with an icon, a name and the descriptor itself, and
 * preselects the row equal to the current descriptor. The selection-changed handler keeps
 * SelectedDescriptor in step, so OK only has to check it, while cancel clears it before
 * responding.
 */
using System;
using Gtk;
using Gdk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager;

namespace Client.Windows.Select
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class TypeDescriptorSelectionWindow : BaseModalDialog
    {
        /// <summary>
        /// The store column that holds the descriptor object.
        /// </summary>
        private const int COLUMN_VALUE = 2;

        #region Fields

        [Builder.Object]
        private TreeView tvTypeDescriptor;

        #endregion

        #region Constructors

        public TypeDescriptorSelectionWindow(ConnectionType type, IConnectionTypeDescriptor currentDescriptor) : this(type, currentDescriptor, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/TypeDescriptorSelectionWindow.cs"))
        {
        }

        TypeDescriptorSelectionWindow(ConnectionType type, IConnectionTypeDescriptor currentDescriptor, Builder builder) : base(builder.GetRawOwnedObject("TypeDescriptorSelectionWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            ListStore store = tvTypeDescriptor.Model as ListStore;

            foreach (var descriptor in  ConnectionTypeService.GetDescriptors(type))
            {
                // Unsupported descriptors are left out, so an unsupported current descriptor ends
                // up with no row preselected.
                if (!descriptor.IsSupported)
                    continue;

                // The values fill columns 0 to 3 in order: image, name, the descriptor at
                // COLUMN_VALUE, then 5. Without a store, TreeIter.Zero comes back.
                var iter = store?.AppendValues(descriptor.DefaultSmallImage.ToPixbuf(), descriptor.Name, descriptor, 5) ?? TreeIter.Zero;

                // When OnSelectionChanged is connected to the selection, selecting here sets
                // SelectedDescriptor, so OK works without the user touching the list.
                if (descriptor.Equals(currentDescriptor))
                    tvTypeDescriptor.Selection.SelectIter(iter);
            }
        }

        #endregion

        #region Properties

        public IConnectionTypeDescriptor SelectedDescriptor { get; private set; }

        #endregion

        #region Events

        private void OnCancel(object sender, EventArgs args)
        {
            // Clearing it tells callers nothing was chosen, even if a row was selected.
            SelectedDescriptor = null;
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnRowActivate(object sender, RowActivatedArgs args)
        {
            OnOk(sender, null);
        }

        private void OnOk(object sender, EventArgs args)
        {
            // OK does nothing until a descriptor has been selected, and the dialog stays open.
            if (SelectedDescriptor == null) 
                return;

            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            ITreeModel model;
            TreeIter iter;

            // Losing the selection leaves the previous descriptor in place.
            if (tvTypeDescriptor.Selection.GetSelected(out model, out iter))
                SelectedDescriptor = model.GetValue(iter, COLUMN_VALUE) as IConnectionTypeDescriptor;
        }
        #endregion
    }
}
