/*
 * Lets the user choose session types to exclude, with one stack page per connection category, and
 * turns the edits on those pages into a flat list of type ids. The caller sets ExcludedTypes
 * before showing the dialog, and the setter copies the list to every page view. On OK, the
 * ItemsChanged maps of all pages are merged and applied to the window's own list. The caller reads
 * that list back through the same property once the dialog has responded Ok.
 */
using Client.Helpers;
using Client.Views.Options.ExcludedTypes;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using System.Collections.Generic;

namespace Client.Windows.Options.ExcludedTypes
{
    public class ExcludedSessionOptionsWindow : BaseModalDialog
    {
        #region Private Fields

        /// <summary>
        /// Holds the five category views, which the constructor adds to it, so Autoconnect must
        /// bind it before any AddTitled call.
        /// </summary>
        [Builder.Object] private readonly Stack stack;

        /// <summary>
        /// Names of the stack children; each page needs a distinct name within the stack.
        /// </summary>
        private const string GENERAL = "general";
        private const string REMOTE_CONNECTIONS = "remoteConnections";
        private const string VIRTUALIZATION = "virtualization";
        private const string FILE_BROWSER = "fileBrowser";
        private const string OTHER = "other";

        #endregion
        #region Private Fields

        /// <summary>
        /// Working list of excluded type ids; the getter hands out a copy, and SaveExclusions edits
        /// it in place.
        /// </summary>
        private readonly List<string> excludedList = new List<string>();

        /// <summary>
        /// One view per ConnectionCategory, created by field initialisers before the constructor
        /// body puts them into the stack.
        /// </summary>
        private ExcludedSessionOptionsView generalView = new ExcludedSessionOptionsView(ConnectionCategory.General);
        private ExcludedSessionOptionsView remoteConnectionsView = new ExcludedSessionOptionsView(ConnectionCategory.RemoteConnections);
        private ExcludedSessionOptionsView virtualizationView = new ExcludedSessionOptionsView(ConnectionCategory.Virtualization);
        private ExcludedSessionOptionsView fileBrowserView = new ExcludedSessionOptionsView(ConnectionCategory.FileBrowser);
        private ExcludedSessionOptionsView otherView = new ExcludedSessionOptionsView(ConnectionCategory.Other);

        #endregion

        #region Constructor

        public ExcludedSessionOptionsWindow() : this(BuilderHelper.CreateBuilder())
        { }

        private ExcludedSessionOptionsWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Binds the [Builder.Object] fields; the stack is null until this runs.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Each page is titled with the localised text of its category, and the pages appear in
            // the order they are added.
            this.stack.AddTitled(this.generalView, GENERAL, LocalizationManager.GetEnumText(ConnectionCategory.General));
            this.stack.AddTitled(this.remoteConnectionsView, REMOTE_CONNECTIONS, LocalizationManager.GetEnumText(ConnectionCategory.RemoteConnections));
            this.stack.AddTitled(this.virtualizationView, VIRTUALIZATION, LocalizationManager.GetEnumText(ConnectionCategory.Virtualization));
            this.stack.AddTitled(this.fileBrowserView, FILE_BROWSER, LocalizationManager.GetEnumText(ConnectionCategory.FileBrowser));
            this.stack.AddTitled(this.otherView, OTHER, LocalizationManager.GetEnumText(ConnectionCategory.Other));
        }
        #endregion
        #region Properties

        public string[] ExcludedTypes
        {
            get => this.excludedList.ToArray();
            set
            {
                this.excludedList.Clear();

                if (value.IsNullOrEmpty())
                    return;

                this.excludedList.AddRange(value);

                // Each view gets its own array copy, so a change a view makes to its array cannot
                // reach the window's list or another view.
                this.generalView.ExcludedTypes = this.excludedList.ToArray();
                this.remoteConnectionsView.ExcludedTypes = this.excludedList.ToArray();
                this.virtualizationView.ExcludedTypes = this.excludedList.ToArray();
                this.fileBrowserView.ExcludedTypes = this.excludedList.ToArray();
                this.otherView.ExcludedTypes = this.excludedList.ToArray();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies every entry of dictionary into mainDictionary with Dictionary.Add, which throws
        /// ArgumentException on a key already present, so a type id may appear in only one view's
        /// change map.
        /// </summary>
        private void AddToDictionary(Dictionary<string, bool> mainDictionary, Dictionary<string, bool> dictionary)
        {
            foreach (var pair in dictionary)
            {
                mainDictionary.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Applies all page changes to excludedList. A true value removes every case-insensitive
        /// match of the key, and a false value adds the key unless an exact match is already
        /// listed. Example: the list ["TypeA"] with changes {"typea": true, "TypeB": false} becomes
        /// ["TypeB"].
        /// </summary>
        private void SaveExclusions()
        {
            Dictionary<string, bool> changed = new Dictionary<string, bool>();
            AddToDictionary(changed, this.generalView.ItemsChanged);
            AddToDictionary(changed, this.remoteConnectionsView.ItemsChanged);
            AddToDictionary(changed, this.virtualizationView.ItemsChanged);
            AddToDictionary(changed, this.fileBrowserView.ItemsChanged);
            AddToDictionary(changed, this.otherView.ItemsChanged);

            foreach (var item in changed)
            {
                if (item.Value)
                {
                    this.excludedList.RemoveAll(x => string.Equals(x, item.Key, System.StringComparison.InvariantCultureIgnoreCase));
                    continue;
                }

                if (!this.excludedList.Contains(item.Key))
                    this.excludedList.Add(item.Key);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The exclusions are updated before responding Ok, so the caller sees the edited list;
        /// closing without OK leaves the list as it was set.
        /// </summary>
        private void OnOk(object sender, System.EventArgs args)
        {
            SaveExclusions();

            Respond(ResponseType.Ok);
            Hide();
        }
        #endregion
    }
}
