using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Base of the per-protocol/tool settings held by a <see cref="Connection"/>.
    /// Gives every settings class a deep copy: nested settings, arrays and lists are copied too.
    /// </summary>
    public abstract class BaseEntrySettings : ICloneable
    {
        /// <summary>
        /// These reflection results are filled on first use of a type and shared by every instance.
        /// Each access locks the dictionary because Dictionary is not safe for concurrent writes.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> CopyablePropertiesCache = new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// The properties compared by IsDefault: public, readable and publicly writable, not
        /// indexed, and not marked XmlIgnore.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> StoredPropertiesCache = new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// One freshly built instance per type serves as the reference for IsDefault. A type
        /// without a public parameterless constructor is stored as null, so the lookup is not
        /// retried.
        /// </summary>
        private static readonly Dictionary<Type, BaseEntrySettings> DefaultInstances = new Dictionary<Type, BaseEntrySettings>();

        object ICloneable.Clone()
        {
            return DeepClone();
        }

        /// <summary>
        /// Returns a deep copy of these settings (same runtime type).
        /// </summary>
        public BaseEntrySettings DeepClone()
        {
            // MemberwiseClone already copies value types, strings and non-public fields. Only
            // public reference-typed properties are then replaced with copies.
            var copy = (BaseEntrySettings)MemberwiseClone();

            foreach (PropertyInfo property in GetCopyableProperties(GetType()))
            {
                object value = property.GetValue(this, null);
                // A null property is left as the memberwise copy has it, which is null.
                if (value != null)
                {
                    property.SetValue(copy, CopyValue(value), null);
                }
            }

            // This runs after every property is copied, so an override sees the finished copy.
            copy.OnCloned(this);
            return copy;
        }

        /// <summary>
        /// Called on the copy once its properties have been deep copied.
        /// </summary>
        protected virtual void OnCloned(BaseEntrySettings source)
        {
        }

        /// <summary>
        /// True when every stored value equals the one of new settings of the same type
        /// (the entry does not use these settings, so they need not be stored).
        /// </summary>
        public bool IsDefault()
        {
            Type type = GetType();
            BaseEntrySettings defaults = GetDefaultInstance(type);
            // A type that cannot be built with no arguments never counts as default.
            if (defaults == null)
            {
                return false;
            }

            foreach (PropertyInfo property in GetStoredProperties(type))
            {
                if (!IsSameAsDefault(property.GetValue(this, null), property.GetValue(defaults, null)))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsSameAsDefault(object value, object defaultValue)
        {
            // Strings are checked before nulls, so null and "" match. For example, null vs ""
            // gives true and "a" vs null gives false.
            if (value is string || defaultValue is string)
            {
                // an empty string and no string are the same stored value
                return string.IsNullOrEmpty(value as string) ? string.IsNullOrEmpty(defaultValue as string) : Equals(value, defaultValue);
            }

            if (value == null && defaultValue == null)
            {
                return true;
            }

            switch (value)
            {
                case null:
                    // A missing array matches a default that is an empty array.
                    return defaultValue is Array defaultArray ? defaultArray.Length == 0 : false;
                case Array array:
                    // An empty array matches a null or empty default. A non-empty array never
                    // counts as default, even if the default holds the same items.
                    return array.Length == 0 && (defaultValue == null || (defaultValue is Array defaultItems && defaultItems.Length == 0));
                case BaseEntrySettings settings:
                    // Nested settings are checked against their own type's defaults, not against
                    // defaultValue.
                    return settings.IsDefault();
                default:
                    return Equals(value, defaultValue);
            }
        }

        private static BaseEntrySettings GetDefaultInstance(Type type)
        {
            lock (DefaultInstances)
            {
                if (!DefaultInstances.TryGetValue(type, out BaseEntrySettings instance))
                {
                    ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                    // GetConstructor with Type.EmptyTypes finds only a public parameterless
                    // constructor.
                    instance = constructor == null ? null : (BaseEntrySettings)constructor.Invoke(null);
                    DefaultInstances[type] = instance;
                }

                return instance;
            }
        }

        private static PropertyInfo[] GetStoredProperties(Type type)
        {
            lock (StoredPropertiesCache)
            {
                if (!StoredPropertiesCache.TryGetValue(type, out PropertyInfo[] properties))
                {
                    var list = new List<PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // CanWrite is also true for a private setter. GetSetMethod() returns only
                        // a public one, so both checks are needed.
                        if (property.CanRead && property.CanWrite && property.GetSetMethod() != null
                            && property.GetIndexParameters().Length == 0
                            && !property.IsDefined(typeof(XmlIgnoreAttribute), true))
                        {
                            list.Add(property);
                        }
                    }

                    properties = list.ToArray();
                    StoredPropertiesCache[type] = properties;
                }

                return properties;
            }
        }

        /// <summary>
        /// Strings are returned as they are because they are immutable. Nested settings are
        /// deep-cloned. Anything neither cloneable nor an array is shared with the original.
        /// </summary>
        internal static object CopyValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case BaseEntrySettings settings:
                    return settings.DeepClone();
                case Array array:
                    // Array.Clone is shallow, so reference items are then copied one by one.
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        object item = arrayCopy.GetValue(i);
                        // Value-type items were already copied by Clone. Null items stay null.
                        if (item != null && !item.GetType().IsValueType)
                        {
                            arrayCopy.SetValue(CopyValue(item), i);
                        }
                    }

                    return arrayCopy;
                // Other cloneable objects are copied however their own Clone decides.
                case ICloneable cloneable:
                    return cloneable.Clone();
                default:
                    return value;
            }
        }

        private static PropertyInfo[] GetCopyableProperties(Type type)
        {
            lock (CopyablePropertiesCache)
            {
                if (!CopyablePropertiesCache.TryGetValue(type, out PropertyInfo[] properties))
                {
                    var list = new List<PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                        {
                            continue;
                        }

                        Type propertyType = property.PropertyType;
                        // MemberwiseClone has already copied value types and strings, so they need
                        // no deep copy.
                        if (propertyType.IsValueType || propertyType == typeof(string))
                        {
                            continue;
                        }

                        // A property without a public setter cannot be replaced, so the copy
                        // shares its value.
                        if (property.GetSetMethod() == null)
                        {
                            continue;
                        }

                        list.Add(property);
                    }

                    properties = list.ToArray();
                    CopyablePropertiesCache[type] = properties;
                }

                return properties;
            }
        }
    }
}
