/*
 * Base credential resolver. It holds the resolved user name, domain, password, email and UPN, plus
 * the resolve mode that decides whether dialogs and messages may appear. Callers build it around a
 * CredentialsConnection, may call InjectDynamicValue to preset source-specific IDs from the
 * owner's dynamic value, then call Execute and read the properties or ToCredentialInfo. The
 * default Execute uses the values stored on the entry and can ask the user for them. Subclasses
 * override Execute for their own sources and reuse the dynamic-value lookup, the data-entry reader
 * and the mode-aware message helpers.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class CredentialResolver
	{
        /// <summary>
        /// The password is held only as a SecureString; the Password property converts in both
        /// directions on every access.
        /// </summary>
        private SecureString password;
        public CredentialResolver(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Auto)
		{
			this.credentialsConnection = credentialsConnection;
			this.CredentialResolveMode = credentialResolveMode;

			// All three permission flags start as true; this type never lowers them.
			this.CanUseInsecure = true;
			this.CanViewPassword = true;
			this.CanUsePassword = true;
		}

		public string AssociatedEmail { get; protected set; }
		
		public bool CanUseInsecure { get; set; }
		
		public bool CanUsePassword { get; set; }

		public bool CanViewPassword { get; set; }

		public CredentialResolveMode CredentialResolveMode { get; set; }

		/// <summary>
		/// This is the credentials object given to the constructor. Subclass Execute methods read
		/// credConnection.Credentials instead, which need not be the same object, while several
		/// HasPromptForCredentials overrides read this one.
		/// </summary>
		public CredentialsConnection credentialsConnection { get; protected set; }

		public DataPrivateKey DataPrivateKey { get; set; }

		public string Description { get; protected set; }

		public string Domain { get; protected set; }

		/// <summary>
		/// Every get builds a new plain string from the secure copy, and every set replaces that
		/// copy.
		/// </summary>
		public string Password
        {
            get => StringUtils.FromSecureString(password);
            protected set => password = StringUtils.ToSecureString(value);            
        }

        public string UPN { get; protected set; }
		
		public string UserName { get; protected set; }

		public virtual bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			CredentialsConnection credentialsConnection = credConnection.Credentials;
			UserName = credentialsConnection.UserName;
			Domain = credentialsConnection.Domain;
			AssociatedEmail = credConnection.MetaInformation.AssociatedEmail;
			UPN = credConnection.MetaInformation.UPN;

			bool result = false;

			// The login dialog is shown only when the entry asks for a password, the target is not
			// an authentication variable, and there is an owner. Unlike the subclasses, this check
			// does not look at CredentialResolveMode.
			if (credentialsConnection.PromptForPassword && destination != CredentialRepositoryDestination.AuthenticationVariable && owner != null)
			{
				// The dialog is prefilled with the stored user name and domain, and its password
				// field starts empty.
				var prompt = Kernel.UIService.ShowUserLogin(this.UserName, Domain, String.Empty);

				if (prompt.Cancel)
				{
					return false;
				}

				this.UserName = prompt.UserName;
				this.Domain = prompt.Domain;
				this.Password = prompt.Password;
				result = true;
			}
			else
			{
				// Without a prompt, the stored password is used as it is, and the call always
				// succeeds.
				this.Password = credentialsConnection.Password;
				result = true;
			}

			return result;
		}

		public virtual bool HasPromptForCredentials(Connection connection)
		{
			return false;
		}

		public virtual void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
		{
		}

		/// <summary>
		/// AssociatedEmail and UPN are not carried into the CredentialInfo.
		/// </summary>
		public CredentialInfo ToCredentialInfo()
		{
			return new CredentialInfo () { UserName = UserName, Password = Password, Domain = Domain, Description = Description };
		}

        /// <summary>
        /// Maps a destination to the dynamic value stored for it on the owner. Destinations not
        /// listed, including the default Connection, give an empty string, which every
        /// InjectDynamicValue override here treats as nothing to inject.
        /// </summary>
        protected static string GetCredentialDynamicValue(Connection owner, CredentialRepositoryDestination destination)
        {
            if (owner == null)
            {
                return string.Empty;
            }

            switch (destination)
            {
                case CredentialRepositoryDestination.Self:
                    return owner.CredentialDynamicValue;

                case CredentialRepositoryDestination.VPN:
                    return owner.VPN.CredentialDynamicValue;

                case CredentialRepositoryDestination.DataEntry:
                    return owner.DataEntry.CredentialDynamicValue;

                case CredentialRepositoryDestination.RDPGateway:
                    return owner.RDP.GatewayCredentialDynamicValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies credentials from a data entry only if that entry has the credentials type;
        /// otherwise it returns false and sets nothing.
        /// </summary>
        protected bool ResolveDataEntry(Connection defaultCredentials)
        {
            if (!defaultCredentials.DataEntry.HasType(DataEntryConnectionType.Credentials))
            {
                return false;
            }

            this.UserName = defaultCredentials.DataEntry.UserName;
			this.Domain = defaultCredentials.DataEntry.Domain;
			this.Password = defaultCredentials.DataEntry.Password;
			this.AssociatedEmail = defaultCredentials.MetaInformation.AssociatedEmail;
			this.UPN = defaultCredentials.MetaInformation.UPN;
			return true;
        }

        /// <summary>
        /// The three message helpers behave alike: Silent mode suppresses the dialog, and every
        /// other mode shows it.
        /// </summary>
        protected void ShowErrorMessage(string message)
        {
			if (this.CredentialResolveMode == CredentialResolveMode.Silent)
            {
				return;
            }
			Kernel.UIService.ShowErrorMessage(message, false);
        }

		protected void ShowMessage(string message)
		{
			if (this.CredentialResolveMode == CredentialResolveMode.Silent)
			{
				return;
			}
			Kernel.UIService.ShowMessage(message);
		}

        protected void ShowWarningMessage(string message)
        {
			if (this.CredentialResolveMode == CredentialResolveMode.Silent)
            {
				return;
            }
			Kernel.UIService.ShowWarningMessage(message, false);
        }
    }
}
