/*
 * Edits a list of equivalent URL items in a modal dialog. Each item becomes an
 * EquivalentUrlSettingsItem in a FlowBox, and Add appends an empty one. The EquivalentUrlItems
 * getter reads the results back by asking each row to save. View mode makes the list, OK and Add
 * insensitive.
 */
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Builder = Gtk.Builder;
using Daldevel.Utils;

namespace Client.Windows
{
    public class EquivalentUrlsWindow: BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly FlowBox fbUrls;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butAdd;

        #endregion

        public EquivalentUrlsWindow(EquivalentUrlItem[] urlItems, bool isViewMode = false) : this(urlItems, isViewMode, BuilderHelper.CreateBuilder())
        {
        }

        private EquivalentUrlsWindow(EquivalentUrlItem[] urlItems, bool isViewMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            urlItems.ForEach(item => { fbUrls.Add(new EquivalentUrlSettingsItem(item)); });
            // One flag controls all three widgets, so in view mode nothing can be edited, added or
            // confirmed.
            fbUrls.Sensitive = butOk.Sensitive = butAdd.Sensitive = !isViewMode;
        }

        /// <summary>
        /// Each read calls Save on every row again. Only rows whose Save returns true are included,
        /// in FlowBox order, so a row that fails is dropped from the result rather than stopping
        /// it.
        /// </summary>
        public EquivalentUrlItem[] EquivalentUrlItems
        {
            get
            {
                var items = new System.Collections.Generic.List<EquivalentUrlItem>();

                foreach (var view in fbUrls.Children)
                {
                    var child = view as EquivalentUrlSettingsItem;

                    if (child?.Save() == true)
                    {
                        items.Add(child.EquivalentUrlItem);
                    }
                }

                return items.ToArray();
            }
        }

        private void OnAdd(object sender, System.EventArgs args)
        {
            fbUrls.Add(new EquivalentUrlSettingsItem());
        }
    }
}
