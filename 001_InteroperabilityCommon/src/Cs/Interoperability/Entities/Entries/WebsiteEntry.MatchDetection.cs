using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    public partial class WebsiteEntry
    {
        /// <summary>The first (main) way the entry is matched to a page; setting it keeps that one only.</summary>
        [JsonIgnore]
        public MatchDetectionType MatchDetectionType
        {
            // With no match types stored, this yields the enum's default value instead of
            // throwing.
            get => MatchDetectionTypes.FirstOrDefault();
            set => MatchDetectionTypes = new[] { value };
        }

        /// <summary>The first (main) address of the entry; setting it keeps that one only (none for an empty one).</summary>
        [JsonIgnore]
        public string Url
        {
            // Null when no address is stored.
            get => Urls.FirstOrDefault();
            set => Urls = string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
        }
    }
}
