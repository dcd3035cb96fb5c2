namespace Daldevel.RemoteDesktopManager.Business
{
    // Which variables the variable picker lists.
    public class SelectVariableParameter
    {
        public SelectVariableParameter(bool includeEntryVariables)
        {
            this.IncludeEntryVariables = includeEntryVariables;
        }

        public bool IncludeEntryVariables { get; }

        public bool IncludeEnvironment { get; set; }

        public bool IncludeGlobal { get; set; }
    }
}
