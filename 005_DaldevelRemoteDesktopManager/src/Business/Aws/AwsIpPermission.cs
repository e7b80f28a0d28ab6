/*
 * Flattens an EC2 IP permission rule into four display strings, all computed once in the
 * constructor.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    public class AwsIpPermission
    {
        public AwsIpPermission(Amazon.EC2.Model.IpPermission permission)
        {
            this.IpProtocol = permission.IpProtocol;
            // A FromPort of -1 shows the localized "all" label. Otherwise the text is a range such
            // as "22 - 22".
            this.Ports = (permission.FromPort == -1) ? UIResources.lblAll : $"{permission.FromPort} - {permission.ToPort}";
            // A null range or pair list gives an empty string. Multiple entries are joined with
            // spaces.
            this.IpRanges = permission.Ipv4Ranges == null ? string.Empty : string.Join(" ", permission.Ipv4Ranges.Select(range => range.CidrIp).ToArray());
            this.UserIdGroupPairs = permission.UserIdGroupPairs == null ? string.Empty : string.Join(" ", permission.UserIdGroupPairs.Select(pair => pair.GroupId).ToArray());
        }

        public string IpProtocol { get; set; }

        public string IpRanges { get; set; }

        public string Ports { get; set; }

        public string UserIdGroupPairs { get; set; }
    }
}
