/*
 * Chooses which variable groups to include. The constructor sets all thirteen flags to the same
 * value, true by default, so passing false yields an instance with nothing included.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class SelectVariableParameter
	{
		public bool HasGroup
		{
			// Looks at only nine of the flags. IncludeCustom, IncludeEnvironment, IncludeGlobal
			// and IncludeSession do not count, so an instance with only those set to true reports
			// no group.
			get { return IncludeParent || IncludeDatabase || IncludeDomain || IncludeCompany || IncludeSoftware || IncludeSite || IncludeComputer || IncludeIdentity || IncludeCustomer; }
		}

		public SelectVariableParameter(bool defaultValue = true)
		{
			IncludeCompany = defaultValue;
			IncludeComputer = defaultValue;
			IncludeCustom = defaultValue;
			IncludeCustomer = defaultValue;
			IncludeDatabase = defaultValue;
			IncludeDomain = defaultValue;
			IncludeEnvironment = defaultValue;
			IncludeGlobal = defaultValue;
			IncludeIdentity = defaultValue;
			IncludeParent = defaultValue;
			IncludeSession = defaultValue;
			IncludeSite = defaultValue;
			IncludeSoftware = defaultValue;
		}

		public bool IncludeCompany { get; set; }

		public bool IncludeComputer { get; set; }

		public bool IncludeCustom { get; set; }

		public bool IncludeCustomer { get; set; }

		/// <summary>
		/// Include the data source variables.
		/// </summary>
		public bool IncludeDatabase { get; set; }

		public bool IncludeDomain { get; set; }

		public bool IncludeEnvironment { get; set; }

		public bool IncludeGlobal { get; set; }

		public bool IncludeIdentity { get; set; }

		public bool IncludeParent { get; set; }

		public bool IncludeSession { get; set; }

		public bool IncludeSite { get; set; }

		public bool IncludeSoftware { get; set; }
	}
}
