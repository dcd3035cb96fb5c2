using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Daldevel.Resources
{
    // A ResourceManager whose resources are the public static string properties of a class (MsgResources, UIResources...),
    // so that texts can be looked up by name at run time: UIResources.ResourceManager.GetString("lblName").
    public class PropertyResourceManager : ResourceManager
    {
        private readonly Type source;

        public PropertyResourceManager(Type source)
        {
            this.source = source;
        }

        public override string GetString(string name) => GetString(name, null);

        public override string GetString(string name, CultureInfo culture) => GetObject(name, culture) as string;

        public override object GetObject(string name) => GetObject(name, null);

        public override object GetObject(string name, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var flags = BindingFlags.Public | BindingFlags.Static | (IgnoreCase ? BindingFlags.IgnoreCase : BindingFlags.Default);
            PropertyInfo property = source.GetProperty(name, flags);
            return property != null && property.PropertyType == typeof(string) ? property.GetValue(null, null) : null;
        }
    }
}
