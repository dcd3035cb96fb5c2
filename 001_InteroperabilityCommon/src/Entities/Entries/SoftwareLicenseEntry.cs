/*
 * Holds the fields of a software license record and converts them to and from an AssetEntry whose
 * properties are keyed by definition strings. The AssetEntry constructor copies each recognised
 * property into the matching typed field. ToAsset writes all fifteen fields back under the same
 * keys the constructor reads. UpdateDescription uses the version text as the summary. The
 * parameterless constructor is for new records and takes its entry key from the class attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!SoftwareLicense")]
    public class SoftwareLicenseEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Software")]
        public string Software { get; set; }
        /// <summary>
        /// Version is the only text field that starts as an empty string, so UpdateDescription
        /// returns "" for an entry whose asset had no "!Version"; the other text fields start as
        /// null.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Version")]
        public string Version { get; set; } = "";
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Build")]
        public string Build { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!LicensedTo")]
        public string LicensedTo { get; set; }
        /// <summary>
        /// LicenseCount is a number, while Licenses below holds text under its own key; the
        /// constructor and ToAsset handle the two independently.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!LicenseCount")]
        public long LicenseCount { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Licenses")]
        public string Licenses { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AssociatedEmail")]
        public string AssociatedEmail { get; set; }
        /// <summary>
        /// A date that is never set stays at DateTime.MinValue and is still written by ToAsset with
        /// the DateAndTimeInSeconds type.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PurchaseDate")]
        public DateTime PurchaseDate { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RenewalDate")]
        public DateTime RenewalDate { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Language")]
        public string Language { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Manufacturer")]
        public string Manufacturer { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Supplier")]
        public string Supplier { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Subscription")]
        public bool Subscription { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AutoRenewal")]
        public bool AutoRenewal { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!DownloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// For a new record: sets EntryDefinitionKey from this class's attribute, here
        /// "!SoftwareLicense".
        /// </summary>
        public SoftwareLicenseEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Builds an entry from a summary only through the base class; every license field keeps
        /// its initial value.
        /// </summary>
        public SoftwareLicenseEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public SoftwareLicenseEntry(AssetEntry assetEntry)
            : base(assetEntry)
        {
            // All with an always-true lambda visits every property. Keys with no case are skipped,
            // and a repeated key leaves its last value. Each case takes only the first element of
            // its value list, and First() requires that list to be non-empty.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Software":
                        Software = p.StringValues.First();
                        break;
                    case "!Version":
                        Version = p.StringValues.First();
                        break;
                    case "!Build":
                        Build = p.StringValues.First();
                        break;
                    case "!LicensedTo":
                        LicensedTo = p.StringValues.First();
                        break;
                    case "!LicenseCount":
                        LicenseCount = p.IntegerValues.First();
                        break;
                    case "!Licenses":
                        Licenses = p.StringValues.First();
                        break;
                    case "!AssociatedEmail":
                        AssociatedEmail = p.StringValues.First();
                        break;
                    case "!PurchaseDate":
                        PurchaseDate = p.DateValues.First();
                        break;
                    case "!RenewalDate":
                        RenewalDate = p.DateValues.First();
                        break;
                    case "!Language":
                        Language = p.StringValues.First();
                        break;
                    case "!Manufacturer":
                        Manufacturer = p.StringValues.First();
                        break;
                    case "!Supplier":
                        Supplier = p.StringValues.First();
                        break;
                    case "!Subscription":
                        Subscription = p.BooleanValues.First();
                        break;
                    case "!AutoRenewal":
                        AutoRenewal = p.BooleanValues.First();
                        break;
                    case "!DownloadUrl":
                        DownloadUrl = p.StringValues.First();
                        break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Software License";
        }

        /// <summary>
        /// Starts from the base asset, then assigns a new Properties array holding only the fifteen
        /// properties built below.
        /// </summary>
        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            var assetProperties = new List<AssetProperty>();

            // Every field is written whether set or not. Null text goes in as null here, unlike
            // the null-to-empty conversions in the SSH entry, and false, zero and MinValue
            // defaults are written as ordinary values.
            assetProperties.Add(new AssetProperty("!Software", AssetPropertyType.String, Software));
            assetProperties.Add(new AssetProperty("!Version", AssetPropertyType.String, Version));
            assetProperties.Add(new AssetProperty("!Build", AssetPropertyType.String, Build));
            assetProperties.Add(new AssetProperty("!LicensedTo", AssetPropertyType.String, LicensedTo));
            assetProperties.Add(new AssetProperty("!LicenseCount", AssetPropertyType.Integer, LicenseCount));
            assetProperties.Add(new AssetProperty("!Licenses", AssetPropertyType.String, Licenses));
            assetProperties.Add(new AssetProperty("!AssociatedEmail", AssetPropertyType.String, AssociatedEmail));
            assetProperties.Add(new AssetProperty("!PurchaseDate", AssetPropertyType.DateAndTimeInSeconds, PurchaseDate));
            assetProperties.Add(new AssetProperty("!RenewalDate", AssetPropertyType.DateAndTimeInSeconds, RenewalDate));
            assetProperties.Add(new AssetProperty("!Language", AssetPropertyType.String, Language));
            assetProperties.Add(new AssetProperty("!Manufacturer", AssetPropertyType.String, Manufacturer));
            assetProperties.Add(new AssetProperty("!Supplier", AssetPropertyType.String, Supplier));
            assetProperties.Add(new AssetProperty("!Subscription", AssetPropertyType.Boolean, Subscription));
            assetProperties.Add(new AssetProperty("!AutoRenewal", AssetPropertyType.Boolean, AutoRenewal));
            assetProperties.Add(new AssetProperty("!DownloadUrl", AssetPropertyType.String, DownloadUrl));

            assetEntry.Properties = assetProperties.ToArray();

            return assetEntry;
        }

        /// <summary>
        /// Stores the version text as the description and returns it; for example, Version "2.1"
        /// gives "2.1", and an empty Version gives an empty description.
        /// </summary>
        public override string UpdateDescription()
        {
            return Description = Version;
        }
    }
}
