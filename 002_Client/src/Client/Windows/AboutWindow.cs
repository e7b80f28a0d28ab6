/*
 * Builds the About dialog from a Gtk builder definition and fills its labels once, in the
 * constructor. The values come from the system and registration services and from the options.
 * Autoconnect must bind the builder's objects before any field is set, because the fields stay
 * unset until then.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using System;

namespace Client.Windows
{
    public class AboutWindow : BaseModalDialog
    {
        [Builder.Object]
        readonly Gtk.Image imgLogo;

        [Builder.Object]
        readonly Label txtCompanyName;

        [Builder.Object]
        readonly Label txtCopyright;

        [Builder.Object]
        readonly Label txtEdition;

        [Builder.Object]
        readonly Label txtRegistrationName;

        [Builder.Object]
        readonly Label txtUpgradeExpiration;

        [Builder.Object]
        readonly Label txtVersion;

        public AboutWindow() : this(BuilderHelper.CreateBuilder())
        { }

        /// <summary>
        /// The public constructor creates the builder, and this constructor takes the object named
        /// "AboutWindow" from it as the base dialog.
        /// </summary>
        AboutWindow(Builder builder) : base(builder.GetRawOwnedObject("AboutWindow"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Pixbuf icon = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Resources.Images.icon.icns"));
            // Scales the icon resource to 128 by 128 pixels for the logo.
            this.imgLogo.Pixbuf = icon.ScaleSimple(128, 128, InterpType.Bilinear);

            this.txtCompanyName.Text = SystemService.AssemblyCompany;
            this.txtEdition.Text = RegistrationService.CurrentEditionLabel;

            this.txtCopyright.Text = string.Format(UIResources.lblCopyrightX, "2006-2021");
            this.txtVersion.Text = String.Format(UIResources.lblVersionX, SystemService.AssemblyVersion) + ((RegistrationService.IsBeta) ? " Beta" : String.Empty);

            // Stays empty when no upgrade expiration is set, so the label shows nothing.
            string upgradeExpiration = String.Empty;
            if (RegistrationService.UpgradeExpiration != null)
            {
                upgradeExpiration = String.Format(UIResources.lblFreeUpgradeUntilX, RegistrationService.UpgradeExpiration.Value.ToLongDateString());
            }
            this.txtUpgradeExpiration.Text = upgradeExpiration;

            // Free editions show the free-edition label in place of the stored registration name.
            this.txtRegistrationName.Text = RegistrationService.IsFreeEdition ? UIResources.gbFreeEdition : OptionManager.Options.RegistrationName;
        }
    }
}
