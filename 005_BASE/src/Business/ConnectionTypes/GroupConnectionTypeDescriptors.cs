using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Folder kind "Folder".</summary>
    public class GroupFolderConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupFolderConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Folder, GroupConnectionType.Folder, SvgNames.GroupFolder)
        {
            this.IsGeneral = true;
        }
    }

    /// <summary>Folder kind "Workstation".</summary>
    public class GroupWorkstationConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupWorkstationConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Workstation, GroupConnectionType.Workstation, SvgNames.GroupWorkstation)
        {
        }
    }

    /// <summary>Folder kind "Server".</summary>
    public class GroupServerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupServerConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Server, GroupConnectionType.Server, SvgNames.GroupServer)
        {
        }
    }

    /// <summary>Folder kind "Site".</summary>
    public class GroupSiteConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupSiteConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Site, GroupConnectionType.Site, SvgNames.GroupSite)
        {
        }
    }

    /// <summary>Folder kind "Device".</summary>
    public class GroupDeviceConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDeviceConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Device, GroupConnectionType.Device, SvgNames.GroupDevice)
        {
        }
    }

    /// <summary>Folder kind "Printer".</summary>
    public class GroupPrinterConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupPrinterConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Printer, GroupConnectionType.Printer, SvgNames.GroupPrinter)
        {
        }
    }

    /// <summary>Folder kind "Customer".</summary>
    public class GroupCustomerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupCustomerConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Customer, GroupConnectionType.Customer, SvgNames.GroupCustomer)
        {
        }
    }

    /// <summary>Folder kind "Company".</summary>
    public class GroupCompanyConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupCompanyConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Company, GroupConnectionType.Company, SvgNames.GroupCompany)
        {
        }
    }

    /// <summary>Folder kind "Database".</summary>
    public class GroupDatabaseConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDatabaseConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Database, GroupConnectionType.Database, SvgNames.GroupDatabase)
        {
        }
    }

    /// <summary>Folder kind "Identity".</summary>
    public class GroupIdentityConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupIdentityConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Identity, GroupConnectionType.Identity, SvgNames.GroupIdentity)
        {
        }
    }

    /// <summary>Folder kind "Domain".</summary>
    public class GroupDomainConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDomainConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Domain, GroupConnectionType.Domain, SvgNames.GroupDomain)
        {
        }
    }

    /// <summary>Folder kind "Software".</summary>
    public class GroupSoftwareConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupSoftwareConnectionTypeDescriptor()
            : base(BusinessResources.GroupType_Software, GroupConnectionType.Software, SvgNames.GroupSoftware)
        {
        }
    }
}
