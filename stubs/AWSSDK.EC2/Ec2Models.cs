// Stands in for the EC2 model classes of AWSSDK.EC2 (Amazon.EC2.Model): NuGet here serves AWSSDK.EC2 only in
// version 4, which needs AWSSDK.Core 4, while the program's S3 code is written against AWSSDK.S3/AWSSDK.Core 3.7
// (S3Region.US, ...). Only the data the program reads of an instance and of a security-group rule; no EC2 call.
using System.Collections.Generic;

namespace Amazon.EC2
{
}

namespace Amazon.EC2.Model
{
    public class Tag
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class GroupIdentifier
    {
        public string GroupId { get; set; }

        public string GroupName { get; set; }
    }

    public class InstanceState
    {
        public int Code { get; set; }

        /// <summary>pending, running, shutting-down, terminated, stopping or stopped.</summary>
        public string Name { get; set; }
    }

    public class Instance
    {
        public string InstanceId { get; set; }

        public string InstanceType { get; set; }

        public string KeyName { get; set; }

        public string Platform { get; set; }

        public string PrivateDnsName { get; set; }

        public string PrivateIpAddress { get; set; }

        public string PublicDnsName { get; set; }

        public string PublicIpAddress { get; set; }

        public List<GroupIdentifier> SecurityGroups { get; set; } = new List<GroupIdentifier>();

        public InstanceState State { get; set; } = new InstanceState();

        public List<Tag> Tags { get; set; } = new List<Tag>();
    }

    public class IpRange
    {
        public string CidrIp { get; set; }

        public string Description { get; set; }
    }

    public class UserIdGroupPair
    {
        public string GroupId { get; set; }

        public string UserId { get; set; }

        public override string ToString() => string.IsNullOrEmpty(this.UserId) ? this.GroupId : this.UserId + "/" + this.GroupId;
    }

    /// <summary>A rule of a security group: protocol, port range (-1 for all) and the sources it lets in.</summary>
    public class IpPermission
    {
        public int FromPort { get; set; }

        public string IpProtocol { get; set; }

        public List<IpRange> Ipv4Ranges { get; set; } = new List<IpRange>();

        public int ToPort { get; set; }

        public List<UserIdGroupPair> UserIdGroupPairs { get; set; } = new List<UserIdGroupPair>();
    }
}
