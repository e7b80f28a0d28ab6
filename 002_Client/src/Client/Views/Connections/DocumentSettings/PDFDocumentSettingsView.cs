/*
 * Edits a PDF document connection on two stack pages: a General page that is a
 * DefaultDocumentSettingsView for the same connection, and an Advanced grid whose combo picks the
 * Native or WebClient viewer. Save writes the chosen viewer first, then returns whatever the
 * default view's Save returns.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(PDFDocumentTypeDescriptor))]
    public class PDFDocumentSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Model column holding the enum value that PopulateLocalizedFromList put in the combo;
        /// Save reads the viewer back from it.
        /// </summary>
        private const int MODEL_COLUMN_MODE = 1;

        private readonly Connection documentConnection;
        private readonly DefaultDocumentSettingsView defaultDocumentSettingsView;

#pragma warning disable 0649, 0169
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly Grid gridAdvanced;
        [Builder.Object] private readonly Stack stackPages;
#pragma warning restore 0649, 0169

        public PDFDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder())
        {
        }

        private PDFDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(this.gridAdvanced);

            this.documentConnection = documentConnection;
            this.defaultDocumentSettingsView = new DefaultDocumentSettingsView(documentConnection);

            this.stackPages.AddTitled(this.defaultDocumentSettingsView, UIResources.gbGeneral, UIResources.gbGeneral);
            this.stackPages.AddTitled(this.gridAdvanced, UIResources.gbAdvanced, UIResources.gbAdvanced);

            // Only these two viewer types are offered; the predicate preselects the one matching
            // the stored PDFViewer.
            EnumHelper.PopulateLocalizedFromList(cbMode, new[] { PDFViewerType.Native, PDFViewerType.WebClient }, value => value == this.documentConnection.Document.PDFViewer);
        }

        public override bool Save()
        {
            // With no active combo row, Save returns false and writes nothing, not even the
            // General page.
            if (!this.cbMode.GetActiveIter(out var iter))
            {
                return false;
            }

            this.documentConnection.Document.PDFViewer = (PDFViewerType)this.cbMode.Model.GetValue(iter, MODEL_COLUMN_MODE);

            // PDFViewer is already set at this point even if the General page's Save returns
            // false.
            return this.defaultDocumentSettingsView.Save();
        }
    }
}
