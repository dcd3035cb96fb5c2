using System;
using System.Collections.Generic;

namespace Daldevel.HubPersonal.Clients
{
    /// <summary>An error answer of the Hub Personal API.</summary>
    public class HubPersonalApiException : Exception
    {
        public HubPersonalApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message + " (HTTP " + statusCode + ")", innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }

        public int StatusCode { get; }

        public string Response { get; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }
    }

    /// <summary>Status of a call that returns nothing else.</summary>
    public class HubPersonalApiResult
    {
        public int StatusCode { get; set; }
    }

    /// <summary>An entry of the personal vault: its data is the entry encrypted with the user's data key (base 64).</summary>
    public partial class Entry
    {
        public Guid Id { get; set; }

        public string Data { get; set; }
    }

    /// <summary>A former version of an entry.</summary>
    public class EntryHistory
    {
        public Guid Id { get; set; }

        public Guid EntryId { get; set; }

        public DateTime Timestamp { get; set; }

        public Entry Data { get; set; }
    }

    public class RecentlyUsedEntry
    {
        public Entry Entry { get; set; }

        public DateTime Timestamp { get; set; }
    }

    /// <summary>The user's favorites (encrypted like entries).</summary>
    public class FavoriteEntry
    {
        public Guid Id { get; set; }

        public string Data { get; set; }
    }

    /// <summary>The signed-in user; DkPrivateKey is the data key encrypted for the user (set by the web site on first use).</summary>
    public class User
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string DkPrivateKey { get; set; }
    }

    public class GetAttachmentResponse
    {
        public Guid AttachmentId { get; set; }

        public Guid EntryId { get; set; }

        /// <summary>The attachment's description (AttachmentItem as JSON), encrypted, base 64.</summary>
        public string MetaData { get; set; }

        public string MimeType { get; set; }

        /// <summary>The file, encrypted, base 64 (only when downloaded).</summary>
        public string Content { get; set; }
    }

    public class SaveEntriesRequest
    {
        public Guid EntryId { get; set; }

        public string Data { get; set; }

        public bool AddToRecentlyUsed { get; set; }
    }

    public class UpdateAttachmentRequest
    {
        public Guid AttachmentId { get; set; }

        public Guid EntryId { get; set; }

        public string MetaData { get; set; }

        public string MimeType { get; set; }

        /// <summary>The file, encrypted, base 64; null keeps the stored file.</summary>
        public string Attachment { get; set; }
    }
}
