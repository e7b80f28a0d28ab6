/*
 * Small extension helpers that empty GTK style contexts and containers, format a GDK colour as
 * hex, wrap a GDK window and print a nullable date.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager
{
    public static class Extensions
    {
        public static void ClearClasses(this Gtk.StyleContext context)
        {
            var cs = context.ListClasses();

            foreach (var c in cs)
            {
                context.RemoveClass(c);
            }
        }

        public static void ClearWidgets(this Gtk.Container widget)
        {
            var cs = widget.Children;

            foreach (var c in cs)
            {
                widget.Remove(c);
            }
        }

        public static string ToHexColor(this Gdk.RGBA rgba)
        {
            // Each channel is scaled from 0–1 to 0–255 and truncated, and alpha is dropped: red
            // 1.0, green 0.5, blue 0 gives 255, 127, 0 and so "#FF7F00".
            return string.Format("#{0:X02}{1:X02}{2:X02}", (int)(rgba.Red * 255f), (int)(rgba.Green * 255f),
                    (int)(rgba.Blue * 255f));
        }

        public static Core.IWindow ToIWindow(this Gdk.Window window)
        {
            return new Client.Window(window);
        }

        public static string ToText(this DateTime? dateTime)
        {
            // A null date gives an empty string; otherwise the date is formatted with the format
            // from FormatManager.
            if (dateTime.HasValue)
            {
                return dateTime.Value.ToString(FormatManager.GetDateTimeFormat());
            }
            else
            {
                return string.Empty;
            }
        }

    }
}
