/*
 * Plain record of license details tied to a data source: name, email, serial and a flag to hide
 * license information, with no logic.
 */
using System;
using System.Web.Services;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [System.Serializable]
    public class SerialToken
    {
        public Guid DataSourceID { get; set; }
        public string Email { get; set; }
        public bool HideLicenseInformation { get; set; }
        public string Name { get; set; }
        public string Serial { get; set; }
    }

}
