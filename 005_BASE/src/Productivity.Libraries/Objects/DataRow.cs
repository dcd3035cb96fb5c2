/*
 * Models a small table: a DataColumnCollection defines column names and types, a RowCollection
 * tied to a table builds rows from positional values, and each DataRow is a dictionary from column
 * name to value. Rows resolve numeric indexes and enumeration order through their RowCollection's
 * columns at the time of access, so column changes made after rows exist change how those rows are
 * read.
 */
using System.Collections;
using System.Collections.Generic;

namespace Core
{
    public class DataColumn
    {
        /// <summary>
        /// Chains to an empty name with type string.
        /// </summary>
        public DataColumn()
            : this(string.Empty)
        {
        }

        public DataColumn(string columnName)
            : this(columnName, typeof(string))
        {
        }

        public DataColumn(string columnName, System.Type dataType)
        {
            ColumnName = columnName;
            DataType = dataType;
        }

        public string ColumnName { get; private set; }

        public System.Type DataType { get; private set; }
    }

    public class DataColumnCollection : List<DataColumn>
    {
        public DataColumnCollection()
        {
        }

        public void Add(string columnName)
        {
            Add(columnName, typeof(string));
        }

        public void Add(string columnName, System.Type dataType)
        {
            base.Add(new DataColumn(columnName, dataType));
        }
    }

    public class DataRow : Dictionary<string, object>, IEnumerable
    {
        private readonly RowCollection rowCollection;

        public DataRow(RowCollection rowCollection)
        {
            this.rowCollection = rowCollection;
        }

        /// <summary>
        /// Maps a position to a name through the current column order; with columns Id and Name,
        /// row[1] returns row["Name"]. An out-of-range index or a column with no stored value
        /// throws.
        /// </summary>
        public object this[int index]
        {
            get
            {
                var columnName = rowCollection.Columns[index].ColumnName;
                return this[columnName];
            }
        }

        /// <summary>
        /// Because this is an explicit IEnumerable implementation, only non-generic enumeration
        /// yields values in column order; a foreach on a DataRow variable still uses the
        /// Dictionary's key/value enumerator.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var dataColumn in rowCollection.Columns)
            {
                yield return this[dataColumn.ColumnName];
            }
        }
    }

    public class RowCollection : List<DataRow>
    {
        private readonly DataTable table;

        internal RowCollection(DataTable table)
        {
            this.table = table;
        }

        public DataColumnCollection Columns
        {
            get
            {
                return table.Columns;
            }
        }

        /// <summary>
        /// Hides List.Add so rows cannot be added directly through a RowCollection reference; a
        /// call through a List&lt;DataRow&gt; reference still reaches the base method.
        /// </summary>
        public new void Add(DataRow item)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Assigns values by position to the table's columns; with columns Id and Name, Add(1, "x")
        /// stores Id=1 and Name="x". Fewer values than columns throws, extra values are ignored,
        /// and values are not checked against the column's DataType.
        /// </summary>
        public void Add(params object[] values)
        {
            var row = new DataRow(this);

            for (int i = 0; i < table.Columns.Count; i++)
            {
                row[table.Columns[i].ColumnName] = values[i];
            }

            base.Add(row);
        }
    }
}
