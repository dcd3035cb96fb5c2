/*
 * Defines the records that carry log events: a base line holding an entry, data source id, vault
 * id, message and start times stamped when it is built, with one subclass per kind of entry event.
 * Most subclasses only fix the message to empty and add no fields, so the runtime type itself
 * tells which event happened. Opened and closed lines add session details, and a closed line
 * stamps its end time when built. ToJumpMessageLogInformation flattens any line into a
 * serializable record that keeps only the UTC times. Separate records hold administration audit
 * events and server messages, and the filter classes carry optional criteria as nullable values.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Kind of a log line kept while offline (see OfflineData).</summary>
    public enum LogConnectionInfoType
    {
        /// <summary>
        /// Each member has an explicit number, so adding or reordering members leaves the existing
        /// numbers unchanged.
        /// </summary>
        Information = 0,
        ConnectionOpened = 1,
        ConnectionClosed = 2,
        VPNOpened = 3,
        VPNClosed = 4,
        ScriptMacroToolExecution = 5,
        CredentialsSentToPlugin = 6,
    }

    /// <summary>How a session's log line was closed.</summary>
    public enum LogConnectionClosedMode
    {
        /// <summary>
        /// Automatic is 0, so it is the value of a CloseMode that no one sets.
        /// </summary>
        Automatic = 0,
        Manual = 1,
    }

    public enum LogMessageCategory
    {
        /// <summary>
        /// Explicit numbers here keep each category's value fixed whatever the order of members.
        /// </summary>
        General = 0,
        Business = 1,
        Security = 2,
    }

    public enum LogMessageType
    {
        /// <summary>
        /// As with the category, the numbers are fixed by hand rather than by position.
        /// </summary>
        Information = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>
    /// One line of an entry's activity log, as handed to the data source's log (LogSubDataSource).
    /// </summary>
    public class LogConnectionInfo
    {
        /// <summary>
        /// Takes the vault id from the entry itself; with a null connection the null-conditional
        /// gives a null vault id instead of throwing.
        /// </summary>
        public LogConnectionInfo(Connection connection, string dataSourceID, string message)
            : this(connection, dataSourceID, connection?.RepositoryID, message)
        {
        }

        /// <summary>
        /// The explicit vault id lets a caller log against a vault other than the entry's own.
        /// </summary>
        public LogConnectionInfo(Connection connection, string dataSourceID, string repositoryID, string message)
        {
            Connection = connection;
            DataSourceID = dataSourceID;
            RepositoryID = repositoryID;
            // A null message becomes empty, so readers of Message need no null check.
            Message = message ?? string.Empty;
            // Local and UTC start times come from two separate clock reads, so they can differ by
            // a few ticks.
            StartDateTime = DateTime.Now;
            StartDateTimeUtc = DateTime.UtcNow;
            // Defaults to reporting failures; only a caller that sets it to false opts out.
            HandleException = true;
        }

        public Connection Connection { get; set; }

        public string DataSourceID { get; set; }

        public string RepositoryID { get; set; }

        public string Message { get; set; }

        public string Comment { get; set; }

        public string TicketNumber { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime StartDateTimeUtc { get; set; }

        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }

        /// <summary>When true the caller wants failures reported; offline replays set it to false.</summary>
        public bool HandleException { get; set; }

        /// <summary>
        /// Uses the entry's expanded name, and an empty string when no entry is attached.
        /// </summary>
        public string ConnectionName => Connection == null ? string.Empty : Connection.NameExpanded;

        /// <summary>The line as carried to the jump host's log (jump sessions log on the other side).</summary>
        public JumpMessageLogInformation ToJumpMessageLogInformation()
        {
            // InfoType is the runtime type name, so a closed line yields "LogConnectionClosedInfo"
            // and the receiving side can tell the event kind. A null entry gives Guid.Empty as its
            // id. Local times and subclass fields such as ResultID or ConnectionUserName are not
            // copied.
            return new JumpMessageLogInformation
            {
                InfoType = GetType().Name,
                ConnectionID = Connection?.ID ?? Guid.Empty,
                DataSourceID = DataSourceID,
                RepositoryID = RepositoryID,
                Message = Message,
                Comment = Comment,
                TicketNumber = TicketNumber,
                StartDateTimeUtc = StartDateTimeUtc,
                EndDateTimeUtc = EndDateTimeUtc,
            };
        }
    }

    /// <summary>A log line sent to the jump host in a jump message.</summary>
    [Serializable]
    public class JumpMessageLogInformation
    {
        public string InfoType { get; set; }

        /// <summary>
        /// Carries only the entry's id, not the entry object held by the source line.
        /// </summary>
        public Guid ConnectionID { get; set; }

        public string DataSourceID { get; set; }

        public string RepositoryID { get; set; }

        public string Message { get; set; }

        public string Comment { get; set; }

        public string TicketNumber { get; set; }

        public DateTime StartDateTimeUtc { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }
    }

    public class LogConnectionOpenedInfo : LogConnectionInfo
    {
        /// <summary>
        /// Null user name and jump host become empty. SupportClose starts true, while Prompt,
        /// IsEmbedded, OpenConnectionMode and ConnectionLogMessage keep their defaults until the
        /// caller sets them.
        /// </summary>
        public LogConnectionOpenedInfo(Connection connection, string dataSourceID, string repositoryID, string message, string connectionUserName, Guid? resultID, string jumpHost = "")
            : base(connection, dataSourceID, repositoryID, message)
        {
            ConnectionUserName = connectionUserName ?? string.Empty;
            ResultID = resultID;
            JumpHost = jumpHost ?? string.Empty;
            SupportClose = true;
        }

        public string ConnectionUserName { get; set; }

        /// <summary>
        /// Nullable, so an opened line can exist without an id for a later closed line to point at.
        /// </summary>
        public Guid? ResultID { get; set; }

        public string JumpHost { get; set; }

        public string Prompt { get; set; }

        public bool SupportClose { get; set; }

        /// <summary>
        /// Nullable here, unlike on the closed line, so "not known" stays distinct from false.
        /// </summary>
        public bool? IsEmbedded { get; set; }

        public OpenConnectionMode OpenConnectionMode { get; set; }

        /// <summary>The message recorded for the line (Open session by default).</summary>
        public ConnectionLogMessage? ConnectionLogMessage { get; set; }
    }

    public class LogConnectionClosedInfo : LogConnectionInfo
    {
        /// <summary>
        /// The message is always empty. The opened line's id, the prompt answer and the embedded
        /// flag come in as arguments.
        /// </summary>
        public LogConnectionClosedInfo(string resultID, string dataSourceID, string repositoryID, Connection connection, string closePrompt, bool isEmbedded, int? activeTime = null)
            : base(connection, dataSourceID, repositoryID, string.Empty)
        {
            ResultID = resultID;
            ClosePrompt = closePrompt;
            IsEmbedded = isEmbedded;
            ActiveTime = activeTime;
            // Start and end are both stamped during construction, so they only span this call; the
            // session's length travels in ActiveTime. For example, a session active for ten
            // minutes arrives as 600.
            EndDateTime = DateTime.Now;
            EndDateTimeUtc = DateTime.UtcNow;
        }

        /// <summary>The id of the opened-session line this one closes.</summary>
        public string ResultID { get; set; }

        public string ClosePrompt { get; set; }

        public bool IsEmbedded { get; set; }

        /// <summary>Seconds the session was active.</summary>
        public int? ActiveTime { get; set; }

        /// <summary>
        /// Left unset it reads as Automatic, the 0 value.
        /// </summary>
        public LogConnectionClosedMode CloseMode { get; set; }
    }

    public class LogConnectionAddedInfo : LogConnectionInfo
    {
        /// <summary>
        /// Like most event subclasses below, it adds nothing beyond the base line and an empty
        /// message; the type alone marks the event.
        /// </summary>
        public LogConnectionAddedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionCheckedInInfo : LogConnectionInfo
    {
        public LogConnectionCheckedInInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public partial class LogConnectionCheckedOutInfo : LogConnectionInfo
    {
        public LogConnectionCheckedOutInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionCommentInfo : LogConnectionInfo
    {
        /// <summary>
        /// The text goes into Comment, not Message, which stays empty.
        /// </summary>
        public LogConnectionCommentInfo(Connection connection, string dataSourceID, string repositoryID, string comment) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
            Comment = comment;
        }
    }

    public class LogConnectionCopiedInfo : LogConnectionInfo
    {
        public LogConnectionCopiedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionDeletedInfo : LogConnectionInfo
    {
        public LogConnectionDeletedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionEditedInfo : LogConnectionInfo
    {
        public LogConnectionEditedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }

        /// <summary>
        /// This overload lets an edit carry a message; the other leaves it empty.
        /// </summary>
        public LogConnectionEditedInfo(Connection connection, string dataSourceID, string repositoryID, string message) : base(connection, dataSourceID, repositoryID, message)
        {
        }
    }

    /// <summary>
    /// Deriving from LogConnectionEditedInfo makes a line of this type also a
    /// LogConnectionEditedInfo to type checks and casts, as are the properties-viewed,
    /// document-updated and attachment-updated lines.
    /// </summary>
    public class LogConnectionPermissionsChangedInfo : LogConnectionEditedInfo
    {
        public LogConnectionPermissionsChangedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID)
        {
        }
    }

    public class LogConnectionPropertiesViewedInfo : LogConnectionEditedInfo
    {
        public LogConnectionPropertiesViewedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID)
        {
        }
    }

    public class LogConnectionDocumentUpdatedInfo : LogConnectionEditedInfo
    {
        public LogConnectionDocumentUpdatedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID)
        {
        }
    }

    public class LogConnectionAttachmentUpdatedInfo : LogConnectionEditedInfo
    {
        /// <summary>
        /// Unlike its sibling edit lines, it takes a message, which goes to the base Message.
        /// </summary>
        public LogConnectionAttachmentUpdatedInfo(Connection connection, string dataSourceID, string repositoryID, string message) : base(connection, dataSourceID, repositoryID, message)
        {
        }
    }

    public partial class LogConnectionExportedInfo : LogConnectionInfo
    {
        /// <summary>
        /// The format is stored twice: as the line's message and in Format.
        /// </summary>
        public LogConnectionExportedInfo(Connection connection, string dataSourceID, string repositoryID, string format) : base(connection, dataSourceID, repositoryID, format)
        {
            Format = format;
        }

        public string Format { get; set; }
    }

    public class LogConnectionInformationInfo : LogConnectionInfo
    {
        public LogConnectionInformationInfo(Connection connection, string dataSourceID, string repositoryID, string message) : base(connection, dataSourceID, repositoryID, message)
        {
        }
    }

    public class LogConnectionPasswordChangedInfo : LogConnectionInfo
    {
        public LogConnectionPasswordChangedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionPasswordHistoryClearedInfo : LogConnectionInfo
    {
        public LogConnectionPasswordHistoryClearedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionShortcutAddedInfo : LogConnectionInfo
    {
        public LogConnectionShortcutAddedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogConnectionShortcutDeletedInfo : LogConnectionInfo
    {
        public LogConnectionShortcutDeletedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogCredentialsSentToPluginInfo : LogConnectionInfo
    {
        public LogCredentialsSentToPluginInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogMacroScriptToolExecutionInfo : LogConnectionInfo
    {
        /// <summary>
        /// Sets both fields: the message goes to Message through the base, and the comment to
        /// Comment.
        /// </summary>
        public LogMacroScriptToolExecutionInfo(Connection connection, string dataSourceID, string repositoryID, string message, string comment) : base(connection, dataSourceID, repositoryID, message)
        {
            Comment = comment;
        }
    }

    public class LogRemoteRecordingInterruptedInfo : LogConnectionInfo
    {
        public LogRemoteRecordingInterruptedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogVPNOpenedInfo : LogConnectionInfo
    {
        public LogVPNOpenedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    public class LogVPNClosedInfo : LogConnectionInfo
    {
        public LogVPNClosedInfo(Connection connection, string dataSourceID, string repositoryID) : base(connection, dataSourceID, repositoryID, string.Empty)
        {
        }
    }

    /// <summary>An administration event (users, roles, vaults, licences, settings) for the audit log.</summary>
    public class LogAdministrationAuditInfo
    {
        /// <summary>
        /// Null name and details become empty. Only a UTC time is taken, unlike entry lines, which
        /// keep both local and UTC times.
        /// </summary>
        public LogAdministrationAuditInfo(string dataSourceID, ConnectionLogMessage connectionLogMessage, string name, string details)
        {
            DataSourceID = dataSourceID;
            ConnectionLogMessage = connectionLogMessage;
            Name = name ?? string.Empty;
            Details = details ?? string.Empty;
            DateTimeUtc = DateTime.UtcNow;
        }

        public string DataSourceID { get; set; }

        public ConnectionLogMessage ConnectionLogMessage { get; set; }

        public string Name { get; set; }

        public string Details { get; set; }

        public DateTime DateTimeUtc { get; set; }
    }

    /// <summary>A message for the server's own log.</summary>
    public class LogServerInfo
    {
        /// <summary>
        /// Title and message are never null afterward.
        /// </summary>
        public LogServerInfo(string title, string message, LogMessageCategory category, LogMessageType messageType, object messageID)
        {
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
            Category = category;
            MessageType = messageType;
            // Any object is accepted as the id and kept as its text; a boxed 42 becomes "42", and
            // null becomes empty.
            MessageID = messageID?.ToString() ?? string.Empty;
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public LogMessageCategory Category { get; set; }

        public LogMessageType MessageType { get; set; }

        public string MessageID { get; set; }
    }

    /// <summary>Which log lines of entries to read.</summary>
    public class LogFilter
    {
        /// <summary>
        /// Every criterion is nullable or a reference, so each one can be left unset independently.
        /// </summary>
        public Guid? ConnectionID { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Local and UTC bounds are separate properties; setting one does not fill the other.
        /// </summary>
        public DateTime? StartDateUTC { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string Message { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>Which administration log lines to read.</summary>
    public class LogAdministrationFilter
    {
        public DateTime? StartDateUTC { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string UserName { get; set; }
    }

    /// <summary>Which log lines to delete (or back up before deleting): those older than a date.</summary>
    public class DeleteConnectionLogFilter
    {
        /// <summary>
        /// Only a UTC cutoff is offered, matching the UTC times stamped on each line.
        /// </summary>
        public DateTime? OlderThanUTC { get; set; }

        public Guid? ConnectionID { get; set; }

        /// <summary>
        /// Administration lines are a separate record type, so including them is a flag of its own.
        /// </summary>
        public bool IncludeAdministrationLogs { get; set; }
    }

    /// <summary>Which server log messages to read.</summary>
    public class LogServerFilter
    {
        public DateTime? StartDateUTC { get; set; }

        public DateTime? EndDateUTC { get; set; }

        /// <summary>
        /// Server messages are filtered by vault id, while entry lines are filtered by entry id.
        /// </summary>
        public string RepositoryID { get; set; }

        public string Message { get; set; }
    }

    /// <summary>Which session recordings to list.</summary>
    public class SessionRecordingFilter
    {
        /// <summary>
        /// The id is nullable, so a filter can cover the recordings of every entry.
        /// </summary>
        public Guid? ConnectionID { get; set; }

        public DateTime? StartDateUTC { get; set; }

        public DateTime? EndDateUTC { get; set; }
    }
}
