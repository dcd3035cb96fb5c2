/*
 * Holds the current user's own sign-in details for outside vaults and services as plain
 * properties, round-tripped through XmlSerializer by ToXml and FromXml. IsEmpty walks the settable
 * public properties by reflection, so a property added later counts without any change to it.
 * Clone gives a copy whose token array is separate from the original's.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The current user's own account settings for outside password vaults, kept with the data source
    /// (or with the user's security record on multi-user data sources).
    /// </summary>
    [Serializable]
    public class DataSourceUserSettings
    {
        public AuthAnvilPasswordServerListMode AuthAnvilPasswordServerListMode { get; set; }

        public string AuthAnvilPasswordServerOrganizationID { get; set; }

        public string AuthAnvilPasswordServerPassword { get; set; }

        public string AuthAnvilPasswordServerPrivateVaultKey { get; set; }

        public string AuthAnvilPasswordServerUsername { get; set; }

        public string AzureKeyVaultClientID { get; set; }

        public string AzureKeyVaultClientSecret { get; set; }

        public string AzureKeyVaultUrl { get; set; }

        public string BoxNetPassword { get; set; }

        public string BoxNetUsername { get; set; }

        public string CyberArkAimApplicationID { get; set; }

        public CyberArkAimCertificateMode CyberArkAimCertificateMode { get; set; }

        public string CyberArkAimCertificateThumbprint { get; set; }

        public string CyberArkPassword { get; set; }

        public string CyberArkUsername { get; set; }

        public string DashlanePassword { get; set; }

        public string DashlaneUki { get; set; }

        public string DashlaneUsername { get; set; }

        public string DPSPassword { get; set; }

        public string DPSUsername { get; set; }

        public string KeeperPassword { get; set; }

        public string KeeperUsername { get; set; }

        public string OnePasswordPassword { get; set; }

        public string OnePasswordSecretKey { get; set; }

        public string OnePasswordUsername { get; set; }

        public string PleasantPasswordServerPassword { get; set; }

        /// <summary>
        /// IsEmpty reads zero as unset, as it does for every value type left at its default.
        /// </summary>
        public decimal PleasantPasswordServerPort { get; set; }

        public string PleasantPasswordServerUserName { get; set; }

        public string PleasantPasswordServerWebUrl { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null; IsEmpty treats an empty array as unset.
        /// </summary>
        public PMProToken[] PMProTokenArray { get; set; } = new PMProToken[0];

        public string SecretServerUsername { get; set; }

        public string TeamPassApiKey { get; set; }

        /// <summary>True when no setting holds a value.</summary>
        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                // Only public instance properties are checked. IsEmpty itself has no setter and is
                // skipped by the CanWrite test below, as are indexers.
                foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    object value = property.GetValue(this);
                    switch (value)
                    {
                        case null:
                            continue;
                        case string text when text.Length == 0:
                            continue;
                        case Array array when array.Length == 0:
                            continue;
                    }

                    // Value types count as unset at their default. For example, a
                    // PleasantPasswordServerPort of 0 or an enum left at 0 is skipped, while a
                    // port of 443 makes IsEmpty false.
                    if (property.PropertyType.IsValueType && Equals(value, Activator.CreateInstance(property.PropertyType)))
                    {
                        continue;
                    }

                    // The first property holding a real value ends the scan; true comes back only
                    // when none does, as on a fresh instance.
                    return false;
                }

                return true;
            }
        }

        public DataSourceUserSettings Clone()
        {
            // MemberwiseClone copies every property, and strings cannot change, so sharing them
            // does not tie the two copies together. Only the array would be shared, so it is
            // cloned next, but the PMProToken objects inside are the same instances in both.
            var clone = (DataSourceUserSettings)MemberwiseClone();
            clone.PMProTokenArray = (PMProToken[])PMProTokenArray?.Clone();
            return clone;
        }

        public string ToXml()
        {
            var serializer = new XmlSerializer(typeof(DataSourceUserSettings));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Blank or whitespace input gives a new instance with defaults instead of an error. Any
        /// other text must be XML of this type, as ToXml writes it, or Deserialize throws.
        /// </summary>
        public static DataSourceUserSettings FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new DataSourceUserSettings();
            }

            var serializer = new XmlSerializer(typeof(DataSourceUserSettings));
            using (var reader = new StringReader(xml))
            {
                return (DataSourceUserSettings)serializer.Deserialize(reader);
            }
        }
    }
}
