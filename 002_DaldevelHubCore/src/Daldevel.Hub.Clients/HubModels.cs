using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Daldevel.Hub.Clients
{
    /// <summary>An error answer of the Hub API: the status code and the body the server sent.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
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

    /// <summary>A downloaded file: its response headers and content.</summary>
    public class FileResponse : IDisposable
    {
        public FileResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, Stream stream)
        {
            StatusCode = statusCode;
            Headers = headers;
            Stream = stream;
        }

        public int StatusCode { get; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }

    /// <summary>Why the Hub refused a sign-in (HTTP 403 body).</summary>
    public enum ForbidResultReason
    {
        Unknown = 0,
        Required2Fa = 1,
        Disabled = 2,
        InvitationPending = 3,
        NeedToAcceptTerms = 4,
        BlockedByCountryCodePolicy = 5,
    }

    public enum VaultType
    {
        Standard = 0,
        Personal = 1,

        Shared = Standard,
        Private = Personal,
    }

    public enum VaultState
    {
        Active = 0,
        Archived = 1,
        Deleted = 2,

        Normal = Active,
    }

    public enum PasswordTemplateEnforcement
    {
        None = 0,
        WarnOnly = 1,
        Required = 2,
    }

    /// <summary>Who created and changed an object, and when (UTC).</summary>
    public class Audit
    {
        public Guid CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }
    }

    public class EntryMetadata
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>Key (base 64) that encrypts the entry's sensitive fields; given to the server, read back by key calls.</summary>
        public string SensitiveKey { get; set; }

        /// <summary>Key (base 64) that encrypts the entry's passwords.</summary>
        public string PasswordKey { get; set; }

        public int Version { get; set; }
    }

    /// <summary>An entry of a vault: its metadata and its data (the entry encrypted with the Hub key).</summary>
    public class Entry
    {
        public Guid Id { get; set; }

        public EntryMetadata Metadata { get; set; } = new EntryMetadata();

        public Audit Audit { get; set; } = new Audit();

        public string Data { get; set; }
    }

    /// <summary>An entry kept as a template (not in a vault).</summary>
    public class EntryTemplate : Entry
    {
    }

    public class EntryPasswordKey
    {
        public string PasswordKey { get; set; }
    }

    public class EntrySensitiveKey
    {
        public string SensitiveKey { get; set; }
    }

    /// <summary>What a user or group may do in a vault. Merge gives the union of two sets.</summary>
    public class VaultPermission
    {
        public bool AddEntries { get; set; }

        public bool DeleteEntries { get; set; }

        public bool EditEntries { get; set; }

        public bool ExecuteEntries { get; set; }

        public bool ExportEntries { get; set; }

        public bool ManageAttachments { get; set; }

        public bool ManageDocumentation { get; set; }

        public bool ViewActivityLogs { get; set; }

        public bool ViewEntryHistory { get; set; }

        public bool ViewPassword { get; set; }

        public bool ViewPasswordHistory { get; set; }

        public void AllowAll()
        {
            AddEntries = DeleteEntries = EditEntries = ExecuteEntries = ExportEntries = ManageAttachments = ManageDocumentation = true;
            ViewActivityLogs = ViewEntryHistory = ViewPassword = ViewPasswordHistory = true;
        }

        /// <summary>Adds the other set's rights to this one and returns this one.</summary>
        public VaultPermission Merge(VaultPermission other)
        {
            if (other == null)
            {
                return this;
            }

            AddEntries |= other.AddEntries;
            DeleteEntries |= other.DeleteEntries;
            EditEntries |= other.EditEntries;
            ExecuteEntries |= other.ExecuteEntries;
            ExportEntries |= other.ExportEntries;
            ManageAttachments |= other.ManageAttachments;
            ManageDocumentation |= other.ManageDocumentation;
            ViewActivityLogs |= other.ViewActivityLogs;
            ViewEntryHistory |= other.ViewEntryHistory;
            ViewPassword |= other.ViewPassword;
            ViewPasswordHistory |= other.ViewPasswordHistory;
            return this;
        }
    }

    /// <summary>The rights given in a vault, per user id and per group id.</summary>
    public class VaultPermissions
    {
        public Dictionary<string, VaultPermission> Users { get; set; } = new Dictionary<string, VaultPermission>();

        public Dictionary<string, VaultPermission> Groups { get; set; } = new Dictionary<string, VaultPermission>();
    }

    public class Vault
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public VaultType Type { get; set; }

        public VaultState State { get; set; }

        public VaultPermissions VaultPermissions { get; set; } = new VaultPermissions();

        public override string ToString() => Name;
    }

    public class Group
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<Guid> UserIds { get; set; } = new List<Guid>();
    }

    /// <summary>A user of the Hub.</summary>
    public class User
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }

        public bool IsAdministrator { get; set; }

        public Audit Audit { get; set; } = new Audit();
    }

    /// <summary>A user as the history shows it (also users that were removed).</summary>
    public class UserHistory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }

    /// <summary>Rights of a user on the Hub as a whole.</summary>
    public class SystemPermission
    {
        public bool ManageEntryTemplates { get; set; }

        public bool ManageVaults { get; set; }

        public bool ManageUsers { get; set; }
    }

    public partial class AuthenticatedUser
    {
        public string Name { get; set; }

        public bool IsAdministrator { get; set; }

        /// <summary>The user's private vault.</summary>
        public Guid VaultId { get; set; }

        public Audit Audit { get; set; } = new Audit();

        public SystemPermission SystemPermission { get; set; } = new SystemPermission();

        public static implicit operator User(AuthenticatedUser user)
        {
            return user == null ? null : new User { Id = user.Id, Email = user.Email, Name = user.Name, IsAdministrator = user.IsAdministrator, Audit = user.Audit };
        }
    }

    /// <summary>An activity of an entry; Message is a text id to translate, formatted with Arguments.</summary>
    public class Log
    {
        public Guid Id { get; set; }

        public DateTime DateTime { get; set; }

        public string Message { get; set; }

        public object[] Arguments { get; set; } = new object[0];

        public Guid UserId { get; set; }
    }

    public class RecentEntry
    {
        public Guid EntryId { get; set; }

        public Guid VaultId { get; set; }

        public Entry Entry { get; set; }

        public DateTime Date { get; set; }
    }

    public class AttachmentMetadata
    {
        public string Name { get; set; }

        public string Filename { get; set; }

        public long FileSize { get; set; }

        public string MimeType { get; set; }

        /// <summary>Key (base 64, encrypted with the Hub key) of the file's content.</summary>
        public string DataKey { get; set; }

        public string PasswordKey { get; set; }
    }

    public class Attachment
    {
        public Guid Id { get; set; }

        public AttachmentMetadata Metadata { get; set; } = new AttachmentMetadata();

        public string Data { get; set; }
    }

    public class HandbookPage
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Data { get; set; }

        public int Version { get; set; }

        public Audit Audit { get; set; } = new Audit();
    }

    public class PasswordTemplate
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int MinPasswordLength { get; set; }

        public bool LowercaseCharUsage { get; set; }

        public int? MinLowercaseLetterCount { get; set; }

        public bool UppercaseCharUsage { get; set; }

        public int? MinUppercaseLetterCount { get; set; }

        public bool DigitCharUsage { get; set; }

        public int? MinDigitCharCount { get; set; }

        public string CustomChars { get; set; }

        public int? MinCustomCharCount { get; set; }

        public string ExcludedChars { get; set; }

        public int? MinSymbolCharCount { get; set; }
    }

    public class SystemSettings
    {
        public Guid Id { get; set; }

        public Guid? PasswordTemplateId { get; set; }

        public PasswordTemplateEnforcement PasswordTemplateEnforcement { get; set; }
    }
}
