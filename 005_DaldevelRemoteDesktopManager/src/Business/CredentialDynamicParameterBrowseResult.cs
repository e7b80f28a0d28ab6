/*
 * Carries the outcome of browsing for a credential dynamic parameter, as a success flag plus the
 * chosen value and its description.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialDynamicParameterBrowseResult
	{
        public CredentialDynamicParameterBrowseResult()
        {
        }

        public CredentialDynamicParameterBrowseResult(bool result, string value, string description)
		{
			Result = result;
			Value = value;
			Description = description;
		}

		/// <summary>
		/// Value and Description start here as empty strings, whereas the parameterless constructor
		/// leaves both null.
		/// </summary>
		public CredentialDynamicParameterBrowseResult(bool result)
		{
			Result = result;
            Value = string.Empty;
            Description = string.Empty;
		}

        public string Description { get; set; }

		public bool Result { get; set; }

        public string Value { get; set; }
	}
}
