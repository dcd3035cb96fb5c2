using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A kind of contact entry.</summary>
    public abstract class ContactTypeDescriptor : EntryTypeDescriptor<ContactConnectionType>
    {
        protected ContactTypeDescriptor(string name, ContactConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
        }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Contact;

        /// <summary>
        /// Built from base.TypeID, not base.NameID, so it matches TypeID below: base ID "Person"
        /// gives "ContactPerson".
        /// </summary>
        public override string NameID => "Contact" + base.TypeID;

        public override string TypeID => "Contact" + base.TypeID;
    }
}
