using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Core
{
    /// <summary>Creates the connector that opens entries of a type descriptor.</summary>
    public interface IConnectorFactory : Daldevel.RemoteDesktopManager.Services.IService
    {
        /// <summary>
        /// A new connector for the descriptor, embedded or not, for the given sub-mode (a <c>SubModeType</c>
        /// constant) when there is one; null when the program has no connector for it.
        /// </summary>
        BaseConnector ConnectorForConnectionTypeDescriptor(IConnectionTypeDescriptor descriptor, bool embedded = false, int? subMode = null);

        /// <summary>A new connector for a session type of an add-on; null when nothing in the program opens it.</summary>
        BaseConnector ConnectorForAddOnConnectionTypeDescriptor(AddOnConnectionTypeDescriptor descriptor, bool embedded, int? subMode);
    }

    /// <summary>
    /// Finds the connector class by its <see cref="ConnectorForConnectionTypeDescriptorAttribute"/> and makes an
    /// instance of it.
    /// </summary>
    public class ConnectorFactory : IConnectorFactory
    {
        public string ServiceName => "ConnectorFactory";

        public BaseConnector ConnectorForConnectionTypeDescriptor(IConnectionTypeDescriptor descriptor, bool embedded = false, int? subMode = null)
        {
            // A null descriptor gives null rather than an exception, just like a type with no
            // connector.
            if (descriptor == null)
            {
                return null;
            }

            var type = TypeDescriptorRegistry.FindConnectorType(descriptor.GetType(), embedded, subMode);
            // A registered class that is not a BaseConnector is treated as missing, so the cast
            // below cannot fail.
            if (type == null || !typeof(BaseConnector).IsAssignableFrom(type))
            {
                return null;
            }

            // Needs a public parameterless constructor; each call returns a new connector.
            return (BaseConnector)Activator.CreateInstance(type);
        }

        public BaseConnector ConnectorForAddOnConnectionTypeDescriptor(AddOnConnectionTypeDescriptor descriptor, bool embedded, int? subMode)
        {
            // The add-on must declare the asked mode (embedded or external); otherwise no
            // connector is looked up at all.
            if (descriptor == null || (embedded ? !descriptor.SupportEmbedded : !descriptor.SupportExternal))
            {
                return null;
            }

            return this.ConnectorForConnectionTypeDescriptor(descriptor, embedded, subMode);
        }
    }
}
