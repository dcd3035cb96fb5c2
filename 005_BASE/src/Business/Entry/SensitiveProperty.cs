using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.Connections.Attributes
{
    public enum SensitivePropertyType
    {
        None = 0,
        Password = 1,
        Sensitive = 2,
    }

    /// <summary>Marks a text property of an entry as a secret (sealed with the entry key when stored in a vault).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SensitivePropertyAttribute : Attribute
    {
        public SensitivePropertyAttribute(SensitivePropertyType type)
        {
            Type = type;
        }

        public SensitivePropertyType Type { get; }
    }

    /// <summary>
    /// A sealed secret as stored in a property: a JSON object holding the kind of secret, the encrypted data and, for a
    /// value copied from another entry, the vault and entry whose key sealed it. A plain value loads as kind None.
    /// </summary>
    public class SensitiveProperty
    {
        public SensitivePropertyType Type { get; set; }

        public string Data { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SourceRepositoryId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SourceConnectionId { get; set; }

        public bool IsEncrypted()
        {
            return Type != SensitivePropertyType.None && Data != null;
        }

        public bool IsForeign(Guid connectionID)
        {
            return !string.IsNullOrEmpty(SourceConnectionId) && (!Guid.TryParse(SourceConnectionId, out Guid source) || source != connectionID);
        }

        public string ToValue()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public static SensitiveProperty Parse(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string trimmed = value.Trim();
                if (trimmed.StartsWith("{", StringComparison.Ordinal) && trimmed.EndsWith("}", StringComparison.Ordinal) && trimmed.IndexOf("\"Type\"", StringComparison.Ordinal) > 0)
                {
                    try
                    {
                        var property = JsonConvert.DeserializeObject<SensitiveProperty>(trimmed);
                        if (property != null && property.IsEncrypted())
                        {
                            return property;
                        }
                    }
                    catch (JsonException)
                    {
                    }
                }
            }

            return new SensitiveProperty { Type = SensitivePropertyType.None, Data = value };
        }
    }

    /// <summary>Where a sealed secret sits in an entry: the settings object, its property and the parsed value.</summary>
    public class SensitivePropertyDefinition
    {
        public SensitivePropertyDefinition(object owner, PropertyInfo property, SensitivePropertyType type, SensitiveProperty value)
        {
            Owner = owner;
            Property = property;
            Type = type;
            Value = value;
        }

        public object Owner { get; }

        public PropertyInfo Property { get; }

        public SensitivePropertyType Type { get; }

        public SensitiveProperty Value { get; }

        public string Name => Property.DeclaringType?.Name + "." + Property.Name;

        public string RawValue
        {
            get => Property.GetValue(Owner, null) as string;
            set => Property.SetValue(Owner, value, null);
        }
    }
}
