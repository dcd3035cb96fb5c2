using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of document entry (PDF, text, HTML, image, ...): the file extensions it takes and the connector that
    /// shows it (embedded viewer or outside program).
    /// </summary>
    public abstract class DocumentTypeDescriptor : EntryTypeDescriptor<DocumentConnectionType>
    {
        protected DocumentTypeDescriptor(string name, DocumentConnectionType connectionType, string svgName, params string[] extensions)
            : base(name, connectionType, svgName)
        {
            this.Extensions = extensions ?? new string[0];
            this.SupportEmbedded = true;
            this.SupportExternal = true;
        }

        /// <summary>The file extensions of the kind, without the dot, the first being the default.</summary>
        public string[] Extensions { get; }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Document;

        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        public bool SupportEmbedded { get; protected set; }

        public bool SupportExternal { get; protected set; }

        public override string TypeID => "Document" + base.TypeID;

        /// <summary>The connector that shows the document: embedded when the entry opens embedded and the kind allows it.</summary>
        public virtual BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode)
        {
            bool embedded = this.SupportEmbedded && openConnectionMode != OpenConnectionMode.External
                && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded || !this.SupportExternal);
            return ServiceContainer.Resolve<Core.IConnectorFactory>()?.ConnectorForConnectionTypeDescriptor(this, embedded);
        }

        /// <summary>Whether the file name has one of the kind's extensions.</summary>
        public bool IsOfExtension(string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            foreach (var candidate in this.Extensions)
            {
                if (string.Equals(candidate, extension, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
