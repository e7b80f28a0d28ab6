/*
 * Lists the PMPro tokens from the user settings in a tree view. Its ListStore holds four columns:
 * an icon, the user name, the workstation and the token object itself. Tokens are sorted by user
 * name when they are loaded. Add and Edit open an editor that receives every token now in the
 * list, and the editor's result is appended as a new row or written back into the selected row.
 * All changes stay in the list store until OK, which gathers every row's token into the user
 * settings and saves them; Cancel leaves the settings untouched. In select mode, a double-click
 * presses OK.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;

namespace Client.Windows.MyAccountSettings
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class PMProMyAccountSettingsWindow : BaseModalDialog
    {
        #region Properties
        /// <summary>
        /// Column indexes into the list store; COLUMN_MODEL_VALUE holds the token object itself,
        /// not display text.
        /// </summary>
        const int COLUMN_MODEL_IMAGE = 0;
        const int COLUMN_MODEL_USERNAME = 1;
        const int COLUMN_MODEL_WORKSTATION = 2;
        const int COLUMN_MODEL_VALUE = 3;
        [Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRemove;
        [Builder.Object] private readonly TreeView tvAccounts;
        private readonly bool isSelect;

        /// <summary>
        /// The token in the selected row, or null when no row is selected.
        /// </summary>
        private PMProToken PMProToken
        {
            get
            {
                if (this.tvAccounts.Selection.GetSelected(out var model, out var iter))
                    return model.GetValue(iter, COLUMN_MODEL_VALUE) as PMProToken;
                return null;
            }
        }

        private PMProToken[] PMProTokenArray
        {
            get
            {
                var tokenList = new List<PMProToken>();
                // Walks every row in list order; returning false from the callback keeps Foreach
                // going to the end.
                this.tvAccounts.Model.Foreach((model, path, iter) =>
                    {
                        tokenList.Add(model.GetValue(iter, COLUMN_MODEL_VALUE) as PMProToken);
                        return false;
                    });

                return tokenList.ToArray();
            }
        }
        #endregion

        #region Constructors and Private Methods
        public PMProMyAccountSettingsWindow(bool isSelect) : this(isSelect, BuilderHelper.CreateBuilder()) { }

        PMProMyAccountSettingsWindow(bool isSelect, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.isSelect = isSelect;

            // The model column indexes are also used as tree view column indexes; the icon column
            // gets an empty title.
            this.tvAccounts.Columns[COLUMN_MODEL_IMAGE].Title = string.Empty;
            this.tvAccounts.Columns[COLUMN_MODEL_USERNAME].Title = UIResources.gbUserName;
            this.tvAccounts.Columns[COLUMN_MODEL_WORKSTATION].Title = UIResources.gbWorkstation;
            this.LoadPMProTokens(DataSourceService.UserSettings.PMProTokenArray);
        }

        private void LoadPMProTokens(PMProToken[] pmproTokens)
        {
            // Sorts the passed array in place by ordinal comparison, so uppercase comes before
            // lowercase: "Bob" sorts before "alice".
            System.Array.Sort(pmproTokens, (x1, y1) =>
            {
                return String.CompareOrdinal(x1.UserName, y1.UserName);
            });

            foreach (var pmproToken in pmproTokens)
            {
                ((ListStore)this.tvAccounts.Model).AppendValues(ImageResources.CredentialPMProSmall.ToPixbuf(), pmproToken.UserName, pmproToken.Workstation, pmproToken);
            }
        }

        private PMProToken EditPMProToken(PMProToken pmproToken, bool isNew)
        {
            // Callers treat a null result from the editor as no change.
            return UIService.ShowPMProAccountEditor(this.PMProTokenArray, pmproToken, isNew);
        }

        #endregion

        #region UI Handlers
        private void OnButtonPress(object sender, ButtonPressEventArgs args)
        {
            // Double-click only acts in select mode, where it triggers the OK button as if it were
            // clicked.
            if (this.isSelect && args.Event.Type == EventType.TwoButtonPress)
            {
                this.butOk.Click();
            }
        }

        private void OnAdd(object sender, EventArgs args)
        {
            // New rows go at the end of the list; sorting only happens when the tokens are loaded.
            var pmproToken = this.EditPMProToken(new PMProToken(), true);
            if (pmproToken is null)
                return;
            ((ListStore)this.tvAccounts.Model).AppendValues(ImageResources.CredentialPMProSmall.ToPixbuf(), pmproToken.UserName, pmproToken.Workstation, pmproToken);
        }

        private void OnEdit(object sender, EventArgs args)
        {
            var pmproToken = this.EditPMProToken(this.PMProToken, false);
            if (pmproToken is null)
                return;

            // The selection is checked again after the editor closes, before the row is written.
            if (!this.tvAccounts.Selection.GetSelected(out var model, out var iter))
                return;

            // Both display columns and the stored token are replaced, so the row and the saved
            // array stay in step.
            model.SetValue(iter, COLUMN_MODEL_USERNAME, pmproToken.UserName);
            model.SetValue(iter, COLUMN_MODEL_WORKSTATION, pmproToken.Workstation);
            model.SetValue(iter, COLUMN_MODEL_VALUE, pmproToken);
        }

        private void OnRemove(object sender, EventArgs args)
        {
            if (!this.tvAccounts.Selection.GetSelected(out var model, out var iter))
                return;

            // The confirmation names the user of the selected row; the row is removed only if the
            // user confirms.
            if (UIService.ShowConfirmationMessage(string.Format(MsgResources.DeleteThisXTokenEntry, this.PMProToken.UserName), false))
            {
                (model as ListStore)?.Remove(ref iter);
            }
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Edit and Remove are enabled exactly when a row is selected.
            this.butEdit.Sensitive = this.butRemove.Sensitive = this.tvAccounts.Selection.GetSelected(out var model, out var iter);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The list replaces the whole token array in the settings, in its current row order,
            // before saving.
            DataSourceService.UserSettings.PMProTokenArray = this.PMProTokenArray;
            DataSourceService.SaveUserSettings();

            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
