using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Base of the parts of a data source (logs, security, attachments, ...): each one knows the data source it belongs to.
    /// </summary>
    public class SubDataSource
    {
        public BaseConnectionDataSource Parent { get; set; }

        /// <summary>Converts a Guid held as text into a value for a database parameter (DBNull when empty).</summary>
        public static object ToDBGuid(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || !Guid.TryParse(value, out Guid guid) || guid == Guid.Empty)
            {
                return DBNull.Value;
            }

            return guid;
        }

        public static object ToDBGuid(Guid value)
        {
            return value == Guid.Empty ? (object)DBNull.Value : value;
        }

        public static object ToDBValue(object value)
        {
            return value ?? DBNull.Value;
        }
    }
}
