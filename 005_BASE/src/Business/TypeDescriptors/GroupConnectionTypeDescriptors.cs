// The kinds of folders; GroupConnectionTypeManager lists them, GroupFolder is the default.
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Folder of kind "Folder".</summary>
    public class GroupFolderConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Uses the plain Group icon name rather than a Group-prefixed one. Its TypeID and NameID
        /// are both "GroupFolder".
        /// </summary>
        public GroupFolderConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Folder, GroupConnectionType.Folder, SvgNames.Group)
        {
        }
    }

    /// <summary>Folder of kind "Workstation".</summary>
    public class GroupWorkstationConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Workstation with no sub-type, so TypeID and NameID are "GroupWorkstation", and
        /// credentials are supported as for every folder kind.
        /// </summary>
        public GroupWorkstationConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Workstation, GroupConnectionType.Workstation, SvgNames.GroupWorkstation)
        {
        }
    }

    /// <summary>Folder of kind "Server".</summary>
    public class GroupServerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// IsOfType(GroupConnectionType.Server, null) or ("", "") matches this descriptor, and its
        /// ids are "GroupServer".
        /// </summary>
        public GroupServerConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Server, GroupConnectionType.Server, SvgNames.GroupServer)
        {
        }
    }

    /// <summary>Folder of kind "Site".</summary>
    public class GroupSiteConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Site folders take the GroupSite icon. Their ids are "GroupSite".
        /// </summary>
        public GroupSiteConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Site, GroupConnectionType.Site, SvgNames.GroupSite)
        {
        }
    }

    /// <summary>Folder of kind "Device".</summary>
    public class GroupDeviceConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Device type value gives ids "GroupDevice". It adds no flags beyond those of the
        /// group base.
        /// </summary>
        public GroupDeviceConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Device, GroupConnectionType.Device, SvgNames.GroupDevice)
        {
        }
    }

    /// <summary>Folder of kind "Printer".</summary>
    public class GroupPrinterConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Printer type value gives ids "GroupPrinter". Like its siblings, it relies on the
        /// base for palette and credentials.
        /// </summary>
        public GroupPrinterConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Printer, GroupConnectionType.Printer, SvgNames.GroupPrinter)
        {
        }
    }

    /// <summary>Folder of kind "Customer".</summary>
    public class GroupCustomerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Customer folders carry the localized Customer name, which also decides their place when
        /// descriptors are sorted by name.
        /// </summary>
        public GroupCustomerConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Customer, GroupConnectionType.Customer, SvgNames.GroupCustomer)
        {
        }
    }

    /// <summary>Folder of kind "Company".</summary>
    public class GroupCompanyConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Company type value gives ids "GroupCompany"; the icon is GroupCompany.
        /// </summary>
        public GroupCompanyConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Company, GroupConnectionType.Company, SvgNames.GroupCompany)
        {
        }
    }

    /// <summary>Folder of kind "Database".</summary>
    public class GroupDatabaseConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Database type value gives ids "GroupDatabase". A non-empty sub-type passed to
        /// IsOfType would not match it.
        /// </summary>
        public GroupDatabaseConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Database, GroupConnectionType.Database, SvgNames.GroupDatabase)
        {
        }
    }

    /// <summary>Folder of kind "Identity".</summary>
    public class GroupIdentityConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// Identity folders use the enum value Identity, so their ids are "GroupIdentity".
        /// </summary>
        public GroupIdentityConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Identity, GroupConnectionType.Identity, SvgNames.GroupIdentity)
        {
        }
    }

    /// <summary>Folder of kind "Domain".</summary>
    public class GroupDomainConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Domain type value gives ids "GroupDomain" and the GroupDomain icon.
        /// </summary>
        public GroupDomainConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Domain, GroupConnectionType.Domain, SvgNames.GroupDomain)
        {
        }
    }

    /// <summary>Folder of kind "Software".</summary>
    public class GroupSoftwareConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The Software type value here is GroupConnectionType.Software, so its ids are
        /// "GroupSoftware", distinct from the data-entry kind's "DataEntrySoftware".
        /// </summary>
        public GroupSoftwareConnectionTypeDescriptor()
            : base(BusinessResources.GroupConnectionType_Software, GroupConnectionType.Software, SvgNames.GroupSoftware)
        {
        }
    }
}
