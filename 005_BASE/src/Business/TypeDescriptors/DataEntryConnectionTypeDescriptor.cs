using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A kind of data entry (bank, credit card, passport, secure note, web, wifi, ...).</summary>
    public abstract class DataEntryConnectionTypeDescriptor : EntryTypeDescriptor<DataEntryConnectionType>
    {
        protected DataEntryConnectionTypeDescriptor(string name, DataEntryConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
        }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.DataEntry;

        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        /// <summary>Whether the entry opens outside the program (e.g. a web entry in the browser).</summary>
        public bool SupportExternal { get; protected set; }

        public override string TypeID => "DataEntry" + base.TypeID;

        public static DataEntryConnectionType ToDataEntryConnectionType(object connectionTypeValue)
        {
            return connectionTypeValue is DataEntryConnectionType type ? type : default(DataEntryConnectionType);
        }
    }
}
