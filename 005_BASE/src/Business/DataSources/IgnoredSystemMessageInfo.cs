using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A data source's system message the user chose not to see again: the database id and the message's hash
    /// (a new message shows again). Kept in the options.
    /// </summary>
    [Serializable]
    public class IgnoredSystemMessageInfo
    {
        public IgnoredSystemMessageInfo()
        {
        }

        public IgnoredSystemMessageInfo(string dbID)
        {
            DBID = dbID;
        }

        public string DBID { get; set; }

        public string Message { get; set; }
    }
}
