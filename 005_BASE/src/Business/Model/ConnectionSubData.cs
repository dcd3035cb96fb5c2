using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an entry holds that its XML form does not (the [XmlIgnore] values: data source, parent, embedded data,
    /// images, runtime flags). Taken before an entry goes through XML (to replace variables in it, for example) and
    /// put back on the entry read from that XML, so that the copy keeps them.
    /// </summary>
    public class ConnectionSubData
    {
        private static PropertyInfo[] properties;
        private readonly List<KeyValuePair<PropertyInfo, object>> values = new List<KeyValuePair<PropertyInfo, object>>();

        public ConnectionSubData(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            foreach (var property in GetProperties())
            {
                try
                {
                    this.values.Add(new KeyValuePair<PropertyInfo, object>(property, property.GetValue(connection, null)));
                }
                catch (TargetInvocationException)
                {
                    // A value that cannot be read in the entry's current state is left to its default on the copy.
                }
            }
        }

        /// <summary>Puts the values taken back on <paramref name="connection"/>.</summary>
        public void Restore(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            foreach (var pair in this.values)
            {
                try
                {
                    pair.Key.SetValue(connection, pair.Value, null);
                }
                catch (TargetInvocationException)
                {
                    // A value the copy refuses (e.g. checked against its other values) keeps the copy's own.
                }
            }
        }

        private static PropertyInfo[] GetProperties()
        {
            if (properties == null)
            {
                properties = typeof(Connection)
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                        && p.GetSetMethod() != null && p.IsDefined(typeof(XmlIgnoreAttribute), true)
                        && p.Name != nameof(Connection.HostFull)) // made of the host (or URL) and port, which the XML holds
                    .ToArray();
            }

            return properties;
        }
    }
}
