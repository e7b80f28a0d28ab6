using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System;
using Core.Graphics;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Base for credential entry types; by default excluded from the free edition and allowing
	/// advanced credential copy.
	/// </summary>
	public abstract class CredentialResolverConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor
	{
		protected CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
		{
			IsExcludedFromFree = true;
			SupportCopyCredentials = true;
		}

		public virtual CredentialCategory Category => CredentialCategory.KeyStore;

		/// <summary>
		/// Stored in the untyped TypeValue of the base class and cast back on read.
		/// </summary>
		public CredentialResolverConnectionType ConnectionType
		{
			get { return (CredentialResolverConnectionType)TypeValue; }
			protected set { TypeValue = value; }
		}

		public virtual string HelpDescription
		{
			get { return "This entry is used to define and configure a '" + Name + "' credential entry."; }
		}

		public override ImagePaletteType ImagePaletteType => ImagePaletteType.Light;

		public override string NameID
		{
			// Derived from the class name, so renaming a subclass changes its ID;
			// "AppleKeychainCredentialResolverConnectionTypeDescriptor" gives "AppleKeychain".
			get { return GetType().Name.Replace("CredentialResolverConnectionTypeDescriptor", string.Empty); }
		}

		/// <summary>
		/// Determines if when copying credential to a RDM session, the copy option allows more advanced property, such as domain and username.
		/// </summary>
		public bool SupportCopyCredentials { get; protected set; }

		public override string TypeID => CredentialTypeManager.GetTypeID(ConnectionType, SubType);

		/// <summary>
		/// A null value maps to Undefined; a value of another type makes the cast throw.
		/// </summary>
		public static CredentialResolverConnectionType ToCredentialResolverConnectionType(object connectionTypeValue)
		{
			if (connectionTypeValue == null)
			{
				return CredentialResolverConnectionType.Undefined;
			}
			return (CredentialResolverConnectionType)connectionTypeValue;
		}

		/// <summary>
		/// By default browsing is not supported and returns a failed result with empty fields.
		/// </summary>
		public virtual CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
			return new CredentialDynamicParameterBrowseResult(false);
		}

		/// <summary>
		/// The default resolves through a linked entry; subclasses override for their own stores.
		/// </summary>
		public virtual CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
			return new CredentialResolver(credentialsConnection, CredentialResolveMode.LinkedEntry);
		}

		public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			return null;
		}

		/// <summary>
		/// Column order must match the values from GetCsvValues.
		/// </summary>
		public virtual string[] GetCsvColumns(Connection connection)
		{
            List<string> lst = new List<string>(new[] { "Host", "Port", "CredentialUserName", "CredentialDomain", "CredentialPassword" });
			return lst.ToArray();
		}


		public override int GetCsvRowCount(Connection connection)
		{
            return 1;
		}

        /// <summary>
        /// Host and port stay empty for credential entries; the password is left blank unless
        /// allowPassword is set.
        /// </summary>
        public virtual string[] GetCsvValues(Connection connection, bool allowPassword, int rowIndex)
		{
			string host = string.Empty;
			string port = string.Empty;
			string username = connection.Credentials.UserName;
			string domain = connection.Credentials.Domain;


			string password = string.Empty;
			if (allowPassword)
			{
				password = connection.Credentials.Password;
			}

            List<string> lst = new List<string>(new[] { host, port, username, domain, password });
			return lst.ToArray();
		}

		public override bool IsOfType(object connectionType, string connectionSubType)
		{
			return IsOfType(ToCredentialResolverConnectionType(connectionType), connectionSubType);
		}

		public bool IsOfType(CredentialResolverConnectionType connectionType, string connectionSubType)
		{
			// Subtype match ignores case and treats null as empty.
			return ConnectionType == connectionType && SubType.NullToEmpty().ToUpper() == connectionSubType.NullToEmpty().ToUpper();
		}

		public virtual bool SupportCredentialDynamicValue(Connection connection)
		{
			return false;
		}
	}
}
