namespace Daldevel.RemoteDesktopManager.Business
{
    // What the root entry's settings pages (general, settings, user interface) edit in the data source's settings.
    public partial class DataSourceSettings
    {
        /// <summary>Whether entry descriptions may be rich text.</summary>
        public bool AllowRTF { get; set; } = true;

        /// <summary>Whether users may clear the password history of an entry.</summary>
        public bool AllowClearPasswordHistory { get; set; } = true;

        /// <summary>Whether a data entry may hold several kinds (multi-select of data entry types).</summary>
        public bool AllowDataEntryMultiSelect { get; set; }

        /// <summary>Whether entries show the information note of their "more information" page.</summary>
        public bool AllowInformationNote { get; set; } = true;

        /// <summary>Version of the data layout of the data source: the number of migrations applied.</summary>
        public int DataVersion { get; set; }

        /// <summary>Titles of the tree view's three custom field columns.</summary>
        public string TreeViewCustomField1ColumnLabel { get; set; } = string.Empty;

        /// <summary>
        /// Like column 1, an empty label by default, never null unless set so.
        /// </summary>
        public string TreeViewCustomField2ColumnLabel { get; set; } = string.Empty;

        /// <summary>
        /// The third column's label, with the same empty default.
        /// </summary>
        public string TreeViewCustomField3ColumnLabel { get; set; } = string.Empty;

        /// <summary>The data source's own credentials ($DATASOURCE_USERNAME$, ... variables).</summary>
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// The password part of the data source's own credentials. It starts empty, not null, so
        /// reading it needs no null check unless something stores null.
        /// </summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The domain of those credentials. It stays empty when the data source has none.
        /// </summary>
        public string Domain { get; set; } = string.Empty;
    }
}
