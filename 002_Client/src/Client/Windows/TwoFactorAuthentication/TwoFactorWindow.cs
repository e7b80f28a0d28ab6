/*
 * Base for the second-factor setup dialogs: it wraps the native dialog handle and stores whether
 * setup may be postponed, which subclasses read and may set.
 */
using System;
using Gtk;

namespace Client.Windows.TwoFactorAuthentication
{
    public abstract class TwoFactorWindow : BaseModalDialog
    {
        #region Properties

        public bool CanConfigureLater { get; set; }

        #endregion

        #region Constructors

        protected TwoFactorWindow(bool canConfigureLater, IntPtr handle) : base(handle)
        {
            this.CanConfigureLater = canConfigureLater;
        }

        #endregion
    }
}
