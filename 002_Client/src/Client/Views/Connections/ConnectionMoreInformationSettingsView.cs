/*
 * Edits a connection's extra details: a description in one of three modes, keyword tags, alternate
 * hosts with a detection mode, an expiration date, and, for documents, an export flag and a
 * password. The constructor binds the builder widgets and wraps the password widget. It then calls
 * LoadSettings, which removes notebook pages by connection type and copies stored values into the
 * widgets. Save reads the widgets back into the connection. Toggle handlers switch the visible
 * description page and enable the hosts grid and the calendar. Other handlers fill the tags, hosts
 * and password from dialogs.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionMoreInformationSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Notebook notebook;

        [Builder.Object]
        private readonly Stack stack;

        [Builder.Object]
        private readonly RadioButton radText;

        [Builder.Object]
        private readonly RadioButton radRtf;

        [Builder.Object]
        private readonly RadioButton radUrl;

        [Builder.Object]
        private readonly TextView txtText;

        [Builder.Object]
        private readonly TextView txtRtf;

        [Builder.Object]
        private readonly Entry txtUrl;

        [Builder.Object]
        private readonly TextView txtTags;

        [Builder.Object]
        private readonly RadioButton radNone;

        [Builder.Object]
        private readonly RadioButton radPromptForSelection;

        [Builder.Object]
        private readonly RadioButton radAutoDetectPing;

        [Builder.Object]
        private readonly RadioButton radAutoDetectPortScan;

        [Builder.Object]
        private readonly RadioButton radManual;

        [Builder.Object]
        private readonly Grid gridHosts;

        [Builder.Object]
        private readonly CheckButton chkOpenVpnBefore;

        [Builder.Object]
        private readonly TextView txtHosts;

        [Builder.Object]
        private readonly CheckButton chkExpire;

        [Builder.Object]
        private readonly Calendar calExpire;

        [Builder.Object]
        private readonly CheckButton chkAllowExport;

        [Builder.Object]
        private readonly SizeGroup sgDocument;

        /// <summary>
        /// This field has no Builder.Object attribute, so Autoconnect does not set it. The
        /// constructor creates it around the raw txtPassword widget and the visibility button.
        /// </summary>
        readonly PasswordEntry txtPassword;

        private readonly Connection connection;

        public ConnectionMoreInformationSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
 
        }

        private ConnectionMoreInformationSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // The instance is not stored. The same button is also handed to the PasswordEntry
            // below.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = this.connection
            };


            // This runs last, so that every bound widget and txtPassword already exist.
            this.LoadSettings();
        }

        public override bool Save()
        {
            // If none of the three radios is active, the stored DescriptionMode is left unchanged.
            if (this.radText.Active)
            {
                this.connection.DescriptionMode = DescriptionMode.Text;
            }
            else if (this.radRtf.Active)
            {
                this.connection.DescriptionMode = DescriptionMode.Rtf;
            }
            else if (this.radUrl.Active)
            {
                this.connection.DescriptionMode = DescriptionMode.Url;
            }

            // All three description texts are saved whatever the mode, so switching modes keeps
            // the other texts.
            this.connection.Description = this.txtText.Buffer.Text;
            this.connection.DescriptionRtf = this.txtRtf.Buffer.Text;
            this.connection.DescriptionUrl = this.txtUrl.Text;
            this.connection.MetaInformation.Keywords = this.txtTags.Buffer.Text;

            this.connection.AlternalteHostVPNBefore = this.chkOpenVpnBefore.Active;
            // As with the description, if no radio is active, AlternateHostMode keeps its stored
            // value.
            if (this.radManual.Active)
            {
                this.connection.AlternateHostMode = AlternateHostMode.ManualMode;
            }
            else if (this.radNone.Active)
            {
                this.connection.AlternateHostMode = AlternateHostMode.None;
            }
            else if (this.radAutoDetectPing.Active)
            {
                this.connection.AlternateHostMode = AlternateHostMode.FromPing;
            }
            else if (this.radPromptForSelection.Active)
            {
                this.connection.AlternateHostMode = AlternateHostMode.PromptForSelection;
            }
            else if (this.radAutoDetectPortScan.Active)
            {
                this.connection.AlternateHostMode = AlternateHostMode.FromPortScan;
            }

            // Choosing None clears the visible hosts text first, so an empty host list is what
            // gets saved.
            if (this.radNone.Active)
            {
                this.txtHosts.Buffer.Text = string.Empty;
            }

            this.connection.AlternateHosts = this.txtHosts.Buffer.Text;
            // An unchecked box stores null, which drops any expiration. The calendar date is
            // ignored in that case.
            this.connection.MetaInformation.Expiration = this.chkExpire.Active ? this.calExpire.Date : null;

            // These are written for every connection type, but only Document connections get these
            // widgets loaded from stored values.
            this.connection.Document.AllowExport = this.chkAllowExport.Active;
            this.connection.Document.Password = this.txtPassword.Password;

            return true;
        }

        private void LoadSettings()
        {
            // Pages are removed from the highest index down, because removing page 2 first would
            // shift the old page 3 to index 2. For example, Custom removes 3 and then 2, leaving
            // pages 0 and 1. Document and LogMeIn lose only page 2.
            switch (this.connection.ConnectionType)
            {
                case ConnectionType.Document:
                case ConnectionType.LogMeIn:
                    this.notebook.RemovePage(2);
                    break;
                case ConnectionType.Custom:
                case ConnectionType.Credential:
                case ConnectionType.Favorite:
                    this.notebook.RemovePage(3);
                    this.notebook.RemovePage(2);
                    break;
            }

            switch (this.connection.DescriptionMode)
            {
                case DescriptionMode.Rtf:
                    this.radRtf.Active = true;
                    break;
                case DescriptionMode.Url:
                    this.radUrl.Active = true;
                    break;
                // Any mode other than Rtf or Url, Text included, selects the plain text radio.
                default:
                    this.radText.Active = true;
                    break;
            }

            this.txtText.Buffer.Text = this.connection.Description;
            this.txtRtf.Buffer.Text = this.connection.DescriptionRtf;
            this.txtUrl.Text = this.connection.DescriptionUrl;
            this.txtTags.Buffer.Text = this.connection.MetaInformation.Keywords;

            // There is no default case, so an unlisted mode leaves the radios as the builder set
            // them.
            switch (this.connection.AlternateHostMode)
            {
                case AlternateHostMode.None:
                    this.radNone.Active = true;
                    break;
                case AlternateHostMode.FromPing:
                    this.radAutoDetectPing.Active = true;
                    break;
                case AlternateHostMode.PromptForSelection:
                    this.radPromptForSelection.Active = true;
                    break;
                case AlternateHostMode.ManualMode:
                    this.radManual.Active = true;
                    break;
                case AlternateHostMode.FromPortScan:
                    this.radAutoDetectPortScan.Active = true;
                    break;
            }

            this.chkOpenVpnBefore.Active = this.connection.AlternalteHostVPNBefore;
            // Stored hosts pass through StringUtils.ReplaceXmlLine before they are shown. Save
            // writes the text box contents back as they are.
            this.txtHosts.Buffer.Text = StringUtils.ReplaceXmlLine(this.connection.AlternateHosts);
            this.chkExpire.Active = this.connection.MetaInformation.Expiration != null;
            // With no expiration, the calendar shows today, so ticking the box later starts from
            // today's date.
            this.calExpire.Date = this.connection.MetaInformation.Expiration ?? DateTime.Today;

            if (this.connection.ConnectionType == ConnectionType.Document)
            {
                // The sgDocument widgets are enabled only here, for Document connections. For
                // other types they keep the sensitivity they already had.
                this.sgDocument.Widgets.ForEach(widget => widget.Sensitive = true);
                this.chkAllowExport.Active = this.connection.Document.AllowExport;
                this.txtPassword.Password = this.connection.Document.Password;
            }
        }

        private void OnAddTags(object sender, EventArgs args)
        {
            // The dialog starts from the current tag text. The finally block destroys it on
            // confirm, on cancel or on an exception.
            var window = new AddKeywordWindow(this.txtTags.Buffer.Text);
            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return;
                }


                // A tag containing a space is wrapped in double quotes, and the tags are joined
                // with single spaces. For example, the tags web and my server give: web "my
                // server".
                var returnValue = string.Empty;
                foreach (var tag in window.SelectedKeywords)
                {
                    if (tag.Contains(" "))
                    {
                        returnValue += $"{"\""}{tag}{"\""}" + " ";
                    }
                    else
                    {
                        returnValue += tag + " ";
                    }
                }

                // TrimEnd drops the trailing separator. Confirming with no keywords selected
                // empties the tags.
                this.txtTags.Buffer.Text = returnValue.TrimEnd();

            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnSelectHosts(object sender, EventArgs args)
        {
            var selectedHost = UIManager.SelectHost();
            // A null or empty selection leaves the hosts text untouched.
            if (string.IsNullOrEmpty(selectedHost))
            {
                return;
            }

            // The host is appended with a newline, which keeps one host per line.
            this.txtHosts.Buffer.Text = this.txtHosts.Buffer.Text + selectedHost + Environment.NewLine;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator();
            // An empty result from the generator keeps the current password.
            if (string.IsNullOrEmpty(pwd))
            {
                return;
            }

            this.txtPassword.Password = pwd;
        }

        private void OnDescriptionToggle(object sender, EventArgs args)
        {
            if (this.radText.Active)
            {
                // The names text, rtf and url must match the stack's child names.
                this.stack.SetVisibleChildFull("text", StackTransitionType.None);
            }
            else if (this.radRtf.Active)
            {
                this.stack.SetVisibleChildFull("rtf", StackTransitionType.None);
            }
            else if (this.radUrl.Active)
            {
                this.stack.SetVisibleChildFull("url", StackTransitionType.None);
            }
        }

        private void OnAlternateHostsModeToggle(object sender, EventArgs args)
        {
            // Only None disables the hosts grid. Every other mode enables it.
            this.gridHosts.Sensitive = !this.radNone.Active;
        }

        private void OnExpireToggle(object sender, EventArgs args)
        {
            this.calExpire.Sensitive =this.chkExpire.Active;
        }
    }
}
