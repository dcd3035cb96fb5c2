using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The kinds of data entry (every <see cref="DataEntryConnectionTypeDescriptor"/> class of the program).</summary>
    public static class DataEntryConnectionTypeManager
    {
        private static DataEntryConnectionTypeDescriptor[] descriptors;

        public static DataEntryConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                if (descriptors == null)
                {
                    descriptors = TypeDescriptorRegistry.CreateDescriptors<DataEntryConnectionTypeDescriptor>();
                }

                return descriptors.ToArray();
            }
        }

        /// <summary>The descriptor of the kind and sub-kind; the kind's plain descriptor when the sub-kind has none.</summary>
        public static DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType connectionType, string connectionSubType)
        {
            var all = Descriptors;
            return all.FirstOrDefault(d => d.IsOfType(connectionType, connectionSubType))
                ?? all.FirstOrDefault(d => d.IsOfType(connectionType, string.Empty));
        }

        public static string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            var descriptor = Find(connectionType, connectionSubType);
            if (descriptor != null)
            {
                return descriptor.TypeID;
            }

            return "DataEntry" + connectionType + (connectionSubType ?? string.Empty);
        }

        /// <summary>Records in the entry's log that the user looked at its password (or one-time code), with the comment asked before.</summary>
        public static void TouchViewPassword(Connection connection, OpenSessionComment openSessionComment)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.ConnectionLogMessage_PasswordViewed, openSessionComment, ConnectionLogMessage.EntryAccessed);
        }
    }
}
