// Stands in for the TeamPass client library (namespace TeamPassManagement, not served by NuGet): the calls the program
// makes, done against TeamPass's own REST API (api/index.php/read/..., authenticated by the API key). The models
// (TeamPassFolder, TeamPassItem) are in TeamPassModels.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TeamPassManagement
{
    public static class TeamPassHelper
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>The API key made in TeamPass's settings (API tab).</summary>
        public static string ApiKey { get; set; }

        /// <summary>The TeamPass server (e.g. https://teampass.example.com/teampass).</summary>
        public static string Uri { get; set; }

        /// <summary>The folders <paramref name="username"/> may read.</summary>
        public static async Task<List<TeamPassFolder>> GetFolders(string username)
        {
            var json = await ReadAsync("userfolders/" + System.Uri.EscapeDataString(username ?? string.Empty)).ConfigureAwait(false);
            return Objects(json).Select(o => new TeamPassFolder
            {
                ID = (string)o["id"],
                Title = (string)o["title"] ?? (string)o["label"] ?? string.Empty,
            }).Where(f => !string.IsNullOrEmpty(f.ID)).ToList();
        }

        public static async Task<List<TeamPassItem>> GetItemInformation(string itemID)
        {
            var json = await ReadAsync("items/" + System.Uri.EscapeDataString(itemID ?? string.Empty)).ConfigureAwait(false);
            return Objects(json).Select(ToItem).ToList();
        }

        public static async Task<List<TeamPassItem>> GetItemsInFolder(string folderID)
        {
            var json = await ReadAsync("folder/" + System.Uri.EscapeDataString(folderID ?? string.Empty)).ConfigureAwait(false);
            return Objects(json).Select(ToItem).ToList();
        }

        /// <summary>The objects of an answer: the elements of an array, the values of an object keyed by id, or the object itself.</summary>
        private static IEnumerable<JObject> Objects(JToken json)
        {
            switch (json)
            {
                case JArray array:
                    return array.OfType<JObject>();
                case JObject obj when obj["id"] != null:
                    return new[] { obj };
                case JObject obj:
                    return obj.Properties().Select(p => p.Value).OfType<JObject>();
                default:
                    return Enumerable.Empty<JObject>();
            }
        }

        private static async Task<JToken> ReadAsync(string path)
        {
            if (string.IsNullOrEmpty(Uri))
            {
                throw new InvalidOperationException("The TeamPass server is not set.");
            }

            var url = Uri.TrimEnd('/') + "/api/index.php/read/" + path + "?apikey=" + System.Uri.EscapeDataString(ApiKey ?? string.Empty);
            var text = await Http.GetStringAsync(url).ConfigureAwait(false);
            var json = JToken.Parse(text);
            if (json is JObject answer && answer["err"] != null)
            {
                throw new InvalidOperationException("TeamPass: " + (string)answer["err"]);
            }

            return json;
        }

        private static TeamPassItem ToItem(JObject o)
        {
            return new TeamPassItem
            {
                ID = (string)o["id"],
                Label = (string)o["label"] ?? string.Empty,
                Login = (string)o["login"] ?? string.Empty,
                Password = (string)o["pw"] ?? (string)o["password"] ?? string.Empty,
            };
        }
    }
}
