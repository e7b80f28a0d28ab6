/*
 * Wraps an EC2 SDK instance as a read-only view that exposes display-ready strings. The
 * constructor rejects null and then computes three values once: the name from the Name tag, the
 * space-joined security group IDs and the state name. The other properties read through to the
 * wrapped instance each time they are accessed. NameOrDnsName and Tags build further display text
 * from these values.
 */
using System;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    public class AwsInstance
    {
        private readonly string groupId;
        private readonly string name;
        private readonly string stateName;

        /// <summary>
        /// Source for every property except GroupId, Name and StateName, which are taken from it
        /// once at construction.
        /// </summary>
        private readonly Amazon.EC2.Model.Instance wrappedInstance;

        public AwsInstance(Amazon.EC2.Model.Instance wrappedInstance)
        {
            if (wrappedInstance == null)
            {
                throw new ArgumentNullException();
            }

            this.wrappedInstance = wrappedInstance;

            // SingleOrDefault yields null when no tag has the key Name, so the name becomes an
            // empty string.
            var nameTag = this.wrappedInstance.Tags.SingleOrDefault(tag => tag.Key == "Name");
            this.name = nameTag == null ? string.Empty : nameTag.Value;
            // For example, groups sg-1 and sg-2 give "sg-1 sg-2", and no groups give an empty
            // string.
            this.groupId = string.Join(" ", this.wrappedInstance.SecurityGroups.Select(groupIdentifier => groupIdentifier.GroupId).ToArray());
            this.stateName = this.wrappedInstance.State.Name;
        }

        public string GroupId
        {
            get { return this.groupId; }
        }

        public string InstanceId
        {
            get { return this.wrappedInstance.InstanceId; }
        }

        public string InstanceType
        {
            get { return this.wrappedInstance.InstanceType; }
        }

        public string KeyName
        {
            get { return this.wrappedInstance.KeyName; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Falls back in order: the Name tag, then the public DNS name, then the private DNS name.
        /// A null or empty value counts as missing.
        /// </summary>
        public string NameOrDnsName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }
                if (!string.IsNullOrEmpty(this.PublicDnsName))
                {
                    return this.PublicDnsName;
                }
                return this.PrivateDnsName;
            }
        }

        public string Platform
        {
            get { return this.wrappedInstance.Platform; }
        }

        public string PrivateDnsName
        {
            get { return this.wrappedInstance.PrivateDnsName; }
        }

        public string PublicDnsName
        {
            get { return this.wrappedInstance.PublicDnsName; }
        }

        public string IpAddress
        {
            get { return this.wrappedInstance.PublicIpAddress; }
        }

        public string PrivateIpAddress
        {
            get { return this.wrappedInstance.PrivateIpAddress; }
        }

        public Amazon.EC2.Model.InstanceState State
        {
            get { return this.wrappedInstance.State; }
        }

        public string StateName
        {
            get { return this.stateName; }
        }

        public string Tags
        {
            get
            {
                var result = new StringBuilder();
                // Builds "key=value" pairs separated by ", ". For example, the tags Name=web and
                // env=prod give "Name=web, env=prod".
                this.wrappedInstance.Tags.ForEach(tag =>
                    {
                        if (result.Length > 0)
                        {
                            result.Append(", ");
                        }
                        result.AppendFormat("{0}={1}", tag.Key, tag.Value);
                    });
                return result.ToString();
            }
        }
    }
}
