/*
 * Builds the preferences window as a stack of seven named pages, each a PagedPreferencesView that
 * wraps one or more preference views under a localized heading. The category toggle handlers
 * switch the visible page by name without animation, then copy that page's Title into the window
 * title. Closing asks every page to Save in stack order and stops at the first refusal, leaving
 * the window open. Only when all pages succeed are options written through OptionManager and the
 * window destroyed. Cancel tells every page to Cancel and destroys the window.
 */
using System;
using System.Collections.Generic;
using Client.Views.Preferences;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Views.Preferences.BrowserExtensionsPreferences;
using Client.Views.Preferences.DaldevelAccountPreferences;
using Client.Views.Preferences.GeneralPreferences;
using Client.Views.Preferences.AdvancedPreferences;
using Client.Views.Preferences.SecurityPreferences;
using Client.Views.Preferences.SessionTypePreferences;
using Client.Views.Preferences.UserInterfacePreferences;
using Client.Helpers;

namespace Client.Windows
{
    public class PreferencesWindow : BaseWindow
    {
#pragma warning disable CS0649
#pragma warning disable CS0169

        /// <summary>
        /// Holds the category pages; the names given to AddNamed are the keys the toggle handlers
        /// switch to.
        /// </summary>
        [Builder.Object] readonly Stack stkSettingsCategory;

        public PreferencesWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PreferencesWindow(Builder builder) : base(builder.GetRawOwnedObject("PreferencesWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Pages are added in this order, which is also the order OnClose saves them in. The
            // first page added becomes the stack's visible child, so General shows first.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblGeneral, new ApplicationStartGeneralPreferencesView(), new ApplicationCloseGeneralPreferencesView()), "general");
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblUserInterface, new UserInterfaceUserInterfacePreferencesView(), new DashboardUserInterfacePreferencesView(), new FavoritesUserInterfacePreferencesView(), new TreeViewUserInterfacePreferencesView()), "userInterface");
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblSessionType, new SessionTypeSessionTypePreferencesView(), new RDPSessionTypePreferencesView(), new SshShellSessionTypePreferencesView(), new OthersSessionTypePreferencesView()), "sessionType");
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblBrowserExtensions, new BrowserExtensionsPreferencesView()), "browserExtensionsPreferences");
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblSecurity, new SecurityPreferencesView()), "securityPreferences");
            // The account page is keyed cloudPreferences, the name OnCloudToggle switches to.
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblDaldevelAccount, new DaldevelAccountPreferencesView()), "cloudPreferences");
            stkSettingsCategory.AddNamed(new PagedPreferencesView(UIResources.lblAdvanced, new AdvancedPreferencesView()), "advancedPreferences");

            // Sets the window title from the page visible at start.
            OnCategoryChange();
        }

        private void OnGeneralToggle(object sender, EventArgs args)
        {
            // The key must match the name given in the constructor for the switch to take effect;
            // the title is refreshed afterwards.
            stkSettingsCategory.SetVisibleChildFull("general", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnUserInterfaceToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("userInterface", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnSessionTypeToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("sessionType", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnBrowserExtensionToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("browserExtensionsPreferences", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnSecurityToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("securityPreferences", StackTransitionType.None);
            OnCategoryChange();
        }

        /// <summary>
        /// Has no page to show, so toggling it leaves the current page and title as they are.
        /// </summary>
        private void OnToolsToggle(object sender, EventArgs args)
        {
        }

        private void OnCloudToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("cloudPreferences", StackTransitionType.None);
            OnCategoryChange();
        }

        private void OnAdvancedToggle(object sender, EventArgs args)
        {
            stkSettingsCategory.SetVisibleChildFull("advancedPreferences", StackTransitionType.None);
            OnCategoryChange();
        }

        /// <summary>
        /// Calls Save page by page. If any page returns false, the loop returns at once: earlier
        /// pages have already had Save called, later ones have not, options are not written and the
        /// window stays open.
        /// </summary>
        private void OnClose(object sender, EventArgs args)
        {
            foreach (Widget widget in stkSettingsCategory.Children)
            {
                if (widget is PagedPreferencesView page)
                {
                    if (!page.Save())
                    {
                        return;
                    }
                }
            }

            // Reached only after every page's Save returned true.
            OptionManager.SaveOptions(false);
            Destroy();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Every page gets Cancel, with no early exit, before the window is destroyed.
            foreach (Widget widget in stkSettingsCategory.Children)
            {
                if (widget is PagedPreferencesView page)
                {
                    page.Cancel();
                }
            }

            Destroy();
        }

        /// <summary>
        /// Uses the visible page's Title when it is a BasePreferencesView; otherwise the window
        /// title becomes null.
        /// </summary>
        private void OnCategoryChange()
        {
            Title = (stkSettingsCategory.VisibleChild as BasePreferencesView)?.Title;
        }
    }
}
