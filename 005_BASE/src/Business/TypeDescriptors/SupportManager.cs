using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which entry types this edition handles: a type is supported when the program has a connector that opens it (or its own
    /// connector descriptor) or a settings view that edits it (VPN types through their openers); deprecated types stay supported for existing
    /// entries but are not offered for new ones.
    /// </summary>
    public static class SupportManager
    {
        public static bool IsAddSupport(IConnectionTypeDescriptor descriptor)
        {
            // A null descriptor fails IsSupported first, so IsDeprecated is never read on null.
            return IsSupported(descriptor) && !descriptor.IsDeprecated;
        }

        public static bool IsSubTypeSupported(string subType)
        {
            // A null or empty sub-type always counts as supported; otherwise any descriptor with
            // that sub-type, ignoring case, matches.
            return string.IsNullOrEmpty(subType)
                || ConnectionTypeManager.Descriptors.Any(d => string.Equals(d.SubType, subType, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsSupported(IConnectionTypeDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return false;
            }

            // VPN types count as supported before any connector or editor lookup.
            if (descriptor is VPNTypeDescriptors.VPNTypeDescriptor)
            {
                return true;
            }

            var type = descriptor.GetType();
            // Either a registered connector or a registered editor is enough; both need not exist.
            if (TypeDescriptorRegistry.HasConnector(type) || TypeDescriptorRegistry.FindEditorType(type) != null)
            {
                return true;
            }

            // A session type whose own connector descriptor opens it another way (add-on, outside program, ...).
            return descriptor is ConnectionTypeDescriptor session
                && ConnectionTypeManager.FindConnector(session.ConnectionType, session.SubType) is object connector
                && connector.GetType() != typeof(ConnectionConnectorDescriptor);
        }
    }
}
