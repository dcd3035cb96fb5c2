using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class VariableManager
    {
        /// <summary>The value with the entry's variables replaced; the prompt mode says when values may be asked (none are asked here).</summary>
        public static string ReplaceVariables(string value, Connection connection, PromptMode promptMode, bool resolvePassword)
        {
            // The count argument is 0 whatever promptMode holds, as the summary says.
            return ReplaceVariables(value, connection, 0, resolvePassword);
        }
    }
}
