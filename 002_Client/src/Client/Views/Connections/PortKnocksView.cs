/*
 * A GTK grid that edits an ordered list of port knocks, each a protocol type and a port. The list
 * itself lives in orderList, and storePortKnocks mirrors it for display, with the PortKnock object
 * kept in column 3 so a selected row maps back to its item. Add and Edit share one popover, and
 * OnOk tells them apart by the button the popover was anchored to. Moves reorder orderList and
 * then rebuild the store. Every change ends in SetControlStates, so the buttons match the current
 * selection and position.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;

namespace Client.Views.Connections
{
    public class PortKnocksView : Grid
    {
        public PortKnocksView() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/PortKnocksView.cs")) { }

        /// <summary>
        /// Index of the store column that holds the PortKnock object; columns 0 to 2 hold the
        /// protocol text, the port and the protocol enum.
        /// </summary>
        private const int MODEL_VALUE_COLUMN_ID = 3;

        [Builder.Object] readonly TreeView tvPortKnocks;
        [Builder.Object] readonly ListStore storePortKnocks;
        [Builder.Object] readonly Button butEdit;
        [Builder.Object] readonly Button butDelete;
        [Builder.Object] readonly Button butMoveUp;
        [Builder.Object] readonly Button butMoveDown;
        [Builder.Object] readonly Popover popAddEdit;
        [Builder.Object] readonly ComboBox cbProtocolType;
        [Builder.Object] readonly SpinButton sbPort;

        /// <summary>
        /// Authoritative order of the knocks. The store is rebuilt from it after moves, and it is
        /// edited alongside the store on add and remove so the two stay in step.
        /// </summary>
        readonly ObservableCollection<PortKnock> orderList = new ObservableCollection<PortKnock>();

        PortKnocksView(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the [Builder.Object] fields and wires the On* handlers, so it must
            // run before any of them is used.
            builder.Autoconnect(this);
            this.Translate();
            popAddEdit.Translate();
        }

        /// <summary>
        /// Each returned knock has its SortPriority set to its current position, so three knocks
        /// come back with priorities 0, 1 and 2. This changes the shared objects, not copies.
        /// </summary>
        public List<PortKnock> PortKnocks
        {
            get
            {
                var knocks = new List<PortKnock>();

                foreach (var portKnock in orderList)
                {
                    portKnock.SortPriority = orderList.IndexOf(portKnock);
                    knocks.Add(portKnock);
                }

                return knocks;
            }
        }

        /// <summary>
        /// Appends each knock to both the store and orderList in the given order, then selects the
        /// first row.
        /// </summary>
        public void LoadSettings(PortKnock[] portKnocks)
        {
            foreach (var portKnock in portKnocks)
            {
                storePortKnocks.AppendValues(portKnock.ProtocolType.ToString(), portKnock.Port, portKnock.ProtocolType, portKnock);
                orderList.Add(portKnock);
            }

            SelectFirstPortKnock();
            SetControlStates();
        }

        /// <summary>
        /// Rebuilds every store row from orderList. Iterators taken before this call no longer
        /// point at the new rows, so callers reselect by object afterwards.
        /// </summary>
        void Reload()
        {
            storePortKnocks.Clear();
            foreach (var portKnock in orderList)
                storePortKnocks.AppendValues(portKnock.ProtocolType.ToString(), portKnock.Port, portKnock.ProtocolType, portKnock);
        }

        void SelectFirstPortKnock()
        {
            if (tvPortKnocks.Model.GetIterFirst(out TreeIter firstIter))
            {
                tvPortKnocks.Selection.SelectIter(firstIter);
            }
        }

        void SelectPortKnock(PortKnock portKnock)
        {
            if (portKnock == null) return;

            // Walks the rows from the first, compares each row's column 3 object with the target
            // using ==, and selects and scrolls to the first match.
            if (tvPortKnocks.Model.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    if ((PortKnock)tvPortKnocks.Model.GetValue(iter, MODEL_VALUE_COLUMN_ID) == portKnock)
                    {
                        tvPortKnocks.Selection.SelectIter(iter);
                        tvPortKnocks.ScrollToCell(tvPortKnocks.Model.GetPath(iter), null, true, 0.0f, 0.0f);
                        break;
                    }
                }
                while (tvPortKnocks.Model.IterNext(ref iter));
            }
        }

        PortKnockProtocolType GetProtocolType()
        {
            // With no active combo entry, the enum's default value is returned. Otherwise the
            // value comes from column 1 of the combo model.
            if (!cbProtocolType.GetActiveIter(out TreeIter iter))
                return default(PortKnockProtocolType);

            return (PortKnockProtocolType)cbProtocolType.Model.GetValue(iter, 1);
        }

        PortKnock GetSelectedPortKnock(out TreeIter selectedIter)
        {
            // selectedIter stays TreeIter.Zero and the result is null when no row is selected.
            selectedIter = TreeIter.Zero;
            if (tvPortKnocks.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                selectedIter = iter;
                return  (PortKnock)model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
            }
            return null;
        }

        bool HasSelectedPortKnock()
        {
            return GetSelectedPortKnock(out TreeIter iter) != null;
        }

        void OnAdd(object sender, EventArgs args)
        {
            (cbProtocolType.Model as ListStore)?.Clear();

            // For a new knock, the predicate preselects the default protocol type and the port
            // starts at 0.
            EnumHelper.PopulateLocalized<PortKnockProtocolType>(cbProtocolType, protocol => protocol == default(PortKnockProtocolType));

            sbPort.Value = 0;
            // Anchoring the popover to the clicked button is what OnOk later checks to choose
            // between adding and editing.
            popAddEdit.RelativeTo = sender as Widget;
            popAddEdit.Show();
        }

        void OnRemove(object sender, EventArgs args)
        {
            var portKnock = GetSelectedPortKnock(out TreeIter iter);

            if (portKnock == null) return;

            // The knock is removed only when the user answers Yes. The row goes from the store and
            // the object from orderList so both keep the same contents.
            if (UIService.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteTheSelectedPortKnock) != System.Windows.Forms.DialogResult.Yes)
                return;

            storePortKnocks.Remove(ref iter);
            orderList.Remove(portKnock);

            SelectFirstPortKnock();
            SetControlStates();
        }

        void OnEdit(object sender, EventArgs args)
        {
            var portKnock = GetSelectedPortKnock(out TreeIter iter);

            if (portKnock == null) return;

            (cbProtocolType.Model as ListStore)?.Clear();

            // Refills the combo with the selected knock's protocol preselected, then loads its
            // port into the spin button.
            EnumHelper.PopulateLocalized<PortKnockProtocolType>(cbProtocolType, protocol => protocol == portKnock.ProtocolType);

            sbPort.Value = portKnock.Port;
            popAddEdit.RelativeTo = sender as Widget;
            popAddEdit.Show();
        }

        void OnMoveUp(object sender, EventArgs args)
        {
            var portKnock = GetSelectedPortKnock(out TreeIter iter);

            if (portKnock == null) return;

            // Requires a position above 0. SetControlStates disables the button on the first row,
            // because index - 1 would otherwise be -1 and Move would throw.
            var index = orderList.IndexOf(portKnock);
            orderList.Move(index, index - 1);

            Reload();
            SelectPortKnock(portKnock);
            SetControlStates();
        }

        void OnMoveDown(object sender, EventArgs args)
        {
            var portKnock = GetSelectedPortKnock(out TreeIter iter);

            if (portKnock == null) return;

            // Requires a position below the last index, which SetControlStates enforces by
            // disabling the button on the last row.
            var index = orderList.IndexOf(portKnock);
            orderList.Move(index, index + 1);

            Reload();
            SelectPortKnock(portKnock);
            SetControlStates();
        }

        void OnCancel(object sender, EventArgs args)
        {
            popAddEdit.Hide();
        }

        void OnOk(object sender, EventArgs args)
        {
            // Editing is chosen only when the popover is anchored to butEdit. Any other anchor
            // creates a new knock.
            if (popAddEdit.RelativeTo == butEdit)
            {
                var portKnock = GetSelectedPortKnock(out TreeIter iter);

                if (portKnock == null) return;

                // The object is changed in place, so orderList already holds the new values, and
                // only the store row needs SetValues.
                portKnock.ProtocolType = GetProtocolType();
                portKnock.Port = sbPort.ValueAsInt;

                storePortKnocks.SetValues(iter, portKnock.ProtocolType.ToString(), portKnock.Port, portKnock.ProtocolType, portKnock);

                SelectPortKnock(portKnock);
            }
            else
            {
                var newPortKnock = new PortKnock();

                newPortKnock.ProtocolType = GetProtocolType();
                newPortKnock.Port = sbPort.ValueAsInt;

                storePortKnocks.AppendValues(newPortKnock.ProtocolType.ToString(), newPortKnock.Port, newPortKnock.ProtocolType, newPortKnock);
                orderList.Add(newPortKnock);

                SelectPortKnock(newPortKnock);
            }

            popAddEdit.Hide();

            SetControlStates();
        }

        void OnSelectionChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        void SetControlStates()
        {
            if (HasSelectedPortKnock())
            {
                var portKnock = GetSelectedPortKnock(out TreeIter iter);
                // With three knocks and the last one selected, index 2 enables Move Up (2 > 0) and
                // disables Move Down (2 < 2 is false).
                butMoveUp.Sensitive = orderList.IndexOf(portKnock) > 0;
                butMoveDown.Sensitive = orderList.IndexOf(portKnock) < orderList.Count - 1;
                butEdit.Sensitive = butDelete.Sensitive = true;
            }
            else
            {
                butMoveUp.Sensitive = butMoveDown.Sensitive = butEdit.Sensitive = butDelete.Sensitive = false;
            }
        }
    }
}
