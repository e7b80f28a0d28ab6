using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    
    public class GoToAssistCompany
    {
        /// <summary>
        /// Both fields start as empty strings, so a new company never holds null until a caller
        /// assigns it.
        /// </summary>
        public GoToAssistCompany()
        {
            CompanyName = string.Empty;
            CompanyId = string.Empty;
        }

        /// <summary>
        /// Gets or Sets CompanyId
        /// </summary>
        public string CompanyId { get; set; }
        

        /// <summary>
        /// Gets or Sets CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        
    }
}
