using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// An application setting stored in a data source.
    /// </summary>
    public class AppSettingEntity
    {
        public string CreatedByLoggedUserName { get; set; }

        public string CreatedByUserName { get; set; }

        public DateTime CreationDate { get; set; }

        public bool Encrypt { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUserName { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
