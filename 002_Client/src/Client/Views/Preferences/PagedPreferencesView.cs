/*
 * Hosts several preference pages in a GTK Stack with a sidebar that lists them by title. The
 * constructor adds the pages, hides the sidebar when there is only one page, and shows the first
 * page. Save asks each page that is an ISettingPage to save and stops at the first failure. Cancel
 * forwards to every page.
 */
using Client.Helpers;
using Client.Interfaces;
using Gtk;

namespace Client.Views.Preferences
{
    public class PagedPreferencesView : BasePreferencesView
    {
        [Builder.Object] private readonly Stack stkSettings;
        [Builder.Object] private readonly StackSidebar stackSidebar;
        
        public PagedPreferencesView(string title, params BasePreferencesView[] pages)
            : this(title, pages, BuilderHelper.CreateBuilder())
        {
        }

        private PagedPreferencesView(string title, BasePreferencesView[] pages, Builder builder)
            : base(builder.GetRawOwnedObject("PagedPreferencesView"))
        {
            builder.Autoconnect(this);
            
            BuilderHelper.Translate(this);

            Title = title;

            foreach (BasePreferencesView page in pages)
            {
                // page.Name becomes the stack child name and page.Title its sidebar label, so each
                // page must set both before it is passed in.
                stkSettings.AddTitled(page, page.Name, page.Title);
            }
            // With a single page the sidebar would list one item, so it is hidden.
            stackSidebar.Visible = pages.Length > 1;

            //stackswitcher/stacksidebar issue, you need to toggle the visibility
            stkSettings.Children[0].Visible = false;
            stkSettings.Children[0].Visible = true;
            // The first added page is shown at start.
            stkSettings.VisibleChild = stkSettings.Children[0];
        }

        public bool Save()
        {
            foreach (Widget widget in stkSettings.Children)
            {
                // Pages are saved in the order they were added. If one returns false, the pages
                // after it are not saved, and false is returned.
                if (widget is ISettingPage settingPage && !settingPage.Save())
                {
                    return false;
                }
            }

            return true;
        }

        public override void Cancel()
        {
            // Every child that is a BasePreferencesView gets Cancel, whether or not it implements
            // ISettingPage.
            foreach (Widget widget in stkSettings.Children)
            {
                if (widget is BasePreferencesView view)
                    view.Cancel();
            }
        }
    }
}
