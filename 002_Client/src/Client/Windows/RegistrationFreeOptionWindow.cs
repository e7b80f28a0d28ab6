/*
 * Registration dialog offering three choices: register later, online registration through an
 * account, or an email and serial pair. The radio handlers record the choice in registrationMode.
 * OK runs ValidateRegistration, which writes RegistrationManager.Serial and the stored license
 * token, and responds Ok only if that succeeds. Cancel answers Yes when the product is already
 * registered free and No otherwise.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Windows
{
	public class RegistrationFreeOptionWindow : BaseModalDialog
	{
		enum RegistrationMode
		{
			Online,
			Serial,
			Later
		}

		[Builder.Object] private readonly Button butCancel;
		[Builder.Object] private readonly Image imgRDMLogo;
		[Builder.Object] private readonly Label lblDaysLeft;
		[Builder.Object] private readonly RadioButton rbRegisterLater;
		[Builder.Object] private readonly RadioButton rbSerialRegistration;
		[Builder.Object] private readonly SizeGroup sgUseSerial;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Entry txtSerial;
		/// <summary>
		/// Starts as Online, the enum's first value, until a radio handler sets it.
		/// </summary>
		private RegistrationMode registrationMode;

		public RegistrationFreeOptionWindow() : this(BuilderHelper.CreateBuilder())
		{
		}

		private RegistrationFreeOptionWindow(Builder builder) : base(builder.GetRawOwnedObject(nameof(RegistrationFreeOptionWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			imgRDMLogo.Pixbuf = (Pixbuf) ImageResources.ApplicationLarge;

			// Register later can be chosen only while days remain and the product is not
			// registered free. It is hidden once the product is registered free.
			rbRegisterLater.Sensitive = IsRegisterLaterEnabled;
			rbRegisterLater.Visible = IsRegisterLaterVisible;

			// With no stored serial and register later allowed, that option is preselected.
			// Otherwise serial entry is preselected and filled from the stored token name and
			// serial.
			if (String.IsNullOrEmpty(RegistrationManager.Serial) && IsRegisterLaterEnabled)
			{
				rbRegisterLater.Active = true;
			}
			else
			{
				rbSerialRegistration.Active = true;
				txtName.Text = OptionManager.Options.LocalLicenseToken.Name;
				txtSerial.Text = RegistrationManager.Serial;
			}

			SetRegistrationLabel();
		}

		private bool IsRegisterLaterEnabled => RegistrationManager.FreeRegistrationDaysLeft > 0 && !RegistrationManager.IsRegisteredFree;

		private bool IsRegisterLaterVisible => !RegistrationManager.IsRegisteredFree;

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(RegistrationManager.IsRegisteredFree ? ResponseType.Yes : ResponseType.No);
			Hide();
		}

		private void OnCreateFreeAccount(object sender, EventArgs args)
		{
			ActionManager.CreateRDMOAccount();
		}

		private void OnInsert(object sender, TextInsertedArgs args)
		{
			if (!(sender is Entry entry))
				return;

			// After the formatter rewrites the text, the insert position moves by the change in
			// length. For example, if formatting makes the text one character longer, the cursor
			// advances one extra place.
			int length = entry.Text.Length;
			entry.Text = SerialFormatter.FormatSerial(entry.Text);

			if (length != entry.Text.Length)
				args.Position += entry.Text.Length - length;
		}

		private void OnOk(object sender, EventArgs args)
		{
			if (ValidateRegistration())
			{
				Respond(ResponseType.Ok);
				Hide();
				Hide();
			}
		}

		private void OnOnlineRegistration(object sender, EventArgs args)
		{
			registrationMode = RegistrationMode.Online;
		}

		private void OnRegisterLater(object sender, EventArgs args)
		{
			registrationMode = RegistrationMode.Later;
		}

		private void OnSerialRegistration(object sender, EventArgs args)
		{
			registrationMode = RegistrationMode.Serial;
			var button = sender as RadioButton;

			// Widgets in the sgUseSerial size group are enabled only while the sending radio
			// button is active. Any other sender disables them.
			sgUseSerial.Widgets.ForEach(widget =>
			{
				widget.Sensitive = button?.Active ?? false;
				return;
			});
		}

		private void OnViewEnterpriseFeatures(object sender, EventArgs args)
		{
			TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteFeatures, TrackingManager.CampaignRegistration);
		}

		private void SetRegistrationLabel()
		{
			if (RegistrationManager.IsRegisteredFree)
			{
				lblDaysLeft.Text = UIResources.lblRegisteredTo + " " + OptionManager.Options.LocalLicenseToken.Name;
				butCancel.Label = UIResources.butCancel;
				return;
			}

			int daysLeft = RegistrationManager.FreeRegistrationDaysLeft;

			// Exactly one day uses the singular message and more than one uses the plural. Zero or
			// fewer says registration is needed.
			if (daysLeft == 1)
			{
				lblDaysLeft.Text = String.Format(MsgResources.YouHaveXDayLeftToRegister, daysLeft);
			}
			else if (daysLeft > 1)
			{
				lblDaysLeft.Text = String.Format(MsgResources.YouHaveXDaysLeftToRegister, daysLeft);
			}
			else
			{
				lblDaysLeft.Text = MsgResources.YouNeedToRegister;
			}
		}

		private bool ValidateRegistration()
		{
			SerialToken serial = OptionManager.Options.LocalLicenseToken;

			// Register later clears the serial and the token's name, but still saves the token
			// back.
			if (registrationMode == RegistrationMode.Later)
			{
				RegistrationManager.Serial = String.Empty;
				serial.Name = String.Empty;
				OptionManager.Options.LocalLicenseToken = serial;

				return true;
			}

			if (registrationMode == RegistrationMode.Online)
			{
				if (!RDMOManager.ApplyUserLicense())
					return false;

				string userEmail = String.Empty;

				// The email is the value of the first "usr" claim in the bearer token, and First
				// throws if the token has no such claim. Without a bearer token the email stays
				// empty and validation fails.
				if (!String.IsNullOrEmpty(RDMOManager.WebProxy?.BearerToken))
				{
					string token = RDMOManager.WebProxy.BearerToken;
					userEmail = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.First(claim => claim.Type == "usr").Value;
				}

				if (String.IsNullOrEmpty(userEmail))
					return false;

				// A key generated from that email becomes both the registration serial and the
				// token's serial, and the registration is then reported.
				serial.Serial = RegistrationManager.Serial = Daldevel.RemoteDesktopManager.Business.License.GenerateKey(userEmail, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion, DateTime.Now, 1).Serial;
				serial.Name = userEmail;
				OptionManager.Options.LocalLicenseToken = serial;

				RDMOManager.SendRegistrationStandard(userEmail);
				return true;
			}

			// Serial entry ends up here: the name must be a valid email and the serial a valid
			// license.
			if (String.IsNullOrEmpty(txtName.Text) || !ValidationHelper.IsValidEmail(txtName.Text))
			{
				UIManager.ShowValidationMessage(MsgResources.PleaseEnterAValidEmail);
				return false;
			}

			string name = txtName.Text;
			string serialString = txtSerial.Text;

			if (!RegistrationManager.IsValidLicense(serialString))
			{
				UIManager.ShowValidationMessage(MsgResources.TheSerialNumberIsNotValid);
				return false;
			}

			// Only serials that are not trial serials send the registration notice.
			if (registrationMode == RegistrationMode.Serial && !Daldevel.RemoteDesktopManager.Business.License.IsTrial(serialString, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion))
			{
				RDMOManager.SendRegistrationStandard(name);
			}

			// The serial is replaced only when it differs from the stored RegistrationSerial,
			// while the name is always saved.
			if (serialString != OptionManager.Options.RegistrationSerial)
			{
				RegistrationManager.Serial = serial.Serial = serialString;
			}

			serial.Name = name;
			OptionManager.Options.LocalLicenseToken = serial;

			return true;
		}
	}
}
