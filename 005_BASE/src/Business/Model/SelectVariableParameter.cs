namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Which kinds of variables the variable picker (Kernel.UIService.SelectVariable) offers.</summary>
    public class SelectVariableParameter
    {
        public SelectVariableParameter(bool includeEntryVariables)
        {
            this.IncludeEntryVariables = includeEntryVariables;
        }

        /// <summary>Variables of the entry being edited ($HOST$, $USERNAME$, ...).</summary>
        public bool IncludeEntryVariables { get; set; }

        /// <summary>Environment variables of the machine (%NAME%).</summary>
        public bool IncludeEnvironment { get; set; }

        /// <summary>Variables of the application and the data source ($DATASOURCE_NAME$, ...).</summary>
        public bool IncludeGlobal { get; set; }
    }
}
