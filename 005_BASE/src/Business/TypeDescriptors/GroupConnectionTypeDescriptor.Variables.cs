using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract partial class GroupConnectionTypeDescriptor
    {
        /// <summary>
        /// The prefix of the variables that read this kind of folder above an entry ($COMPUTER_HOST$ reads the host
        /// of the workstation or server folder holding it); null for the kinds that have none.
        /// </summary>
        public virtual string VariablePrefix
        {
            get
            {
                switch (this.ConnectionType)
                {
                    // Workstation and Server share one prefix and mode, so a variable cannot tell
                    // the two folder kinds apart.
                    case GroupConnectionType.Workstation:
                    case GroupConnectionType.Server:
                        return "COMPUTER";
                    case GroupConnectionType.Domain:
                        return "DOMAIN";
                    case GroupConnectionType.Software:
                        return "SOFTWARE";
                    // Any other folder kind has no prefix; GetVariableName then builds "$_NAME$".
                    default:
                        return null;
                }
            }
        }

        /// <summary>The mode in which the variables of this kind of folder are resolved.</summary>
        public virtual VariableMode VariableMode
        {
            get
            {
                switch (this.ConnectionType)
                {
                    case GroupConnectionType.Workstation:
                    case GroupConnectionType.Server:
                        return VariableMode.Computer;
                    case GroupConnectionType.Domain:
                        return VariableMode.Domain;
                    case GroupConnectionType.Software:
                        return VariableMode.Software;
                    default:
                        return VariableMode.None;
                }
            }
        }

        /// <summary>The folder of this kind nearest above the entry (the entry itself when it is one); null when none.</summary>
        public Connection FindVariableContext(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Reversed so the search meets the end of the inherited list first; only Group entries
            // whose folder kind equals this descriptor's count.
            return GroupConnectionTypeManager.GetInheritedGroups(connection, true)
                .Reverse()
                .FirstOrDefault(c => c != null && c.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.Group && c.GroupDetails?.GroupType == this.ConnectionType);
        }

        /// <summary>The text of the variable for this kind of folder: $PREFIX_NAME$.</summary>
        public string GetVariableName(string name)
        {
            // Outer $ signs of the name are trimmed before wrapping: "$HOST$" and "HOST" both give
            // "$COMPUTER_HOST$", and null gives "$COMPUTER_$".
            return "$" + this.VariablePrefix + "_" + (name ?? string.Empty).Trim('$') + "$";
        }

        public bool IsVariableSupported(VariableDefinition definition)
        {
            // A null definition, or a kind with no mode, is never supported, whatever the
            // definition allows.
            return definition != null && this.VariableMode != VariableMode.None && definition.IsSupportedMode(this.VariableMode);
        }
    }
}
