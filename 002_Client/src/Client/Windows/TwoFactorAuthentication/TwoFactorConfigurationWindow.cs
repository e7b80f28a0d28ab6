/*
 * Shows the data source's current second factor and lets the user switch it or adjust its
 * settings. A stack holds a landing view and a selection view: Change moves to selection, Apply or
 * Cancel return to landing, and Close is enabled only on landing. Settings and Apply both work on
 * a clone of Info and replace Info only when the factor's Configure returns true. A declined
 * configuration therefore leaves the stored info untouched. Callers read the result from Info
 * after the dialog closes.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System;

using Task = System.Threading.Tasks.Task;

namespace Client.Windows.TwoFactorAuthentication
{
    public class TwoFactorConfigurationWindow : BaseModalDialog
    {
        #region Static Fields

        /// <summary>
        /// Only these factors are offered in the combo box. Duo is absent, which is why
        /// SetUIFactorInfo handles it separately.
        /// </summary>
        private static readonly TwoFactorAuthenticationType[] INCLUDED_FACTORS =
        {
            TwoFactorAuthenticationType.None,
            TwoFactorAuthenticationType.GoogleAuthenticator,
            TwoFactorAuthenticationType.Yubikey
        };

        #endregion

        #region Private Fields

        [Builder.Object] private readonly Label lblFactor;
        [Builder.Object] private readonly Button butSettings;
        [Builder.Object] private readonly Button butClose;
        [Builder.Object] private readonly Stack stackFactor;
        [Builder.Object] private readonly Image imgTwoFactor;
        [Builder.Object] private readonly ComboBox cbFactor;

        #endregion

        #region Constructors

        public TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo twoFactorInfo) : this(
            dataSource, twoFactorInfo, BuilderHelper.CreateBuilder())
        {
        }

        private TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo twoFactorInfo,
            Builder builder) : base(builder.GetRawOwnedObject("TwoFactorConfigurationWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgTwoFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonSecurityProviderLarge;

            Info = twoFactorInfo;
            DataSource = dataSource;

            // Fills the combo from INCLUDED_FACTORS and preselects the entry equal to the current
            // type. SetUIFactorInfo then syncs the label and the Settings button.
            EnumHelper.PopulateLocalizedFromList(cbFactor, INCLUDED_FACTORS,
                value => value == Info.AuthenticationType);
            SetUIFactorInfo();
        }

        #endregion

        #region Properties

        public TwoFactorInfo Info { get; private set; }

        private string UserName { get; set; }

        private BaseConnectionDataSource DataSource { get; }

        /// <summary>
        /// The combo's model holds the enum value in column 1. With nothing selected the getter
        /// returns default, the enum's zero value.
        /// </summary>
        private TwoFactorAuthenticationType CurrentTwoFactorType
        {
            get
            {
                if (!cbFactor.GetActiveIter(out TreeIter currentActive))
                {
                    return default;
                }

                return (TwoFactorAuthenticationType)cbFactor.Model.GetValue(currentActive, 1);
            }
            set
            {
                // Foreach stops once the callback returns true, so the first matching row is
                // selected. If no row matches, the selection is left as it was.
                cbFactor.Model.Foreach((model, path, iter) =>
                {
                    if (model.GetValue(iter, 1) is TwoFactorAuthenticationType t && t == value)
                    {
                        cbFactor.SetActiveIter(iter);
                        return true;
                    }

                    return false;
                });
            }
        }

        #endregion

        #region Protected & Private Methods

        private void SetUIFactorInfo()
        {
            TwoFactorAuthenticationType factor = Info.AuthenticationType;
            lblFactor.Text = LocalizationManager.GetEnumText(factor);
            // Settings is hidden for None, since there is nothing to configure.
            butSettings.Visible = factor != TwoFactorAuthenticationType.None;
            // Duo has no row in the combo, so selecting it would match nothing. Its settings
            // button is disabled instead.
            if (factor == TwoFactorAuthenticationType.Duo)
            {
                butSettings.Sensitive = false;
            }
            else
            {
                CurrentTwoFactorType = factor;
            }
        }

        private void OnStackChanged(object sender, FocusChildSetArgs args)
        {
            butClose.Sensitive = stackFactor.VisibleChildName == "landingView"; //this page on the stack is named "landingView"
        }

        private void OnChange(object sender, EventArgs args)
        {
            stackFactor.SetVisibleChildFull("twoFactorSelectView", StackTransitionType.None);
        }

        private void OnSettings(object sender, EventArgs args)
        {
            // Configuring a clone means a failed or cancelled Configure leaves Info unchanged. The
            // label is not refreshed because the factor type stays the same.
            TwoFactorInfo info = Info.Clone();
            if (TwoFactorService.Find(info.AuthenticationType)
                .Configure(info, SecurityManager.DefaultManager, Guid.Empty))
            {
                Info = info;
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            stackFactor.SetVisibleChildFull("landingView", StackTransitionType.None);
        }

        private void OnApply(object sender, EventArgs args)
        {
            var info = Info.Clone();
            BaseTwoFactorDescriptor factor = TwoFactorService.Find(CurrentTwoFactorType);
            // For Google Authenticator the account name comes from the data source name when it
            // has non-whitespace text, and otherwise from UserName when that is non-empty. If
            // neither applies, the clone keeps its existing name.
            if (factor is GoogleAuthenticatorTwoFactorDescriptor)
            {
                string newName = DataSource?.Name;
                if (!string.IsNullOrWhiteSpace(newName))
                {
                    info.AccountName = newName;
                }
                else if (!string.IsNullOrEmpty(UserName))
                {
                    info.AccountName = UserName;
                }
            }
            
            if (!factor.Configure(info, SecurityManager.DefaultManager, Guid.Empty))
            {
                // A declined configuration returns to the landing view and Info keeps its previous
                // value.
                OnCancel(sender, args);
                return;
            }
            Info = info;
            // SetUIFactorInfo also re-selects the applied factor in the combo, except for Duo.
            SetUIFactorInfo();
            stackFactor.SetVisibleChildFull("landingView", StackTransitionType.None);
        }

        #endregion
    }
}
