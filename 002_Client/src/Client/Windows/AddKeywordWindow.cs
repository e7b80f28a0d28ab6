/*
 * Lets the user tick existing keywords, add new ones, and read back the ticked ones through
 * SelectedKeywords. The constructor fills one ListStore from up to three sources: the keywords
 * passed in (ticked), the current engine's data source default tags, and, unless isDataSource is
 * set, the keywords of every connection. AddToTagsList skips duplicates, so a keyword keeps the
 * ticked state of the first source that had it. The tree view shows the store through
 * filterKeywords, whose visible function reads txtSearch, so adds and searches call Refilter and
 * toggles map filter paths back to store rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services.Managers;
using Daldevel.Utils;
using Gtk;
using Key = Gdk.Key;
using Builder = Gtk.Builder;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{
    public class AddKeywordWindow : BaseModalDialog
    {
        /// <summary>
        /// Each match is either a double-quoted run or a run of non-space characters; for example,
        /// a "b c" d yields a, "b c" and d, with the quotes stripped afterwards.
        /// </summary>
        private const string REGEX = @"[\""].+?[\""]|[^ ]+";

        private const int MODEL_COLUMN_SELECTED = 0;
        private const int MODEL_COLUMN_KEYWORD = 1;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeKeywords;
        [Builder.Object] private readonly ListStore storeKeywords;
        [Builder.Object] private readonly TreeModelFilter filterKeywords;
        [Builder.Object] private readonly Entry txtKeyword;
        
        public AddKeywordWindow(string keywords, bool isDataSource = false) : this(keywords, isDataSource, BuilderHelper.CreateBuilder())
        {
        }

        private AddKeywordWindow(string keywords, bool isDataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.treeKeywords.Columns[0].Title = UIResources.gbKeyword;

            // Case-insensitive substring match on the keyword column; an empty search shows every
            // row, and a row whose keyword is null is hidden.
            filterKeywords.VisibleFunc = (model, iter) => ((string)model.GetValue(iter, MODEL_COLUMN_KEYWORD))?.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ?? false;

            // Keep old keywords
            this.AddToTagsList(keywords, true);

            // Keep data source keywords
            this.AddToTagsList(EngineCurrencyManager.CurrentUIEngine.DataSourceSettings.DefaultTags, false);

            if (!isDataSource)
            {
                // Show all used keyword
                ConnectionManager.Connections.ForEach(c => AddToTagsList(c.MetaInformation.Keywords, false));
            }
        }

        public List<string> SelectedKeywords
        {
            get
            {
                var keywords = new List<string>();

                // Walks the underlying store, not the filter, so ticked keywords hidden by the
                // current search are still returned, in insertion order; returning false continues
                // the walk.
                this.storeKeywords.Foreach((model, path, iter) =>
                {
                    if ((bool)model.GetValue(iter, MODEL_COLUMN_SELECTED))
                        keywords.Add((string)model.GetValue(iter, MODEL_COLUMN_KEYWORD));

                    return false;
                });

                return keywords;
            }
        }

        private void AddToTagsList(string rawKeywords, bool selected)
        {
            // Null input yields no keywords; quote characters are removed after matching, so a
            // quoted phrase becomes one keyword that keeps its spaces.
            var elements = Regex.Matches(rawKeywords ?? string.Empty, REGEX).Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToArray();
            foreach (var keyword in elements)
            {
                // Blank entries are skipped, and a keyword already in the store keeps its existing
                // ticked state because only absent keywords are appended.
                if (!this.IsKeywordPresent(keyword) && !string.IsNullOrWhiteSpace(keyword))
                {
                    this.storeKeywords.AppendValues(selected, keyword);
                }
            }
        }

        private bool IsKeywordPresent(string keyword)
        {
            var exists = false;

            // Returning true stops Foreach at the first exact, case-sensitive match with exists
            // left true; otherwise the last comparison leaves it false.
            this.storeKeywords.Foreach((model, path, iter) =>
            {
                exists = (string)model.GetValue(iter, MODEL_COLUMN_KEYWORD) == keyword;
                return exists;
            });

            return exists;
        }

        private void OnAddKeyword(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(this.txtKeyword.Text))
                return;

            // Quotes are the grouping delimiter in REGEX, so they are refused in typed keywords.
            if (this.txtKeyword.Text.Contains("\""))
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.TheXCharacterIsNotSupported, "\""));
                return;
            }

            if (this.IsKeywordPresent(this.txtKeyword.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheKeywordIsAlreadyPresentInTheList);
                return;
            }

            // Typed keywords start ticked, and the refilter below makes the new row appear if it
            // matches the current search.
            this.storeKeywords.AppendValues(true, this.txtKeyword.Text);

            this.txtKeyword.Text = string.Empty;

            this.filterKeywords.Refilter();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            this.filterKeywords.Refilter();
        }

        private void OnToggle(object sender, ToggledArgs args)
        {
            // The path comes from the view, so it is resolved in the filter and mapped to the store.
            if (!this.filterKeywords.GetIterFromString(out var filterIter, args.Path))
                return;

            var iter = this.filterKeywords.ConvertIterToChildIter(filterIter);
            
            this.storeKeywords.SetValue(iter, MODEL_COLUMN_SELECTED, !(bool)this.storeKeywords.GetValue(iter, MODEL_COLUMN_SELECTED));
        }
    }
}
