/*
 * Describes one typed property value of a Hub entry. AssetPropertyType is a flags enum that
 * combines a value kind with markers such as Sensitive. The typed constructor of AssetProperty
 * derives IsSensitive from that enum and stores the value in the one array that matches the
 * value's runtime type. The second constructor holds embedded or referenced entries instead.
 * AssetEmbeddedEntry carries its own property list, so properties can nest.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// How a property value is stored and shown by the Hub. The low bits name the value kind, the high bits are flags.
    /// </summary>
    [Flags]
    public enum AssetPropertyType
    {
        /// <summary>
        /// Many names are aliases of one value; for example Text, Host and PTHostname all equal
        /// String (0x1). The stored type alone cannot tell them apart.
        /// </summary>
        String = 0x1,
        Text = String,
        Host = String,
        PTHostname = String,
        Integer = 0x2,
        Int = Integer,
        PositiveInteger = Integer,
        PTInteger = Integer,
        Port = Integer,
        PTPort = Integer,
        ProxyType = Integer,
        ProxyDnsLookup = Integer,
        PTMsTsConnectionType = Integer,
        Int64 = Integer,
        Boolean = 0x4,
        Bool = Boolean,
        PTMsTsOptionBool = Boolean,
        DateAndTimeInSeconds = 0x8,
        Sensitive = 0x100,
        EncryptedString = String | Sensitive,
        ProtectedString = String | Sensitive,
        SecureString = String | Sensitive,
        PTSensitiveString = String | Sensitive,
        NoDataEntry = 0x200,
        Array = 0x400,
        MultiValueStringEncryptDataProtection = 0x800,
        TextMultiValueStringEncryptDataProtection = String | MultiValueStringEncryptDataProtection,
        NumberMultiValueStringEncryptDataProtection = Integer | MultiValueStringEncryptDataProtection,
        YesNoMultiValueStringEncryptDataProtection = Boolean | MultiValueStringEncryptDataProtection,
        /// <summary>
        /// This value is 0x1 | 0x100 | 0x800 = 0x901. Because it includes the Sensitive bit, the
        /// constructor marks such a property sensitive.
        /// </summary>
        PasswordCredentialMultiValueStringEncryptDataProtection = String | Sensitive | MultiValueStringEncryptDataProtection
    }

    /// <summary>
    /// One property of a Hub entry, keyed by its definition key; the value is held in the array of its kind.
    /// </summary>
    public class AssetProperty
    {
        public AssetProperty()
        {
        }

        public AssetProperty(string propertyDefinitionKey, AssetPropertyType type, object value)
        {
            PropertyDefinitionKey = propertyDefinitionKey;
            Type = type;
            // IsSensitive is worked out only here. Setting Type later does not update it. For
            // example, EncryptedString (0x101) gives true and String (0x1) gives false.
            IsSensitive = (type & AssetPropertyType.Sensitive) != 0;

            // The value's runtime type, not Type, chooses which array is filled. At most one array
            // is set and the others stay null; a null value leaves all of them null.
            switch (value)
            {
                case null:
                    break;
                case string s: StringValues = new[] { s }; break;
                case string[] sa: StringValues = sa; break;
                case bool b: BooleanValues = new[] { b }; break;
                case bool[] ba: BooleanValues = ba; break;
                case DateTime d: DateValues = new[] { d }; break;
                case DateTime[] da: DateValues = da; break;
                case long[] la: IntegerValues = la; break;
                // Each int is widened to long, so {80, 443} becomes {80L, 443L}.
                case int[] ia: IntegerValues = ia.Select(i => (long)i).ToArray(); break;
                case Enum e: IntegerValues = new[] { Convert.ToInt64(e) }; break;
                // Every other value, a single long or int included, goes through Convert.ToInt64.
                // For example, 3389 gives {3389} and a double is rounded. A type that Convert
                // cannot handle, such as Guid, throws here.
                default: IntegerValues = new[] { Convert.ToInt64(value) }; break;
            }
        }

        /// <summary>
        /// This constructor leaves Type at 0, which matches no named member, and leaves IsSensitive
        /// false.
        /// </summary>
        public AssetProperty(string propertyDefinitionKey, params AssetEmbeddedOrReferencedEntry[] entries)
        {
            PropertyDefinitionKey = propertyDefinitionKey;
            Entries = entries;
        }

        public string PropertyDefinitionKey { get; set; }

        public AssetPropertyType Type { get; set; }

        public bool IsSensitive { get; set; }

        public string[] StringValues { get; set; }

        public long[] IntegerValues { get; set; }

        public bool[] BooleanValues { get; set; }

        public DateTime[] DateValues { get; set; }

        public AssetEmbeddedOrReferencedEntry[] Entries { get; set; }
    }

    public class AssetEmbeddedEntry
    {
        public string EntryDefinitionKey { get; set; }

        public AssetProperty[] Properties { get; set; } = new AssetProperty[0];
    }

    /// <summary>
    /// A property value that is either an entry embedded in its owner or a reference to another entry.
    /// </summary>
    public class AssetEmbeddedOrReferencedEntry
    {
        public AssetEmbeddedEntry EmbeddedEntry { get; set; }

        public AssetEntrySummary ReferencedEntry { get; set; }
    }
}
