/*
 * Declares a subclass that adds no members, so all its behavior comes from its base class.
 */
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class PrivateVaultDaldevelOnlineDriveConnectionDataSource : DaldevelOnlineDriveConnectionDataSource
    {
    }
}
