/*
 * A modal dialog that lists the Markdown languages from MarkdownHelper and preselects the stored
 * default. OK, or a double-click on the list, responds Ok and hides the dialog. Reading
 * SelectedLanguage afterwards returns the chosen row and saves it as the new default.
 */
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Gdk;
using Gtk;

namespace Client.Views.TextEditor.Markdown
{
    public class MarkdownLanguageSelectionView : Windows.BaseModalDialog
    {
        public string SelectedLanguage
        {
            get
            {
                // Uses the selected row, if any. Reading this property also saves the choice as the
                // new default language.
                if (tvLanguages.Selection.GetSelected(out var model, out var iter))
                    OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage = (string)model.GetValue(iter, COLUMN_LANGUAGE);

                return OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage;
            }
        }

        private const int COLUMN_LANGUAGE = 0;

        [Builder.ObjectAttribute] private readonly Gtk.TreeView tvLanguages;

        public MarkdownLanguageSelectionView() : this(BuilderHelper.CreateBuilder())
        {
        }

        private MarkdownLanguageSelectionView(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);

            this.Translate();

            foreach (var language in MarkdownHelper.MarkdownSupportedLanguages)
            {
                // The model is a ListStore whose column 0 holds the language name.
                var iter = ((Gtk.ListStore)tvLanguages.Model).AppendValues(language);
                
                if (language == OptionManager.OptionExtension.MarkdownDefaultEmbeddedLanguage)
                    tvLanguages.Selection.SelectIter(iter);
            }
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            // Hides rather than destroys, so the caller can still read SelectedLanguage after Run
            // returns and then destroy the dialog itself.
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
        
        private void OnClick(object sender, ButtonPressEventArgs args)
        {
            // Only a double-click confirms the choice.
            if (args.Event.Type != EventType.TwoButtonPress)
                return;

            OnOk(null, System.EventArgs.Empty);
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
