/*
 * Loads Gtk layouts from embedded resources and prepares the widgets they produce. CreateBuilder
 * derives the resource name from the calling source file's path, so each view gets the layout
 * named after its own file. Translate walks the widget tree, replacing texts, tooltips and column
 * titles with translations and loading pictures for images whose names carry a size word.
 * SetReadOnly walks a tree the same way to disable it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Helpers
{
    public static class BuilderHelper
    {
        /// <summary>
        /// The layouts keep .NET values in list store columns of type GtkSharpValue, which Gtk# only
        /// registers on first use; it must be known before a layout is read.
        /// </summary>
        static BuilderHelper()
        {
            _ = (GLib.GType)typeof(object);
        }

        /// <summary>
        /// The compiler fills path with the caller's source file, so callers pass nothing.
        /// ResourceHelper turns that path into the resource name, and "rdm" is the translation
        /// domain.
        /// </summary>
        public static Builder CreateBuilder([CallerFilePath] string path = "")
        {
            return new Builder(ResourceHelper.GetFullResourceNameFromPath(path), "rdm");
        }

        /// <summary>
        /// Translates root itself, then each child, recursing into containers. A menu item's
        /// submenu is walked explicitly because it is not among the item's children.
        /// </summary>
        public static void Translate(this Container root)
        {
            TranslateWidget(root);

            foreach( Widget child in root.AllChildren )
            {
                TranslateWidget(child);

                if( child is Container container )
                    Translate(container);

                if( child is MenuItem menuItem )
                    if( menuItem.Submenu is Container menu )
                        Translate(menu);
            }
        }

        /// <summary>
        /// Disables every descendant except Notebooks, so tabs can still be switched. Recursion
        /// runs before the Notebook check, so a notebook's pages are disabled too. Root keeps its
        /// own sensitivity.
        /// </summary>
        public static void SetReadOnly(this Container root)
        {
            foreach( Widget child in root.AllChildren )
            {
                if( child == null )
                    continue;

                if( child is Container container )
                    SetReadOnly(container);

                if( !(child is Notebook) )
                    child.Sensitive = false;
            }
        }

        /// <summary>
        /// The earliest position where Large, Medium or Small starts picks the size, and every
        /// occurrence of that word is removed to form the image key. For "imgSaveSmall", Small is
        /// found at index 7, so the key becomes "imgSave" and the small picture is loaded. A name
        /// without a size word leaves the image untouched, and lookup errors are logged without
        /// stopping the walk.
        /// </summary>
        private static void TranslateImage(Image image)
        {
            var name = image.Name;
            string[] words = { "Large", "Medium", "Small" };
            var size = Enumerable.Range(0, name.Length)
                .SelectMany(i => words.Where(w => name.Substring(i).StartsWith(w)))
                .FirstOrDefault();

            if( size == null ) return;

            try
            {
                name = name.Replace(size, string.Empty);
                Gdk.Pixbuf pixbuf = null;

                switch( size )
                {
                    case "Small":
                        pixbuf = ImageResources.GetSmallImage(name, null);
                        break;
                    case "Medium":
                        pixbuf = ImageResources.GetMediumImage(name);
                        break;
                    case "Large":
                        pixbuf = ImageResources.GetLargeImage(name, null);
                        break;
                }

                image.Pixbuf = pixbuf;
            }
            catch( Exception ex )
            {
                LogManager.LogSilentError(ex, true);
            }
        }

        /// <summary>
        /// Column titles are the lookup keys; a title with no translation stays as it is.
        /// </summary>
        private static void TranslateTreeView(TreeView treeView)
        {
            foreach( TreeViewColumn column in treeView.Columns )
            {
                var localized = LocalizationManager.Source.GetTranslationWithNull(column.Title, LocalizationManager.UICulture);

                if( !string.IsNullOrEmpty(localized) )
                    column.Title = localized;
            }
        }

        private static void TranslateWidget(Widget widget)
        {
            if( widget == null )
                return;

            // Tooltips are handled for every widget, before the type checks below can return
            // early.
            if( !string.IsNullOrEmpty(widget.TooltipText) )
            {
                var translatedTooltip = LocalizationManager.Source.GetTranslationWithNull(widget.TooltipText, LocalizationManager.UICulture);
                if( !string.IsNullOrEmpty(translatedTooltip) )
                    widget.TooltipText = translatedTooltip;
            }

            if( widget is Image image )
            {
                TranslateImage(image);
                return;
            }

            if( widget is TreeView treeView )
            {
                TranslateTreeView(treeView);
                return;
            }

            // Other widgets use their name as the key; when no translation is found the widget
            // keeps its layout text.
            var key = LocalizationManager.Source.GetTranslationWithNull(widget.Name, LocalizationManager.UICulture);

            if( string.IsNullOrEmpty(key) )
                return;

            if( widget is Gtk.Window window )
            {
                window.Title = key;
                return;
            }

            if( widget is Label label )
            {
                label.Text = key;
                return;
            }

            // ModelButton derives from Button, so it has to be matched first so that Text is set
            // rather than Label.
            if( widget is ModelButton modelButton )
            {
                modelButton.Text = key;
                return;
            }

            if( widget is Button button )
            {
                button.Label = key;
                return;
            }

            if( widget is MenuItem menuItem )
                menuItem.Label = key;
        }
    }
}
