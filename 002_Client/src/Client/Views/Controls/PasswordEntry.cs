/*
 * Masked password entry with an optional reveal button: the real value is held in a SecureString
 * while the widget shows a fixed row of asterisks, and revealing swaps the real text in after a
 * permission check and a one-time audit of the reveal on the linked connection. Edits made while
 * masked are tracked through the Changed and TextInserted handlers, and the Password getter merges
 * text typed after the placeholder with the stored secret. Programmatic writes to the base text
 * detach OnTextInserted first so only user typing is checked against the placeholder.
 * IsVisibilityChanged notifies listeners after each switch.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using GLib;
using Gtk;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;

namespace Client.Views.Controls
{
    public class PasswordVisibilityButton : Button
    {
        /// <summary>
        /// Wraps a native button from a builder and starts with the reveal icon and tooltip,
        /// matching a masked entry.
        /// </summary>
        public PasswordVisibilityButton(IntPtr raw) : base(raw)
        {
            Image = new Image();
            UpdateVisibility(false);
        }

        /// <summary>
        /// true means the password is shown, so the icon and tooltip offer to hide it; false offers
        /// to reveal it.
        /// </summary>
        public void UpdateVisibility(bool visibility)
        {
            if (visibility)
            {
                ((Image)Image).Pixbuf = ImageResources.RibbonViewPasswordSmall;
                TooltipText = UIResources.lblHidePassword;
            }
            else
            {
                ((Image)Image).Pixbuf = ImageResources.RibbonViewSmall;
                TooltipText = UIResources.lblRevealPassword;
            }
        }
    }

    public class PasswordEntry : Entry
    {
        /// <summary>
        /// Placeholder shown while masked; OnTextInserted checks insertions against it.
        /// </summary>
        public const string DefaultValueConsts = "********";

        /// <summary>
        /// Clicking toggles the reveal state; the visibility callback updates icon and tooltip only
        /// when the button is a PasswordVisibilityButton and returns early for any other button.
        /// </summary>
        public PasswordEntry(IntPtr raw, Button button) : this(raw)
        {
            if (button == null)
            {
                return;
            }

            button.Clicked += (sender, args) =>
                RevealPassword();

            IsVisibilityChanged += o =>
            {
                var entry = o as PasswordEntry;

                if (entry == null)
                {
                    return;
                }

                if (!(button is PasswordVisibilityButton))
                {
                    return;
                }

                if (entry.Visibility)
                {
                    ((Image)button.Image).Pixbuf = ImageResources.RibbonViewPasswordSmall;
                    button.TooltipText = UIResources.lblHidePassword;
                }
                else
                {
                    ((Image)button.Image).Pixbuf = ImageResources.RibbonViewSmall;
                    button.TooltipText = UIResources.lblRevealPassword;
                }
            };
        }

        /// <summary>
        /// An active check button means masked, so the entry starts revealed when it is inactive
        /// and each toggle forces the opposite of Active; the Visibility assignment goes through
        /// ForceReveal and its permission check.
        /// </summary>
        public PasswordEntry(IntPtr raw, CheckButton chkButton) : this(raw)
        {
            if (chkButton == null)
            {
                return;
            }

            Visibility = !chkButton.Active;
            chkButton.Toggled += (sender, args) =>
                ForceReveal(!chkButton.Active);
        }

        public PasswordEntry(IntPtr raw) : base(raw)
        {
            // Setting base.Visibility directly bypasses ForceReveal, so construction triggers no
            // permission check or audit.
            base.Visibility = false;
            FocusOnClick = true;

            Changed += OnChanged;
            TextInserted += OnTextInserted;
            KeyPressEvent += OnKeyPressEvent;
            FocusInEvent += OnFocus;
            FocusOutEvent += OnFocusOut;
        }

        public bool AllowRevealPassword => SecurityManager.AllowRevealPassword(TouchConnection);

        /// <summary>
        /// Lazily created, read-only empty SecureString shared by all instances; ToSecureString
        /// returns it for an empty string.
        /// </summary>
        public static SecureString EmptySecureString
        {
            get
            {
                if (emptySecureString == null)
                {
                    emptySecureString = new SecureString();
                    emptySecureString.MakeReadOnly();
                }

                return emptySecureString;
            }
        }

        public Action<object> IsVisibilityChanged { get; set; }

        public string Password
        {
            get
            {
                // While masked and edited, text starting with six asterisks is taken as
                // placeholder plus typed text, e.g. stored "abc" and visible "********x" give
                // "abcx"; other edited text replaces the secret entirely.
                if (modified && !isRevealed)
                {
                    string textRemaining;
                    if (Text.StartsWith("******")) // A initialized password field will not start with asterixes
                    {
                        textRemaining = Text.TrimStart('*');
                        textRemaining = FromSecureString(this.password) + textRemaining; //We need to stack the remaining text from the edition of the hidden password.
                    }
                    else //It's because the password was totaly empty or the user changed the password with a new one
                    {
                        textRemaining = Text;
                    }
                    
                    return textRemaining;
                }

                if (isRevealed)
                {
                    return Text;
                }

                if (password == null)
                {
                    return string.Empty;
                }

                return FromSecureString(this.password);
            }
            set
            {
                // The secret is stored first, then the widget shows the value only when revealed
                // and the placeholder otherwise, with OnTextInserted detached so the write is not
                // checked as typing.
                password = ToSecureString(value);

                TextInserted -= OnTextInserted;

                if (string.IsNullOrEmpty(value))
                {
                    base.Text = string.Empty;
                }
                else
                {
                    if (isRevealed)
                    {
                        base.Text = value;
                    }
                    else
                    {
                        base.Text = DefaultValueConsts;
                    }
                }
                TextInserted += OnTextInserted;
                // Cleared last because the text write raises Changed, which sets modified again.
                modified = false;
            }
        }

        /// <summary>
        /// Connection used by the reveal permission check and audit; when null the audit step is
        /// skipped.
        /// </summary>
        public Connection TouchConnection { private get; set; }

        [Obsolete("Use the Password property")]
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                TextInserted -= OnTextInserted;
                base.Text = value;
                TextInserted += OnTextInserted;
            }
        }

        /// <summary>
        /// Reports the reveal state rather than the widget flag, and setting it runs ForceReveal
        /// with all its checks.
        /// </summary>
        public new bool Visibility
        {
            get
            {
                return isRevealed;
            }
            set
            {
                ForceReveal(value);
            }
        }

        /// <summary>
        /// Steps in order: permission check, early exit when already in the requested state, audit
        /// of the first reveal per entry, resolving sensitive values while still masked, then the
        /// swap and the notification.
        /// </summary>
        public void ForceReveal(bool revealed)
        {
            if (!AllowRevealPassword)
            {
                Kernel.UIService.ShowWarningMessage(MsgResources.TheRevealPasswordFeatureIsNotAvailable);
                return;
            }

            if (revealed == isRevealed)
            {
                return; //nothing to do
            }

            if (TouchConnection != null && !hasTouchedPassword && !isRevealed)
            {
                OpenSessionComment openSessionComment;
                try
                {
                    // UserCancelConnectionException abandons the reveal before any state changes.
                    openSessionComment = ConnectionManager.GetMessagePasswordRevealed(TouchConnection);
                }
                catch (UserCancelConnectionException)
                {
                    return;
                }

                DataEntryConnectionTypeManager.TouchViewPassword(TouchConnection, openSessionComment);
                // Ensures the audit runs at most once per entry instance.
                hasTouchedPassword = true;
            }

            // Resolution happens only while masked, so the reveal shows, and hiding later stores,
            // the resolved value.
            if (!isRevealed && DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties)
            {
                Password = ActionManager.ResolveSensitiveOrPassword(Password);
            }

            if (revealed)
            {
                //The event shouldn't be raised.
                TextInserted -= OnTextInserted;
                    // Password is read while isRevealed is still false, so the getter merges
                    // masked edits with the stored secret before display.
                    base.Text = Password;
                TextInserted += OnTextInserted;

                isRevealed = true;
                base.Visibility = isRevealed;

                modified = false;
            }
            else
            {
                // isRevealed is cleared before Password = Text, so the setter stores the visible
                // text as the new secret and puts the placeholder back.
                isRevealed = false;
                base.Visibility = isRevealed;
                Password = Text;
                modified = false;
            }

            IsVisibilityChanged?.Invoke(this);
        }

        public void RevealPassword()
        {
            ForceReveal(!isRevealed);
        }

        /// <summary>
        /// Copies the secret into a BSTR to read it as a string and frees the BSTR in finally; null
        /// stays null and an empty secret returns an empty string.
        /// </summary>
        private static string FromSecureString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            if (value.Length == 0)
            {
                return string.Empty;
            }

            IntPtr ptr = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.FreeBSTR(ptr);
            }
        }

        /// <summary>
        /// null stays null, empty returns the shared read-only instance, and any other string is
        /// copied into a new SecureString one char at a time.
        /// </summary>
        private static SecureString ToSecureString(string s)
        {
            if (s == null)
            {
                return null;
            }

            if (s.Length == 0)
            {
                return EmptySecureString;
            }

            var chars = s.ToCharArray();
            var result = new SecureString();

            foreach (var c in chars)
            {
                result.AppendChar(c);
            }

            return result;
        }

        private void OnKeyPressEvent(object sender, KeyPressEventArgs args)
        {
            // Toggles the reveal only for Return with Ctrl and the Mod1 modifier (usually Alt)
            // held; the non-short-circuit & evaluates both modifier tests.
            if (!(Kernel.UIService.ControlPressed & (Gdk.Keymap.Default.ModifierState & (uint)Gdk.ModifierType.Mod1Mask) != 0 && args.Event.Key == Gdk.Key.Return))
            {
                return;
            }

            RevealPassword();
        }

        [ConnectBefore]
        private void OnFocus(object sender, EventArgs args)
        {
            // Runs before default focus handling; sensitive values are resolved while masked.
            if (!isRevealed && DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties)
            {
                Password = ActionManager.ResolveSensitiveOrPassword(Password);
            }

            // The select-all is deferred 50 ms and returns false so it runs once, after GTK has
            // finished focusing.
            Timeout.Add(50, () =>
            {
                SelectRegion(0, -1);
                return false;
            });
        }

        private void OnFocusOut(object sender, EventArgs args)
        {
            // Clears the selection when focus leaves.
            SelectRegion(0, 0);
        }

        /// <summary>
        /// While masked, undoes an insertion that landed inside the placeholder; Position is
        /// treated as the index just past the inserted text. Example: "a" typed at index 3 gives
        /// "***a*****" with Position 4; removing it restores the placeholder and 4 &lt; 8 + 1, so
        /// it is removed, the caret goes to 3 and a notice shows. Typing at the end gives Position
        /// 9, not below 9, so it stays.
        /// </summary>
        private void OnTextInserted(object sender, TextInsertedArgs args)
        {
            if (!isRevealed && Text.Contains(args.NewText))
            {
                if (Text.Contains(DefaultValueConsts) || Text.Remove(args.Position - args.NewTextLength, args.NewTextLength).Contains(DefaultValueConsts)) //Ensure the default constant is not included in the insertion
                {
                    if (args.Position < DefaultValueConsts.Length + args.NewTextLength) //Ensure were not adding string to the right
                    {
                        TextInserted -= OnTextInserted;
                            // The -= rewrites args.Position to the start of the insertion, which
                            // then becomes the caret position.
                            base.Text = Text.Remove(args.Position -= args.NewTextLength, args.NewTextLength);
                        TextInserted += OnTextInserted;

                        Position = args.Position;
                        UIManager.ShowNotificationMessage(MsgResources.PasswordBoxWarningMessage_CantEditHiddenPassword, this);
                    }
                }
            }

        }

        /// <summary>
        /// Runs before default handling and marks every change, programmatic ones included; the
        /// Password setter and ForceReveal clear it afterwards.
        /// </summary>
        [ConnectBefore]
        private void OnChanged(object sender, EventArgs args)
        {
            modified = true;
        }

        /// <summary>
        /// Set after the first audited reveal so later reveals skip the prompt.
        /// </summary>
        private bool hasTouchedPassword;
        /// <summary>
        /// Actual reveal state, which the Visibility property reports.
        /// </summary>
        private bool isRevealed;
        /// <summary>
        /// True when the widget text changed since the last Password set or reveal switch.
        /// </summary>
        private bool modified;

        private SecureString password;
        private static SecureString emptySecureString;
    }
}
