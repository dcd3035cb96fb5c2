/*
 * Base of the folder kinds. It fixes the Group image palette, builds NameID through
 * NameIDManager's group overload and prefixes TypeID with "Group". For example,
 * GroupConnectionType.Server with no sub-type gives "GroupServer" for both ids.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A kind of folder (folder, server, site, customer, ...).</summary>
    public abstract partial class GroupConnectionTypeDescriptor : EntryTypeDescriptor<GroupConnectionType>
    {
        protected GroupConnectionTypeDescriptor(string name, GroupConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
        }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Group;

        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        /// <summary>
        /// Every folder kind supports credentials, overriding the false default of
        /// EntryTypeDescriptor.
        /// </summary>
        public override bool SupportCredentials => true;

        public override string TypeID => "Group" + base.TypeID;

        public static GroupConnectionType ToGroupConnectionType(object connectionTypeValue)
        {
            // Null or any value that is not a boxed GroupConnectionType falls back to the enum's
            // default (zero) value.
            return connectionTypeValue is GroupConnectionType type ? type : default(GroupConnectionType);
        }
    }
}
