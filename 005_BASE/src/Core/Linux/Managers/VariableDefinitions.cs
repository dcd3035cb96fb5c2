using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A variable ($NAME$) and how its value is found for an entry.</summary>
    public class VariableDefinition
    {
        public VariableDefinition(string name, string groupName, string description, VariableMode[] supportedModes, VariableManager.ProcessVariableAction action, bool visible, bool supportAddhoc, bool supportGlobal)
        {
            Name = name;
            GroupName = groupName;
            Description = description;
            SupportedModes = supportedModes ?? new VariableMode[0];
            Action = action;
            Visible = visible;
            SupportAddhoc = supportAddhoc;
            SupportGlobal = supportGlobal;
        }

        public VariableManager.ProcessVariableAction Action { get; }

        public string Description { get; }

        public string GroupName { get; }

        /// <summary>The name without the dollar signs (e.g. HOST).</summary>
        public string Name { get; }

        public bool SupportAddhoc { get; }

        /// <summary>The variable names the entry itself ($NAME$).</summary>
        public bool SupportDefault => IsSupportedMode(VariableMode.Default) || IsSupportedMode(VariableMode.OnlyCurrent);

        public bool SupportGlobal { get; }

        public VariableMode[] SupportedModes { get; }

        public bool Visible { get; }

        public string GetFormatedName(VariableMode mode)
        {
            return GetVariableName(mode);
        }

        /// <summary>The text of the variable: $NAME$, or $PARENT_NAME$ for the parent folder's value.</summary>
        public string GetVariableName(VariableMode mode)
        {
            string name = (Name ?? string.Empty).Trim('$');
            return mode == VariableMode.OnlyParent ? "$PARENT_" + name + "$" : "$" + name + "$";
        }

        public bool IsSupportedMode(VariableMode mode)
        {
            if (mode == VariableMode.OnlyCurrent && SupportedModes.Contains(VariableMode.Default))
            {
                return true;
            }

            return SupportedModes.Contains(mode);
        }

        public override string ToString()
        {
            return GetVariableName(VariableMode.OnlyCurrent);
        }
    }

    /// <summary>A Windows environment variable (%NAME%) and an example of its value.</summary>
    public class EnvironmentVariableDefinition
    {
        public EnvironmentVariableDefinition(string name, string example)
        {
            Name = name;
            Example = example;
        }

        public string Example { get; }

        public string Name { get; }
    }

    /// <summary>An environment variable of the running process (%NAME%) with its value.</summary>
    public class UnixEnvironmentVariableDefinition
    {
        public UnixEnvironmentVariableDefinition(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
