using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    // What the program opens at start-up (Options.ReOpenLastDatasource holds the choice between the default data
    // source and the last one used). The data source options window lists the values in this order and keeps the
    // last one that matches, so Recover stays last.
    public enum DataSourceStartUpType
    {
        [Description("Open the default data source")]
        Default = 0,

        [Description("Choose the data source at start-up")]
        TrueAtStartup = 1,

        [Description("Reopen the last used data source")]
        Recover = 2,
    }
}
