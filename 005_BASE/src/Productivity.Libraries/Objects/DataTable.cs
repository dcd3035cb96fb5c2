namespace Core
{
    /// <summary>A small named table of rows keyed by column name (keyboard layouts, displays, hosts).</summary>
    public class DataTable
    {
        public DataTable()
            : this(string.Empty)
        {
        }

        public DataTable(string tableName)
        {
            this.TableName = tableName;
            this.Columns = new DataColumnCollection();
            this.Rows = new RowCollection(this);
        }

        public DataColumnCollection Columns { get; }

        public RowCollection Rows { get; }

        public string TableName { get; set; }
    }
}
