/*
 * Seals and opens an entry's secret text values in place with a key the caller supplies, and finds
 * those values by walking the entry's persisted public properties with reflection. The sealing,
 * opening, clearing and stamping methods all work on the list from
 * GetSensitivePropertyDefinitions. That list holds one definition per non-empty string property of
 * the requested kind, found in the entry, its settings objects, its collections and its sub
 * connections. Each writer replaces the property's whole string through RawValue. Values that
 * IsForeign reports as belonging to another entry are left sealed by Open, and PreparePasswords
 * stamps this entry's ID and repository on sealed passwords that have no origin yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Sealing of the secrets of an entry with per-entry keys (vaults that store entries encrypted).</summary>
    public partial class Connection
    {
        public static SensitiveProperty LoadSensitivePropertyFromValue(string value)
        {
            return SensitiveProperty.Parse(value);
        }

        /// <summary>
        /// Values that are already sealed or empty are left as they are; see Seal.
        /// </summary>
        public void EncryptPasswords(byte[] key)
        {
            Seal(SensitivePropertyType.Password, key);
        }

        public void EncryptSensitives(byte[] key)
        {
            Seal(SensitivePropertyType.Sensitive, key);
        }

        /// <summary>Opens the passwords sealed with this entry's key (the foreign ones stay sealed).</summary>
        public void DecryptPasswords(byte[] key)
        {
            // ForceResolveSensitives is static, so this choice applies to every entry at once; the
            // sensitives are opened with the same key right after the passwords.
            Open(SensitivePropertyType.Password, key);
            if (ForceResolveSensitives)
            {
                Open(SensitivePropertyType.Sensitive, key);
            }
        }

        public void DecryptSensitives(byte[] key)
        {
            Open(SensitivePropertyType.Sensitive, key);
        }

        public bool IsAnyPasswordEncrypted()
        {
            // Walks the whole property graph on each call. Returns true at the first sealed
            // password and false for an entry that has no non-empty password property.
            return GetSensitivePropertyDefinitions(SensitivePropertyType.Password).Any(d => d.Value.IsEncrypted());
        }

        public bool IsAnySensitiveEncrypted()
        {
            return GetSensitivePropertyDefinitions(SensitivePropertyType.Sensitive).Any(d => d.Value.IsEncrypted());
        }

        /// <summary>The sealed values of this kind that were copied from another entry (sealed with its key).</summary>
        public SensitivePropertyDefinition[] GetForeignSensitivePropertyDefinitions(SensitivePropertyType type)
        {
            // Returns only values that are both sealed and foreign. A sealed value of this entry,
            // or any unsealed value, is left out.
            return GetSensitivePropertyDefinitions(type).Where(d => d.Value.IsEncrypted() && d.Value.IsForeign(ID)).ToArray();
        }

        /// <summary>
        /// Reads without writing back. Null gives null, and an unsealed value gives its Data
        /// unchanged. A sealed value gives the opened text, or, when the decryption returns null,
        /// the value's own serialized sealed form.
        /// </summary>
        public string DecryptForeignPassword(SensitiveProperty value, byte[] key)
        {
            if (value == null || !value.IsEncrypted())
            {
                return value?.Data;
            }

            return Managed.DecryptWithKeyAsUtf8String(value.Data, key) ?? value.ToValue();
        }

        /// <summary>
        /// Writes the string exactly as given, without sealing it; a null definition is ignored.
        /// </summary>
        public void SetSensitivePropertyValueFromString(SensitivePropertyDefinition definition, string value)
        {
            if (definition != null)
            {
                definition.RawValue = value;
            }
        }

        /// <summary>Leaves the credentials out (an export without them): the credential source, and every password and secret of the entry and its sub connections.</summary>
        public void ClearCredentialsAndSecrets()
        {
            ClearCredential();
            // The definitions are gathered into a list before the loop, so writing RawValue here
            // does not disturb the walk. Once emptied, these properties are skipped by later
            // walks, because empty values are never collected.
            foreach (SensitivePropertyDefinition definition in GetSensitivePropertyDefinitions(SensitivePropertyType.Password).Concat(GetSensitivePropertyDefinitions(SensitivePropertyType.Sensitive)))
            {
                definition.RawValue = string.Empty;
            }
        }

        /// <summary>Records this entry as the origin of its sealed passwords, so that copies of them can be opened later.</summary>
        public void PreparePasswords()
        {
            foreach (SensitivePropertyDefinition definition in GetSensitivePropertyDefinitions(SensitivePropertyType.Password))
            {
                SensitiveProperty value = definition.Value;
                // A value that already names an origin keeps it, so a copy carried over from
                // another entry still points at the entry that sealed it.
                if (value.IsEncrypted() && string.IsNullOrEmpty(value.SourceConnectionId))
                {
                    value.SourceConnectionId = ID.ToString();
                    value.SourceRepositoryId = RepositoryID;
                    // The owner's property holds a plain string, so the new origin reaches it only
                    // when the value is serialized and written back.
                    definition.RawValue = value.ToValue();
                }
            }
        }

        private void Seal(SensitivePropertyType type, byte[] key)
        {
            // A null key throws before any property is changed.
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            foreach (SensitivePropertyDefinition definition in GetSensitivePropertyDefinitions(type))
            {
                // Already sealed and empty values are skipped, so calling this twice never seals a
                // value twice.
                if (definition.Value.IsEncrypted() || string.IsNullOrEmpty(definition.Value.Data))
                {
                    continue;
                }

                // The new value carries only the kind and the sealed data, with no origin;
                // PreparePasswords adds the origin later.
                definition.RawValue = new SensitiveProperty { Type = type, Data = Managed.EncryptWithKeyAsBase64String(definition.Value.Data, key) }.ToValue();
            }
        }

        private void Open(SensitivePropertyType type, byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            foreach (SensitivePropertyDefinition definition in GetSensitivePropertyDefinitions(type))
            {
                SensitiveProperty value = definition.Value;
                // Unsealed values are skipped, and so are sealed values that IsForeign reports for
                // this ID.
                if (!value.IsEncrypted() || value.IsForeign(ID))
                {
                    continue;
                }

                string clear = Managed.DecryptWithKeyAsUtf8String(value.Data, key);
                // When the decryption returns null, the sealed text stays in place, so a key that
                // does not open the value changes nothing.
                if (clear != null)
                {
                    definition.RawValue = clear;
                }
            }
        }

        /// <summary>Every persisted text property of the entry (its settings objects and sub connections included) that holds a secret of this kind.</summary>
        public IEnumerable<SensitivePropertyDefinition> GetSensitivePropertyDefinitions(SensitivePropertyType type)
        {
            var result = new List<SensitivePropertyDefinition>();
            // The walk starts at depth 0, and one visited set based on object identity is shared
            // by the whole walk.
            CollectSensitive(this, type, result, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
            return result;
        }

        private static void CollectSensitive(object owner, SensitivePropertyType type, List<SensitivePropertyDefinition> result, HashSet<object> visited, int depth)
        {
            // Stops at null, past depth 8 (so levels 0 to 8 are walked), and at any object already
            // visited. The visited check ends reference cycles and keeps an object reached through
            // two properties from being listed twice.
            if (owner == null || depth > 8 || !visited.Add(owner))
            {
                return;
            }

            foreach (PropertyInfo property in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Skips indexers, unreadable properties and properties marked XmlIgnore or
                // JsonIgnore. So ClearTextPassword, OldPassword and Parent are never walked, and
                // the walk only goes downward.
                if (property.GetIndexParameters().Length > 0 || !property.CanRead || IsNotPersisted(property))
                {
                    continue;
                }

                Type propertyType = property.PropertyType;
                if (propertyType == typeof(string))
                {
                    // A string counts only when it can be written back and its kind matches; empty
                    // values are not collected.
                    if (property.CanWrite && KindOf(property) == type)
                    {
                        string raw = property.GetValue(owner, null) as string;
                        if (!string.IsNullOrEmpty(raw))
                        {
                            result.Add(new SensitivePropertyDefinition(owner, property, type, SensitiveProperty.Parse(raw)));
                        }
                    }

                    continue;
                }

                // Only reference types from this class's own assembly are walked into. Value
                // types, pointers, byte arrays and framework types such as List<string> are
                // skipped.
                if (propertyType.IsValueType || propertyType.IsPointer || propertyType == typeof(byte[]) || !IsSettingsType(propertyType))
                {
                    continue;
                }

                object value;
                try
                {
                    // Reading a lazily made settings property here, such as Credentials or Root,
                    // creates its object as a side effect. A getter that throws is skipped.
                    value = property.GetValue(owner, null);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }

                // A collection is walked item by item, and value-type and string items are
                // ignored.
                if (value is IEnumerable items && !(value is string))
                {
                    foreach (object item in items)
                    {
                        if (item != null && !item.GetType().IsValueType && !(item is string))
                        {
                            CollectSensitive(item, type, result, visited, depth + 1);
                        }
                    }
                }
                else
                {
                    CollectSensitive(value, type, result, visited, depth + 1);
                }
            }
        }

        private static bool IsNotPersisted(PropertyInfo property)
        {
            // The ignore marker of either serializer is enough to leave the property out.
            return property.IsDefined(typeof(XmlIgnoreAttribute), true) || property.IsDefined(typeof(JsonIgnoreAttribute), true);
        }

        private static bool IsSettingsType(Type type)
        {
            // Looks through an array to its element type, and through a generic collection to its
            // last type argument. For example, Connection[] gives Connection and
            // Dictionary<string, X> gives X.
            Type element = type.IsArray ? type.GetElementType() : type;
            if (element.IsGenericType && typeof(IEnumerable).IsAssignableFrom(element))
            {
                element = element.GetGenericArguments().LastOrDefault() ?? element;
            }

            // The resulting type counts only when it is a reference type from this assembly.
            return element != null && element.Assembly == typeof(Connection).Assembly && !element.IsValueType;
        }

        private static SensitivePropertyType KindOf(PropertyInfo property)
        {
            // When the attribute is present it decides, and it is the only way a property becomes
            // Sensitive.
            var marked = (SensitivePropertyAttribute)Attribute.GetCustomAttribute(property, typeof(SensitivePropertyAttribute), true);
            if (marked != null)
            {
                return marked.Type;
            }

            string name = property.Name;
            // Without the attribute, the name decides. A trailing "Password" must match case,
            // while "PassPhrase" and "Passcode" match in any case. So HostPassword gives Password,
            // and a name with none of these endings gives None.
            return name.EndsWith("Password", StringComparison.Ordinal)
                   || name.EndsWith("PassPhrase", StringComparison.OrdinalIgnoreCase)
                   || name.EndsWith("Passcode", StringComparison.OrdinalIgnoreCase)
                ? SensitivePropertyType.Password
                : SensitivePropertyType.None;
        }

        /// <summary>
        /// Compares by reference and hashes with RuntimeHelpers.GetHashCode, so objects that
        /// override Equals or GetHashCode are still told apart by identity in the visited set.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
