/*
 * Wraps EC2 SDK objects in classes whose read-only properties are mostly plain strings. The
 * instance wrapper computes its name, security group list and state name once in the constructor.
 * Its other properties read the wrapped SDK instance on every access. The permission wrapper
 * copies and formats its values into settable string properties when it is constructed. A
 * constants class holds the owner values for filtering EC2 images.
 */
using System;
using System.Text;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    /// <summary>
    /// The owner filter values for EC2 image queries: the caller's own account, the marketplace,
    /// the platform itself, or all owners.
    /// </summary>
    public class AwsConsts
    {
        public const string OwnerSelf = "self";
        public const string OwnerAwsMarketplace = "awsmarketplace";
        public const string OwnerAws = "aws";
        public const string OwnerAll = "all";
    }

    public class AwsInstance
    {
        private readonly string groupId;
        private readonly string name;
        private readonly string stateName;
        private readonly Instance wrappedInstance;

        public AwsInstance(Instance wrappedInstance)
        {
            // A null instance is rejected at once, so the constructor never reads from a null
            // object.
            if (wrappedInstance == null)
            {
                throw new ArgumentNullException();
            }

            this.wrappedInstance = wrappedInstance;

            // SingleOrDefault throws InvalidOperationException when more than one tag has the key
            // "Name"; with no such tag the name becomes an empty string.
            var nameTag = this.wrappedInstance.Tags.SingleOrDefault(tag => tag.Key == "Name");
            this.name = nameTag == null ? string.Empty : nameTag.Value;

            // Security group IDs are joined with single spaces, for example "sg-1 sg-2"; with no
            // groups the result is an empty string.
            this.groupId = string.Join(" ", this.wrappedInstance.SecurityGroups.Select(groupIdentifier => groupIdentifier.GroupId).ToArray());
            stateName = (string)this.wrappedInstance.State.Name;
        }

        public string GroupId { get { return this.groupId; } }

        public string InstanceId { get { return this.wrappedInstance.InstanceId; } }

        public string InstanceType { get { return (string)this.wrappedInstance.InstanceType; } }

        public string KeyName { get { return this.wrappedInstance.KeyName; } }

        public string Name { get { return this.name; } }

        /// <summary>
        /// Falls back in order: the Name tag, then the public DNS name, then the private DNS name.
        /// For example, an untagged instance with no public DNS name returns its private DNS name.
        /// </summary>
        public string NameOrDnsName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }
                else if (!string.IsNullOrEmpty(this.PublicDnsName))
                {
                    return this.PublicDnsName;
                }
                else
                {
                    return this.PrivateDnsName;
                }
            }
        }

        public string Platform { get { return (string)this.wrappedInstance.Platform; } }

        public string PrivateDnsName { get { return this.wrappedInstance.PrivateDnsName; } }

        public string PublicDnsName { get { return this.wrappedInstance.PublicDnsName; } }

        public string IpAddress { get { return this.wrappedInstance.PublicIpAddress; } }

        public string PrivateIpAddress { get { return this.wrappedInstance.PrivateIpAddress; } }

        public InstanceState State { get { return this.wrappedInstance.State; } }

        public string StateName { get { return this.stateName; } }

        /// <summary>
        /// Rebuilt on every read as comma-separated Key=Value pairs, for example "Name=web,
        /// Env=prod"; with no tags it returns an empty string.
        /// </summary>
        public string Tags
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();

                foreach (Tag tag in this.wrappedInstance.Tags)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(", ");
                    }

                    stringBuilder.AppendFormat("{0}={1}", tag.Key, tag.Value);
                }

                return stringBuilder.ToString();
            }
        }
    }

    public class AwsIpPermission
    {
        public AwsIpPermission(IpPermission permission)
        {
            this.IpProtocol = permission.IpProtocol;

            string allText = UIResources.lblAll;
            // A FromPort of -1 is shown as the localized "all" label; otherwise the range is
            // printed, for example "22 - 22" for SSH.
            this.Ports = permission.FromPort == -1 ? allText : string.Format("{0} - {1}", permission.FromPort, permission.ToPort);

            // A null IPv4 range list yields an empty string; otherwise the CIDR blocks are joined
            // with spaces.
            this.IpRanges = permission.Ipv4Ranges == null ? string.Empty : string.Join(" ", permission.Ipv4Ranges.Select(range => range.CidrIp).ToArray());
            // Each pair contributes its group ID, or its user ID when the group ID is null.
            this.UserIdGroupPairs = string.Join(" ", permission.UserIdGroupPairs.Select(pair => pair.GroupId ?? pair.UserId).ToArray());
        }

        public string IpProtocol { get; set; }

        public string IpRanges { get; set; }

        public string Ports { get; set; }

        public string UserIdGroupPairs { get; set; }
    }
}
