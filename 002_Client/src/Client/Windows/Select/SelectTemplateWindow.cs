/*
 * A modal dialog that wraps a TemplatesView and lets the caller pick one or more connection
 * templates or a blank template. The constructor puts the view in boxTemplate, sets its filter and
 * visibility options, and refreshes it. The public properties mostly forward to the view, so
 * options set after construction apply there. OK responds only when a current template exists, the
 * blank-template button responds Yes, and the search entry pushes its text into the view's Filter.
 * The use-template-credentials box is shown only when the dialog is opened with parameters, and
 * its state is loaded from and saved back to an option.
 */
using System;
using Client.Helpers;
using Client.Views;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Builder = Gtk.Builder;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using Action = System.Action;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;

namespace Client.Windows.Select
{
    public class SelectTemplateWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Box boxTemplate;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butBlankTemplate;
        [Builder.Object] private readonly CheckButton chkUseTemplateCredentials;
        [Builder.Object] private readonly SearchEntry txtSearch;

        private Guid[] selectedTemplatesID;

        /// <summary>
        /// Created when the field is initialized, before the constructor body adds it to
        /// boxTemplate.
        /// </summary>
        private TemplatesView templatesView = new TemplatesView();

        public SelectTemplateWindow(bool hideCredentialTemplateSelection = false, bool isOpenWithParameters = false)
            : this(hideCredentialTemplateSelection, isOpenWithParameters, BuilderHelper.CreateBuilder("/opt/vendor/vendor/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectTemplateWindow.cs"))
        {
        }

        private SelectTemplateWindow(bool hideCredentialTemplateSelection, bool isOpenWithParameters, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.boxTemplate.Add(this.templatesView);

            this.HideCredentialTemplateSelection = hideCredentialTemplateSelection;
            this.chkUseTemplateCredentials.Visible = isOpenWithParameters;
            this.chkUseTemplateCredentials.Active = OptionExtension.FrmSelectTemplateUseCredentialsFromTemplate;
            // True only when the dialog is opened with parameters and the saved option was ticked.
            this.UseCredentialsFromTemplate = isOpenWithParameters && this.chkUseTemplateCredentials.Active;

            this.templatesView.HideCredentialTemplates = this.HideCredentialTemplateSelection;
            this.templatesView.Filter = this.txtSearch.Text;
            // These are read here in the constructor; values assigned to OnlyShowGroupTemplates
            // or OnlyShowRDPTemplates after construction reach the view through their setters.
            this.templatesView.OnlyShowGroupTemplates = OnlyShowGroupTemplates;
            this.templatesView.OnlyShowRDPTemplates = OnlyShowRDPTemplates;
            this.templatesView.RefreshTemplates();
            // SetSelectedTemplates later updates both this field and the view.
            this.templatesView.SelectedTemplatesID = this.selectedTemplatesID;
        }

        public bool AllowBlankTemplate
        {
            get => this.butBlankTemplate.Visible;
            set => this.butBlankTemplate.Visible = value;
        }

        public Connection CurrentTemplate => this.templatesView.CurrentTemplate;

        public bool MultiSelect
        {
            get => this.templatesView.MultiSelect;
            set => this.templatesView.MultiSelect = value;
        }

        /// <summary>
        /// Setting this refreshes the view at once, so the list reflects the new option.
        /// </summary>
        public bool OnlyShowGroupTemplates
        {
            get => this.templatesView.OnlyShowGroupTemplates;
            set
            {
                this.templatesView.OnlyShowGroupTemplates = value;
                this.templatesView.RefreshTemplates();
            }
        }

        public bool OnlyShowRDPTemplates
        {
            get => this.templatesView.OnlyShowRDPTemplates;
            set
            {
                this.templatesView.OnlyShowRDPTemplates = value;
                this.templatesView.RefreshTemplates();
            }
        }

        /// <summary>
        /// Requires CurrentTemplate to be non-null, for example after an Ok response; read with no
        /// template, this throws.
        /// </summary>
        public string TemplateID => this.templatesView.CurrentTemplate.ID.ToString();

        public Connection[] Templates
        {
            get => this.templatesView.Templates;
            set => this.templatesView.Templates = value;
        }

        /// <summary>
        /// Set from the check box at construction and again whenever the box is toggled.
        /// </summary>
        public bool UseCredentialsFromTemplate { get; set; }

        public bool UseInHostEntryOnly
        {
            get => this.templatesView.UseInHostEntryOnly;
            set => this.templatesView.UseInHostEntryOnly = value;
        }

        public bool UseInSessionToolOnly
        {
            get => this.templatesView.UseInSessionToolOnly;
            set => this.templatesView.UseInSessionToolOnly = value;
        }

        private bool HideCredentialTemplateSelection { get; set; }

        /// <summary>
        /// Returns the view's IDs, which reflect what the user selected in the view, not only the
        /// IDs passed to SetSelectedTemplates.
        /// </summary>
        public Guid[] GetSelectedTemplates()
        {
            return this.templatesView.SelectedTemplatesID;
        }

        public void HideLocalTemplates()
        {
            this.templatesView.HideLocalTemplates();
        }

        public void HideSharedTemplates()
        {
            this.templatesView.HideSharedTemplates();
        }

        /// <summary>
        /// Keeps the window's copy and the view in step.
        /// </summary>
        public void SetSelectedTemplates(Guid[] templates)
        {
            this.selectedTemplatesID = templates;
            this.templatesView.SelectedTemplatesID = templates;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // With no current template, OK does nothing and the dialog stays open.
            if (this.CurrentTemplate == null)
            {
                return;
            }

            base.Respond(ResponseType.Ok);
        }

        private void OnBlankTemplate(object sender, EventArgs args)
        {
            // Yes tells the caller that a blank template was chosen, as opposed to Ok for a
            // selected one.
            base.Respond(ResponseType.Yes);
        }

        private void OnUseTemplateCredentials(object sender, EventArgs args)
        {
            // Gives false whenever the box is hidden, even if its Active state is true.
            this.UseCredentialsFromTemplate = chkUseTemplateCredentials.Visible && chkUseTemplateCredentials.Active;
        }

        private void OnDialogClose(object sender, ResponseArgs args)
        {
            // Saves the box's Active state for the next time the dialog opens, whatever the
            // response and whether or not the box was visible.
            OptionExtension.FrmSelectTemplateUseCredentialsFromTemplate = chkUseTemplateCredentials.Active;
        }

        private void OnSearch(object sender, EventArgs args)
        {
            // Each change of the search text is handed to the view as its new Filter.
            templatesView.Filter = this.txtSearch.Text;
        }
    }
}
