/*
 * Edits the list of forbidden passwords as one entry per line in a text buffer, which is filled
 * from PasswordQualityHelper when the dialog is built. Import replaces the buffer with the sorted
 * non-empty lines of a chosen file. Export writes the buffer's lines to a file, and neither
 * touches the stored list. Only OK writes the buffer back, sorted, through PasswordQualityHelper,
 * while Cancel hides the dialog without saving. All three paths split the text on
 * Environment.NewLine and drop empty entries.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.PasswordGenerator
{
    public class PasswordGeneratorForbiddenWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgTemplate;
        [Builder.Object] private readonly TextBuffer txtForbidden;

        #endregion

        #region Constructors

        public PasswordGeneratorForbiddenWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PasswordGeneratorForbiddenWindow(Builder builder) : base(builder.GetRawOwnedObject("PasswordGeneratorForbiddenWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgTemplate.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonPasswordGeneratorLarge;
            // The buffer is cleared first because SetForbiddenPasswordList only appends, so the
            // loaded list starts from empty text.
            txtForbidden.Text = string.Empty;

            SetForbiddenPasswordList();
        }

        #endregion

        #region Protected & Private Methods

        private void OnImport(object sender, EventArgs args)
        {
            string[] extensions = FilterConsts.PASSWORD_FILTER.ToArray();
            FileChooserDialog dialog = new FileChooserDialog(string.Empty,
                UIManager.GetCurrentModalWindow(), 
                FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            { Filter = new FileFilter() };
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            // Each extension from the password filter becomes a "*.ext" glob on the one shared
            // FileFilter, so the chooser lists files that match any of them.
            Array.ForEach(extensions, (string ext) => { dialog.Filter.AddPattern("*." + ext); });

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                try
                {
                    // Lines are split only on the platform's newline sequence; blank lines are
                    // dropped and duplicates stay. On Linux, "b\n\na\n" gives ["b","a"], which
                    // sorts to ["a","b"] and is shown as "a\nb\n". A read failure throws before
                    // the buffer is cleared, so the current list is kept.
                    var data = new List<string>(File.ReadAllText(dialog.File.Path).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                    data.Sort();

                    txtForbidden.Text = string.Empty;
                    foreach (string s in data)
                    {
                        txtForbidden.Text += s + Environment.NewLine;
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e, true);
                    UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheData + "\r\n" + e.Message);
                }

            }
            // The chooser is destroyed whatever the response, including after an error.
            dialog.Destroy();
        }

        private void OnExport(object sender, EventArgs args)
        {
            string[] extensions = FilterConsts.PASSWORD_FILTER.ToArray();
            FileChooserDialog dialog = new FileChooserDialog(string.Empty,
                UIManager.GetCurrentModalWindow(), FileChooserAction.Save,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblSave, ResponseType.Accept)
            { Filter = new FileFilter() };

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            Array.ForEach(extensions, (string ext) => { dialog.Filter.AddPattern("*." + ext); });

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                if (!String.IsNullOrEmpty(dialog.Filename))
                {
                    string path = dialog.File.Path;

                    // A ".pwd" suffix is added unless the name already ends in ".txt" or ".pwd",
                    // compared ignoring case: "list.TXT" is kept and "list" becomes "list.pwd".
                    if (!path.EndsWith(".txt", true, null) && !path.EndsWith(".pwd", true, null))
                        path += ".pwd";

                    // Writes the text as shown, without sorting. Write errors are logged and shown to the user.
                    try
                    {
                        File.WriteAllLines(path, txtForbidden.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception e)
                    {
                        LogManager.LogSilentError(e, true);
                        UIManager.ShowErrorMessage(e.Message);
                    }
                }
            }
            dialog.Destroy();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Edits made in the buffer are discarded here; only OnOk writes the stored list.
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The list is saved before the response is emitted, so it is already stored when the
            // caller sees Ok.
            SaveForbiddenPasswordList();
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void SetForbiddenPasswordList()
        {
            foreach (string s in PasswordQualityHelper.GetForbiddenPasswords())
            {
                txtForbidden.Text += s + Environment.NewLine;
            }
        }

        private void SaveForbiddenPasswordList()
        {
            // The same split rule as import applies: empty lines are dropped and duplicates kept.
            // The list is then sorted with the default string comparer before the array is handed
            // over.
            var data = new List<string>(txtForbidden.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            data.Sort();
            PasswordQualityHelper.SaveForbiddenPasswords(data.ToArray());
        }

        #endregion
    }
}
