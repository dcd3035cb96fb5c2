namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class LogConnectionCheckedOutInfo
    {
        /// <summary>The comment typed when checking the entry out; the log keeps it as the line's comment.</summary>
        public string Prompt
        {
            // This is an alias of Comment with no storage of its own: setting either one changes
            // both.
            get => Comment;
            set => Comment = value;
        }
    }

    public partial class LogConnectionExportedInfo
    {
        /// <summary>
        /// The format is kept under its enum member name, as given by format.ToString().
        /// </summary>
        public LogConnectionExportedInfo(Connection connection, string dataSourceID, string repositoryID, LogConnectionExportedFormat format)
            : this(connection, dataSourceID, repositoryID, format.ToString())
        {
        }
    }
}
