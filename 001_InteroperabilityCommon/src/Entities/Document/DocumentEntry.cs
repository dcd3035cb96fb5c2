/*
 * Hub entry holding a file with its name and media type; ToAsset copies the three into the asset's
 * DocumentWithContent, whose content HubInstance encrypts before upload.
 */
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Entries;

namespace Daldevel.Hub.Interoperability.Entities.Document
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Document")]
    public class DocumentEntry : HubEntry
    {
        public DocumentEntry()
        {
            // Only this constructor sets the key here; the two asset constructors add nothing
            // beyond their base constructor.
            EntryDefinitionKey = "!Document";
        }

        public DocumentEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public DocumentEntry(AssetEntry assetEntry) : base(assetEntry)
        {
        }

        public byte[] File { get; set; }

        public string Filename { get; set; }

        public string MediaType { get; set; }

        public override AssetEntry ToAsset()
        {
            AssetEntry assetEntry = base.ToAsset();
            assetEntry.DocumentWithContent = new AssetDocument { Content = File, Filename = Filename, MediaType = MediaType };
            return assetEntry;
        }

        public override string GetEntryTypeName()
        {
            return "Document";
        }
    }
}
