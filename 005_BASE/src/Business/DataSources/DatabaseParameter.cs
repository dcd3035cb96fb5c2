/*
 * Carries a parameter's name and value as a plain IDbDataParameter with settable properties and no
 * tie to any engine, so the handbook storage can build parameters without knowing which database
 * runs them.
 */
using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>A parameter independent of the database engine, copied into the engine's command when it runs.</summary>
    public class DatabaseParameter : IDbDataParameter
    {
        public DatabaseParameter(string name, object value)
        {
            ParameterName = name;
            // A null value becomes DBNull.Value, so the statement receives SQL NULL.
            Value = value ?? DBNull.Value;
            // Byte arrays are marked Binary; every other value is left as Object.
            DbType = value is byte[] ? DbType.Binary : DbType.Object;
            Direction = ParameterDirection.Input;
        }

        public DbType DbType { get; set; }

        public ParameterDirection Direction { get; set; }

        /// <summary>
        /// Always reports that the parameter accepts nulls.
        /// </summary>
        public bool IsNullable => true;

        public string ParameterName { get; set; }

        public string SourceColumn { get; set; }

        public DataRowVersion SourceVersion { get; set; }

        public object Value { get; set; }

        public byte Precision { get; set; }

        public byte Scale { get; set; }

        public int Size { get; set; }
    }
}
