using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Put on a connector: it opens entries of the given type descriptor, embedded in the main window or as an
    /// outside session, optionally only for one sub-mode of the type. Found by <see cref="TypeDescriptorRegistry"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ConnectorForConnectionTypeDescriptorAttribute : Attribute
    {
        /// <summary>
        /// A null descriptor type throws when reflection reads the attribute, not at compile time.
        /// </summary>
        public ConnectorForConnectionTypeDescriptorAttribute(Type descriptorType, bool embedded)
        {
            this.DescriptorType = descriptorType ?? throw new ArgumentNullException(nameof(descriptorType));
            this.Embedded = embedded;
        }

        public ConnectorForConnectionTypeDescriptorAttribute(Type descriptorType, int subMode, bool embedded)
            : this(descriptorType, embedded)
        {
            this.SubMode = subMode;
            // Needed because SubMode is 0 when unset, so 0 alone cannot tell sub-mode 0 from no
            // sub-mode.
            this.HasSubMode = true;
        }

        public Type DescriptorType { get; }

        public bool Embedded { get; }

        public bool HasSubMode { get; }

        /// <summary>The entry's <c>SubMode</c> this connector is for (a <c>SubModeType</c> constant), when <see cref="HasSubMode"/>.</summary>
        public int SubMode { get; }
    }
}
