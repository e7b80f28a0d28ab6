/*
 * Keeps text on the GTK "CLIPBOARD" selection, either plainly or as a secured copy that is removed
 * later. The static constructor wires two things: an owner-change handler that passes the new
 * clipboard text to Listeners, and Tick on the application's tick event. Tick counts down
 * CurrentClearClipboardDelay, which a secured single-value copy starts, and clears the clipboard
 * when it reaches zero. A secured copy that isn't in unlimited mode serves values from the
 * ClipboardData queue instead, one per paste request. Reads and writes go through
 * ThreadManager.Invoke; the queued path calls GTK directly.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Clipboard = System.Windows.Forms.Clipboard;


namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ClipboardManager
    {
        #region event

        /// <summary>
        /// Raised with the sender and the current clipboard text each time the clipboard owner
        /// changes, including changes made by this class.
        /// </summary>
        public static event EventHandler<string> Listeners;

        #endregion

        #region variables

        private const string RDMFormat = "RDMXmlFormat";
        private static ClipboardEventDisabler disabler;

        /// <summary>
        /// Values waiting to be served by the queued secure copy, in paste order; emptied when this
        /// class loses ownership of the clipboard.
        /// </summary>
        private static readonly Queue<string> ClipboardData;

        #endregion

        #region properties

        /// <summary>
        /// Ticks left before the clipboard is cleared; -1 means no clear is pending.
        /// </summary>
        public static int CurrentClearClipboardDelay { get; private set; }
        public static int DefaultClearClipboardDelay => OptionManager.Options.ClearClipboardDelay;

        #endregion

        #region constructor

        static ClipboardManager()
        {
            ClipboardData = new Queue<string>();
            MonitorClipboard();
            
            CurrentClearClipboardDelay = -1;
            
            Services.Application.Tick += Tick;
        }

        #endregion


        /// <summary>
        /// With a delay of 3 the clipboard is cleared on the fourth tick: 3→2, 2→1, 1→0, then 0
        /// triggers Clear and resets to -1. Every tick while idle (-1) calls EnableClipboard.
        /// </summary>
        public static void Tick()
        {
            if (CurrentClearClipboardDelay < 0)
            {
                EnableClipboard();
                return;
            }

            if (CurrentClearClipboardDelay == 0)
            {
                CurrentClearClipboardDelay = -1;
                Clear();
                return;
            }

            CurrentClearClipboardDelay--;
        }

        /// <summary>
        /// Can paste?
        /// </summary>
        public static bool CanPaste
        {
            get
            {
                var canPaste = false;

                // canPaste is only set if the delegate has run by the time Invoke returns;
                // otherwise the getter reports false.
                ThreadManager.Invoke(() =>
                {
                    var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern ("CLIPBOARD", false));

                    canPaste = clipboard?.WaitIsTextAvailable() ?? false;
                });

                return canPaste;
            }
        }

        /// <summary>
        /// showEmptyMessage is not consulted: an empty or null value always shows the warning
        /// tooltip and returns false.
        /// </summary>
        public static bool Copy(string value, bool showEmptyMessage = false)
        {
            // extra check, empty string should always display a message
            if (string.IsNullOrEmpty(value))
            {
                UserNotificationService.ShowStatusToolTip(MsgResources.ClipboardNotification, MsgResources.NothingToCopyToTtheClipboard, ImageResources.StatusWarningLarge);
                return false;
            }

            return SetText(value);
        }

        /// <summary>
        /// enhanced security copy
        /// </summary>
        /// <param name="values">the values to copy to the clipboard. One value for each paste.</param>
        /// <param name="showEmptyMessage"></param>
        public static bool CopySecure(string[] values, bool showEmptyMessage)
        {
            if (values.IsNullOrEmpty() || string.IsNullOrEmpty(values[0]))
            {
                UIService.ShowMessage(MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            // Taking ownership here calls the previous owner's clear callback, which may empty
            // ClipboardData; the queue is therefore refilled only after this call.
            var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern ("CLIPBOARD", false));
            clipboard.SetWithData(new TargetEntry[] { new TargetEntry("UTF8_STRING", (TargetFlags)1 /* same application */ | TargetFlags.OtherApp, 0) }, ( cb, data, info ) =>
            {
                // Each paste request asks for data once. With {"user", "pass"} the first paste
                // gets "user", the second "pass", and the third finds the queue empty and clears
                // the clipboard.
                if (ClipboardData.Count == 0)
                {
                    cb.Clear();
                    return;
                }
                
                if (data.Target.Name == "UTF8_STRING")
                {
                    data.Text = ClipboardData.Dequeue();
                }
            }, cb =>
            {
                ClipboardData.Clear();
            });

            // Filled after SetWithData, which runs the previous owner's clear callback above.
            ClipboardData.Clear();
            values.ForEach(value => ClipboardData.Enqueue(ActionService.ResolvePassword(value)));

            return true;
        }

        /// <summary>
        /// In any mode other than Unlimited the value goes through the queued path and serves a
        /// single paste. Only Unlimited mode writes plain text and relies on the Tick countdown to
        /// clear it.
        /// </summary>
        public static bool CopySecure(string value, bool showEmptyMessage = false) // enhanced security copy
        {
            if (OptionManager.Options.ClipboardCopy != ClipboardCopyMethod.Unlimited)
            {
                return CopySecure(new[] { value }, showEmptyMessage);
            }

            // extra check, empty string should always display a message
            if (string.IsNullOrEmpty(value))
            {
                UserNotificationService.ShowStatusToolTip(MsgResources.ClipboardNotification, MsgResources.NothingToCopyToTtheClipboard, ImageResources.StatusWarningLarge);
                return false;
            }

            value = ActionService.ResolvePassword(value);

            // The countdown is armed before writing, so the next Tick starts counting this copy.
            CurrentClearClipboardDelay = DefaultClearClipboardDelay;

            if (SetText(value))
            {
                DisableClipboard();
                return true;
            }

            return false;
        }

        public static string GetText()
        {
            var text = string.Empty;
            
            ThreadManager.Invoke(() =>
            {
                var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern ("CLIPBOARD", false));
                text = clipboard.WaitForText();
            });

            return text;
        }

        /// <summary>
        /// Writes only when the text differs, so copying the same value again does not replace the
        /// clipboard contents. Returns true whatever happens inside Invoke.
        /// </summary>
        public static bool SetText(string text)
        {
            ThreadManager.Invoke(() =>
            {
                var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern ("CLIPBOARD", false));
                if (clipboard.WaitForText() != text)
                {
                    clipboard.Text = text;
                }
            });

            return true;
        }

        private static bool Clear()
        {
            ThreadManager.Invoke(() =>
            {
                var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern ("CLIPBOARD", false));
                clipboard.Clear();
            });

            return true;
        }


        #region ClipboardEventDisabler

        /// <summary>
        /// Dispose(bool) ignores its flag and forwards to the parameterless Dispose.
        /// </summary>
        sealed class ClipboardEventDisabler : IDisposable
        {
            public void Dispose(bool clear)
            {
                Dispose();
            }

            public void Dispose()
            {
            }
        }

        #endregion

        /// <summary>
        /// Disposes any earlier disabler before replacing it, so at most one exists at a time.
        /// </summary>
        private static void DisableClipboard()
        {
            disabler?.Dispose(false);

            disabler = new ClipboardEventDisabler();
        }


        /// <summary>
        /// Called from Tick whenever no clear is pending, leaving disabler null.
        /// </summary>
        private static void EnableClipboard()
        {
            disabler?.Dispose(true);
            disabler = null;
        }

        private static void MonitorClipboard()
        {
            ThreadManager.Invoke(() =>
            {
                Gtk.Clipboard.Get (Gdk.Atom.Intern ("CLIPBOARD", false)).OwnerChange += ( object sender, OwnerChangeArgs args ) =>
                {
                    var cb = (Gtk.Clipboard)sender;
                    // Reads the text synchronously inside the handler, so listeners receive the
                    // new contents rather than the previous ones.
                    Listeners?.Invoke(sender, cb.WaitForText());
                };
            });
        }
	}
}
