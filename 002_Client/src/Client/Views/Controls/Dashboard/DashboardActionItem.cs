/*
 * Flow box tile for one dashboard action, built from a builder layout with a button, an image and
 * a label. Callers set the title, image and action state through write-only properties. Click
 * subscriptions are forwarded straight to the inner button, and the ActionButton wrapper applies
 * state changes to the tile.
 */
namespace Client.Views.Controls.Dashboard
{
    using System;
    using Client.Helpers;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gtk;

    public class DashboardActionItem : FlowBoxChild
    {
	    #pragma warning disable CS0649
	    #pragma warning disable CS0169
		[Builder.Object] private readonly Button button;
		[Builder.Object] private readonly global::Gtk.Image imgConnection;
		[Builder.Object] private readonly Label lblTitle;
        private readonly ActionButton actionButton;
		#pragma warning restore CS0649
		#pragma warning restore CS0169

        public DashboardActionItem() : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardActionItem(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            // The wrapper is created after Autoconnect, so the builder fields already exist when
            // it attaches to this tile.
            actionButton = new ActionButton(this, true);
        }

        public ActionButton ActionButton => actionButton;

        /// <summary>
        /// There is no event of its own here; handlers are attached directly to the inner button,
        /// and removing one must use the same delegate.
        /// </summary>
        public event EventHandler Clicked
        {
            add => button.Clicked += value;
            remove => button.Clicked -= value;
        }

        /// <summary>
        /// This is write-only; the state is stored in the ActionButton wrapper, not in the tile.
        /// </summary>
        public ActionState ActionState
        {
            set => actionButton.ActionState = value;
        }

        public Gdk.Pixbuf Image
        {
            set => imgConnection.Pixbuf = value;
        }

        public string Title
        {
            set => lblTitle.Text = value;
        }
    }
}
