namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A variant of a session type offered as its own template in the new-entry window (for instance FTP opened
    /// with FileZilla). Applying it sets the variant's settings on a new entry.
    /// </summary>
    public class ConnectionSubTemplateDescriptor
    {
        public ConnectionSubTemplateDescriptor(string subTemplateId, string name, bool isDeprecated)
        {
            this.SubTemplateId = subTemplateId;
            this.Name = name;
            this.IsDeprecated = isDeprecated;
        }

        public bool IsDeprecated { get; }

        public string Name { get; }

        public string SubTemplateId { get; }

        /// <summary>Sets the variant's settings on a new entry; the base variant keeps the type's defaults.</summary>
        public virtual void Apply(Connection connection)
        {
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
