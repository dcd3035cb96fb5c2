/*
 * Builds the contact descriptors from the registry on first use and keeps them in a static field.
 * Each read of Descriptors hands out a fresh copy of that array. Find returns the first
 * descriptor, in registry order, whose IsOfType accepts the kind and sub-kind, or null when none
 * does.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The kinds of contact (every <see cref="ContactTypeDescriptor"/> class of the program).</summary>
    public static class ContactTypeManager
    {
        private static ContactTypeDescriptor[] descriptors;

        public static ContactTypeDescriptor[] Descriptors
        {
            get
            {
                if (descriptors == null)
                {
                    descriptors = TypeDescriptorRegistry.CreateDescriptors<ContactTypeDescriptor>();
                }

                // Copying keeps callers from reordering or replacing entries of the cached array.
                return descriptors.ToArray();
            }
        }

        public static ContactTypeDescriptor Find(ContactConnectionType connectionType, string connectionSubType)
        {
            return Descriptors.FirstOrDefault(d => d.IsOfType(connectionType, connectionSubType));
        }
    }
}
