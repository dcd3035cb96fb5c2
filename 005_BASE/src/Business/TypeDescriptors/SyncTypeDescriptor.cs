using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A kind of synchronizer: an entry that imports entries from an outside source (EC2, Active Directory, ...).</summary>
    public abstract class SyncTypeDescriptor : EntryTypeDescriptor<SyncConnectionType>
    {
        protected SyncTypeDescriptor(string name, SyncConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
        }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Synchronizer;

        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        public override bool SupportCredentials => true;

        public override string TypeID => SyncTypeManager.GetTypeID(this.ConnectionType, this.SubType);

        /// <summary>Reads the outside source of <paramref name="connection"/> and records the entries to add, update or remove in <paramref name="result"/>.</summary>
        public abstract void Sync(SyncConnectionResult result, Connection connection);
    }
}
