/*
 * Handles session recording for connections. It resolves whether to record, in which format and to
 * which directory from a connection, its inherited groups and the root connection, and it builds
 * the recording file name. It writes a sidecar info file next to each recording and later copies
 * finished recordings out of a local folder. ResolveSessionRecordingPath must run before Save for
 * the same connection log ID. It stores "destination;localFolder" in CurrentRecordingPathsList,
 * and Save reads and removes that entry through GetResolvedSessionRecordingPath. The .rfi files
 * written by CreateRecordingInfo are what GetLocalSessionRecordingFiles loads, each paired with
 * the data file of the same base name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SessionRecordingManager
    {
        /// <summary>
        /// Extension used by GetExtensionFromRecordingType for every recording type other than
        /// Video and SSH.
        /// </summary>
        public const string DATA_FILENAME_EXTENSION = ".dat";

        /// <summary>
        /// Extension of the sidecar info file; CreateRecordingInfo writes files with it and
        /// GetLocalSessionRecordingFiles finds them with the pattern "*.rfi".
        /// </summary>
        public const string INFO_FILENAME_EXTENSION = ".rfi";

        /// <summary>
        /// Maps a connection log ID to "destinationDirectory;localDirectory".
        /// ResolveSessionRecordingPath removes any existing entry for the key before adding, so
        /// there is at most one per ID. GetResolvedSessionRecordingPath removes the entry when it
        /// reads it, so each resolved path can be consumed only once.
        /// </summary>
        public static List<KeyValuePair<string, string>> CurrentRecordingPathsList = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Outcome of copying one recording. Result reports success, and StorageType tells
        /// SaveSessionRecordingEntry whether a data source log entry is still needed.
        /// </summary>
        public class SessionRecordingDocumentData
        {
            public bool Result { get; set; }

            public string StorageSettings { get; set; }

            public SessionRecordingStorageType StorageType { get; set; }


            public SessionRecordingDocumentData(bool result)
            {
                this.Result = result;
            }
        }

        public static bool SupportSessionRecording { get { return false; } }
        /// <summary>
        /// False when the connection service is neither ready nor offline, or when a private
        /// connection service is current; otherwise the UseSessionRecording role right decides.
        /// </summary>
        public static bool CanViewSessionRecordings
        {
            get
            {
                if (ConnectionService.IsReadyOrOffline == false)
                {
                    return false;
                }

                if (PrivateConnectionService.IsCurrent)
                {
                    return false;
                }

                return SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.UseSessionRecording);
            }
        }

        /// <summary>
        /// Writes the info file for an existing recording. FileInfo.Length throws when fileName
        /// does not exist, and a null hashValue makes ToBase64String throw. Both cases land in the
        /// catch, are logged silently and leave no info file. All numbers are stored as strings.
        /// The info file takes the recording's directory and base name with the .rfi extension, for
        /// example /rec/a.webm gives /rec/a.rfi.
        /// </summary>
        public static void CreateRecordingInfo(string connectionID, string repositoryID, string connectionLogID, int itemIndex, SessionRecordingType recordingType, string fileName, int startTime, int duration, byte[] hashValue, string host, int connectionType)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                long fileSize = fileInfo.Length;

                var info = new SessionRecordingInfo();
                info.RecordingType = recordingType;
                info.Host = host;
                info.SetAttribute("ConnectionID", connectionID);
                info.SetAttribute("RepositoryID", repositoryID);
                info.SetAttribute("ConnectionLogID", connectionLogID);
                info.SetAttribute("ItemIndex", itemIndex.ToString());
                info.SetAttribute("StartTime", startTime.ToString());
                info.SetAttribute("Duration", duration.ToString());
                info.SetAttribute("FileSize", fileSize.ToString());
                info.SetAttribute("HashValue", Convert.ToBase64String(hashValue));
                info.SetAttribute("ConnectionType", connectionType.ToString());

                string directoryName = Path.GetDirectoryName(fileName);
                FileUtils.EnsureDirectoryExists(directoryName);
                SerializationManager.SaveObjectToFile(FileUtils.Combine(directoryName, Path.GetFileNameWithoutExtension(fileName) + INFO_FILENAME_EXTENSION), info);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Builds the full recording path from a directory template and the connection's file name
        /// settings. A missing connection yields (null, false, false). A null name, which comes
        /// from a cancelled prompt or a mode with no case, yields (null, false, true). Otherwise
        /// the second flag tells whether the combined path is non-blank.
        /// </summary>
        public static FormatFileNameResult FormatFileName(string path, string connectionID, string connectionLogID, SessionRecordingType recordingType)
        {
            Connection connection = ConnectionService.FindConnection(connectionID);
            if (connection == null)
            {
                return new FormatFileNameResult(null, false, false);
            }

            string fileName = string.Empty;
            string extension = GetExtensionFromRecordingType(recordingType);

            string customFileName = connection.Recording.CustomFileName;
            bool customPromptForName = connection.Recording.CustomPromptForName;
            SessionRecordingFileNameMode fileNameMode = connection.Recording.FileNameMode;
            // DataSourceSetting takes the naming rule from the root connection, the explicit modes
            // use the connection itself, and Inherit consults the inherited groups. FileNameMode
            // values not listed leave fileName empty, which triggers the timestamp fallback below.
            switch (fileNameMode)
            {
                case SessionRecordingFileNameMode.DataSourceSetting:
                    fileName = FormatFileNameNoInherit(RootConnectionManager.RootConnection, extension, connectionLogID, connection.NameExpanded);
                    break;
                case SessionRecordingFileNameMode.TimestampOnly:
                case SessionRecordingFileNameMode.ConnectionLogID:
                case SessionRecordingFileNameMode.ConnectionNameAndTimestamp:
                case SessionRecordingFileNameMode.CustomName:
                    fileName = FormatFileNameNoInherit(connection, extension, connectionLogID, connection.NameExpanded);
                    break;

                case SessionRecordingFileNameMode.Inherit:
                    var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    // The loop never breaks, so each group with a usable mode overwrites fileName
                    // and the last such group in the array wins. If a group with CustomName and
                    // prompting matches, the prompt is shown for it even when a later group
                    // replaces the result.
                    foreach (var group in inheritedGroups)
                    {
                        if (group == null)
                        {
                            continue;
                        }

                        SessionRecordingFileNameMode fileNameModeInherited = group.Recording.FileNameMode;
                        switch (fileNameModeInherited)
                        {
                            case SessionRecordingFileNameMode.TimestampOnly:
                            case SessionRecordingFileNameMode.ConnectionLogID:
                            case SessionRecordingFileNameMode.ConnectionNameAndTimestamp:
                            case SessionRecordingFileNameMode.CustomName:
                                // The name always uses the recording connection's own name, even
                                // though the rule comes from the group.
                                fileName = FormatFileNameNoInherit(group, extension, connectionLogID, connection.NameExpanded);
                                break;
                            case SessionRecordingFileNameMode.DataSourceSetting:
                                // FormatFileNameNoInherit has no case for DataSourceSetting, so a
                                // root connection set to that mode returns null here. That null is
                                // then treated like a cancelled prompt.
                                fileName = FormatFileNameNoInherit(RootConnectionManager.RootConnection, extension, connectionLogID, connection.NameExpanded);
                                break;
                        }
                    }

                    break;
            }

            // A null name can also come from a blank answer to the name prompt; the true third
            // flag reports this apart from a missing connection.
            if (fileName == null)
            {
                return new FormatFileNameResult(null, false, true);
            }

            // Empty means no mode produced a name. The "s" format yields yyyy-MM-ddTHH:mm:ss in
            // UTC, and the colons become hyphens, so the result looks like
            // "Web_yyyy-MM-ddTHH-mm-ss.webm".
            if (fileName == string.Empty)
            {
                fileName = connection.NameExpanded + "_" + DateTime.UtcNow.ToString("s").Replace(":", "-") + extension;
            }

            // Variables are expanded before sanitising so substituted values are cleaned too.
            // Invalid path characters become '_' and invalid file name characters become '-',
            // using the platform's character sets.
            path = VariableManager.ReplaceVariables(path, connection);
            if (!string.IsNullOrEmpty(path))
            {
                foreach (char c in Path.GetInvalidPathChars())
                {
                    path = path.Replace(c, '_');
                }
            }

            fileName = VariableManager.ReplaceVariables(fileName, connection);
            if (!string.IsNullOrEmpty(fileName))
            {
                foreach (char variable in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(variable, '-');
                }
            }

            string filePath = FileUtils.Combine(path, fileName);
            return new FormatFileNameResult(filePath, !string.IsNullOrWhiteSpace(filePath), false);
        }

        /// <summary>
        /// Applies one connection's own naming rule with no further inheritance. Inherit and
        /// TimestampOnly both give name plus UTC timestamp, while ConnectionNameAndTimestamp gives
        /// the bare name. Modes without a case, and a blank prompt answer, return null.
        /// </summary>
        private static string FormatFileNameNoInherit(Connection connection, string extension, string connectionLogId, string originalConnectionName)
        {
            string fileName = null;

            string customFileName = connection.Recording.CustomFileName;
            bool customPromptForName = connection.Recording.CustomPromptForName;
            SessionRecordingFileNameMode fileNameMode = connection.Recording.FileNameMode;

            switch (fileNameMode)
            {
                case SessionRecordingFileNameMode.Inherit:
                case SessionRecordingFileNameMode.TimestampOnly:
                    fileName = originalConnectionName + "_" + DateTime.UtcNow.ToString("s").Replace(":", "-") + extension;
                    break;
                case SessionRecordingFileNameMode.ConnectionNameAndTimestamp:
                    fileName = originalConnectionName + extension;
                    break;

                case SessionRecordingFileNameMode.CustomName:
                    if (customPromptForName)
                    {
                        // The configured custom name is handed to the prompt; a blank or
                        // whitespace answer makes the whole FormatFileName call return its
                        // cancelled result.
                        string result = UIService.ShowRecordingFileNamePrompt(customFileName);
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            return null;
                        }
                        else
                        {
                            fileName = result + extension;
                        }
                    }
                    else
                    {
                        // A null customFileName concatenates as empty, giving just the extension,
                        // for example ".webm". That is not empty, so the timestamp fallback is not
                        // used.
                        fileName = customFileName + extension;
                    }

                    break;
                case SessionRecordingFileNameMode.ConnectionLogID:
                    // For example log ID "abc" with an SSH recording gives "abc.trp".
                    fileName = connectionLogId + extension;
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Video maps to ".webm", SSH to ".trp" and any other type to ".dat".
        /// GetLocalSessionRecordingFiles uses the same mapping to locate a recording's data file
        /// from its info file, so changing a value stops existing local recordings from being
        /// paired.
        /// </summary>
        public static string GetExtensionFromRecordingType(SessionRecordingType recordingType)
        {
            string extension = DATA_FILENAME_EXTENSION;
            switch (recordingType)
            {
                case SessionRecordingType.Video:
                    extension = ".webm";
                    break;
                case SessionRecordingType.SSH:
                    extension = ".trp";
                    break;
            }
            return extension;
        }

        /// <summary>
        /// When no entry matches, FirstOrDefault returns a default pair whose Key is null. Every
        /// matching entry is removed, so a second call for the same ID returns null.
        /// </summary>
        public static string GetResolvedSessionRecordingPath(string logID)
        {
            KeyValuePair<string, string> result = CurrentRecordingPathsList.FirstOrDefault(c => c.Key == logID);
            if (result.Key == null)
            {
                return null;
            }

            CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
            return result.Value;
        }

        /// <summary>
        /// The data source argument is ignored; only the edition decides.
        /// </summary>
        public static bool IsSupported(BaseConnectionDataSource dataSource)
        {
            return RegistrationService.IsEnterpriseEdition;
        }

        /// <summary>
        /// Recording counts as enabled only when the resolved mode is AlwaysAsk or AlwaysRecord; a
        /// null connection gives false.
        /// </summary>
        public static bool HasSessionRecordingEnabled(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            var mode = ResolveSessionRecordingMode(connection);
            return mode == SessionRecordingMode.AlwaysAsk || mode == SessionRecordingMode.AlwaysRecord;
        }

        public static void Play(string connectionLogID, int itemIndex)
        {

        }

        /// <summary>
        /// Inherit returns the root connection's mode as it is, without resolving it further.
        /// DataSourceSetting and ConnectionSetting scan the inherited groups from the last element
        /// to the first. The first group with an explicit mode decides, a group set to Inherit
        /// yields the root's mode, and groups set to the two setting modes are skipped. For
        /// example, groups [A: ConnectionSetting, B: AlwaysRecord] give AlwaysRecord from B.
        /// </summary>
        public static SessionRecordingMode ResolveSessionRecordingMode(Connection connection)
        {
            if (connection == null)
            {
                return SessionRecordingMode.Never;
            }

            var mode = connection.Recording.Mode;

            Connection rootConnection = RootConnectionManager.RootConnection;

            switch (mode)
            {
                case SessionRecordingMode.Inherit:
                    return rootConnection.Recording.Mode;

                case SessionRecordingMode.DataSourceSetting:
                case SessionRecordingMode.ConnectionSetting:
                    var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

                    for (int loop = inheritedGroups.Length - 1; loop > -1; loop--)
                    {
                        Connection group = inheritedGroups[loop];

                        if (group == null)
                        {
                            continue;
                        }

                        switch (group.Recording.Mode)
                        {
                            case SessionRecordingMode.Inherit:
                                return rootConnection.Recording.Mode;

                            case SessionRecordingMode.AlwaysAsk:
                            case SessionRecordingMode.AlwaysRecord:
                            case SessionRecordingMode.Never:
                                return group.Recording.Mode;
                        }
                    }
                    break;

                case SessionRecordingMode.AlwaysAsk:
                case SessionRecordingMode.AlwaysRecord:
                case SessionRecordingMode.Never:
                    return mode;
            }

            // Reached when no group decides or the mode has no case; recording then defaults to
            // off.
            return SessionRecordingMode.Never;
        }

        /// <summary>
        /// Follows the same pattern as ResolveSessionRecordingMode: Inherit takes the root's target
        /// unresolved, the setting modes defer to the groups, and explicit targets are returned as
        /// they are. A null connection or an unknown value gives ConnectionOnly.
        /// </summary>
        public static SessionRecordingTarget ResolveSessionRecordingTarget(Connection connection)
        {
            if (connection == null)
            {
                return SessionRecordingTarget.ConnectionOnly;
            }

            var target = connection.Recording.SessionRecordingTarget;
            Connection rootConnection = RootConnectionManager.RootConnection;

            switch (target)
            {
                case SessionRecordingTarget.InheritFromAncestor:
                    return rootConnection.Recording.SessionRecordingTarget;

                case SessionRecordingTarget.DataSourceSetting:
                case SessionRecordingTarget.ConnectionSetting:
                    return GetInheritedRecordingTarget(connection);

                case SessionRecordingTarget.ConnectionOnly:
                case SessionRecordingTarget.InheritSubconnections:
                    return target;
            }

            return SessionRecordingTarget.ConnectionOnly;
        }

        /// <summary>
        /// Scans groups from the last element to the first. The first group with an explicit target
        /// decides, InheritFromAncestor returns the root's target, and groups with other values are
        /// skipped. When none decides, the result is ConnectionOnly.
        /// </summary>
        public static SessionRecordingTarget GetInheritedRecordingTarget(Connection connection)
        {
            Connection rootConnection = RootConnectionManager.RootConnection;
            var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

            for (int loop = inheritedGroups.Length - 1; loop > -1; loop--)
            {
                Connection group = inheritedGroups[loop];

                if (group == null)
                {
                    continue;
                }

                switch (group.Recording.SessionRecordingTarget)
                {
                    case SessionRecordingTarget.ConnectionOnly:
                    case SessionRecordingTarget.InheritSubconnections:
                        return group.Recording.SessionRecordingTarget;

                    case SessionRecordingTarget.InheritFromAncestor:
                        return rootConnection.Recording.SessionRecordingTarget;
                }
            }

            return SessionRecordingTarget.ConnectionOnly;
        }

        /// <summary>
        /// The connection is dereferenced without a null check. The SSH text format is chosen only
        /// for SSH or RemoteSessionLogging connections when the data source setting asks for it;
        /// everything else records video.
        /// </summary>
        public static SessionRecordingType ResolveSessionRecordingType(Connection connection)
        {
            if (connection.ConnectionType == ConnectionType.SSH || connection.ConnectionType == ConnectionType.RemoteSessionLogging)
            {
                if (ConnectionManager.DataSourceSettings.SSHSessionRecordingType == SessionRecordingType.SSH)
                {
                    return SessionRecordingType.SSH;
                }
            }

            return SessionRecordingType.Video;
        }

        /// <summary>
        /// Picks the destination directory and stores it with the local recording folder under the
        /// log ID for Save. CustomDirectory uses the connection's own destination. Inherit uses the
        /// root's destination only when the root is CustomDirectory with a non-empty destination.
        /// The setting modes consult the groups. If no directory results, the first recording data
        /// directory is the fallback, and when that is missing nothing is stored and Save later
        /// reports an error.
        /// </summary>
        public static void ResolveSessionRecordingPath(string connectionID, string logID, string localFile)
        {
            Connection connection = ConnectionService.FindConnection(connectionID);

            if (connection == null)
            {
                return;
            }

            string path = string.Empty;
            Connection rootConnection = RootConnectionManager.RootConnection;

            SessionRecordingDirectoryMode directoryMode = connection.Recording.DirectoryMode;
            switch (directoryMode)
            {
                case SessionRecordingDirectoryMode.Inherit:
                    {
                        if (rootConnection.Recording.DirectoryMode == SessionRecordingDirectoryMode.CustomDirectory && !string.IsNullOrEmpty(rootConnection.Recording.Destination))
                        {
                            path = rootConnection.Recording.Destination;
                        }
                    }
                    break;
                case SessionRecordingDirectoryMode.DataSourceSetting:
                case SessionRecordingDirectoryMode.ConnectionSetting:
                    {
                        var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                        bool stop = false;

                        // Groups are scanned from the last element to the first. The first group
                        // set to CustomDirectory or Inherit ends the scan; other groups are
                        // skipped.
                        for (int loop = inheritedGroups.Length - 1; loop > -1; loop--)
                        {
                            Connection group = inheritedGroups[loop];

                            if (group == null)
                            {
                                continue;
                            }

                            SessionRecordingDirectoryMode directoryModeInherited = group.Recording.DirectoryMode;
                            switch (directoryModeInherited)
                            {
                                case SessionRecordingDirectoryMode.CustomDirectory:
                                    {
                                        // The group's destination is taken even when empty; an
                                        // empty value falls through to the default recording
                                        // directory below.
                                        path = group.Recording.Destination;
                                        stop = true;
                                    }
                                    break;
                                case SessionRecordingDirectoryMode.Inherit:
                                    {
                                        if (rootConnection.Recording.DirectoryMode == SessionRecordingDirectoryMode.CustomDirectory
                                            && !string.IsNullOrEmpty(rootConnection.Recording.Destination))
                                        {
                                            path = rootConnection.Recording.Destination;
                                        }

                                        stop = true;
                                    }
                                    break;
                            }

                            // The break inside the inner switch leaves only the switch, so this
                            // flag is what ends the loop.
                            if (stop)
                            {
                                break;
                            }
                        }
                    }
                    break;
                case SessionRecordingDirectoryMode.CustomDirectory:
                    {
                        if (!string.IsNullOrEmpty(connection.Recording.Destination))
                        {
                            path = connection.Recording.Destination;
                        }
                    }
                    break;
            }

            if (string.IsNullOrEmpty(path) == false)
            {
                path = VariableManager.ReplaceVariables(path, connection);
                if (!string.IsNullOrEmpty(path))
                {
                    foreach (char c in Path.GetInvalidPathChars())
                    {
                        path = path.Replace(c, '_');
                    }
                }

                if (string.IsNullOrEmpty(path) == false)
                {
                    CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
                    // Save splits this value on ';', drops empty parts and requires exactly two. A
                    // ';' inside either path, or an empty localFile, therefore makes Save fail
                    // with an error.
                    CurrentRecordingPathsList.Add(new KeyValuePair<string, string>(logID, path + ";" + localFile));

                    return;
                }
            }

            string path2 = string.Empty;
            // Only the first configured recording data directory is used.
            string[] paths = FileService.RecordingDataDirectories.ToArray();

            if (!ArrayUtils.IsNullOrEmpty(paths))
            {
                path2 = paths[0];
            }

            if (!string.IsNullOrEmpty(path2))
            {
                CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
                CurrentRecordingPathsList.Add(new KeyValuePair<string, string>(logID, path2 + ";" + localFile));
            }
        }

        /// <summary>
        /// Copies every recording found in the local folder to the resolved destination and then
        /// removes the local copies. The stored path entry is consumed even when saving fails. One
        /// failed item does not stop the others; it only keeps its local files and leads to a
        /// single error message at the end. An empty or missing local folder counts as all saved,
        /// so the folder is deleted.
        /// </summary>
        public static void Save(string connectionID, string repositoryID, string connectionLogID, BaseConnectionDataSource dataSource)
        {
            if (IsSupported(dataSource) == false)
            {
                return;
            }

            bool allItemSaved = true;

            string paths = GetResolvedSessionRecordingPath(connectionLogID);

            if (string.IsNullOrEmpty(paths))
            {
                LogManager.LogSilentError("Unable to save the recording, the paths are empty.");
                UIService.ShowErrorMessage(Properties.MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);
                return;
            }

            // For example "/dest;/tmp/rec" gives ["/dest", "/tmp/rec"].
            var array = paths.Split(new string[]{";"},StringSplitOptions.RemoveEmptyEntries);
            if (array.Length != 2)
            {
                LogManager.LogSilentError("Unable to save the recording, wrong path length.");
                UIService.ShowErrorMessage(Properties.MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);
                return;
            }

            var path = array[0];
            var localPath = array[1];

            foreach (var info in GetLocalSessionRecordingFiles(localPath))
            {
                // Default is always passed, so the storage type comes from the data source
                // settings.
                SessionRecordingDocumentData sessionRecordingDocumentData = SaveSessionRecordingDocument(info,SessionRecordingStorageType.Default, path);
                if (sessionRecordingDocumentData.Result)
                {
                    if (SaveSessionRecordingEntry( info, sessionRecordingDocumentData, dataSource))
                    {
                        // Local files are deleted only after both the copy and the entry succeed,
                        // so a failed item stays on disk.
                        DeleteLocalSessionRecordingInfo(info);
                    }
                    else
                    {
                        LogManager.LogSilentError("Unable to save recording: SaveSessionRecordingEntry returned false.");
                        allItemSaved = false;
                    }
                }
                else
                {
                    LogManager.LogSilentError("Unable to save recording: sessionRecordingDocumentData result is false.");
                    allItemSaved = false;
                }
            }

            if (allItemSaved)
            {
                FileUtils.DeleteDirectory(localPath, true);// The directory should be empty, but removing items might have failed at this point.
            }
            else
            {
                UIService.ShowErrorMessage(Properties.MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);
            }
        }

        /// <summary>
        /// Deletes the two local files whose paths GetLocalSessionRecordingFiles stored as
        /// attributes. Both deletes share one try, so an exception on the info file skips the data
        /// file; it is logged at debug level and does not stop Save.
        /// </summary>
        private static void DeleteLocalSessionRecordingInfo(SessionRecordingInfo info)
        {
            if (info == null)
            {
                return;
            }

            try
            {
                string infoFileName = info.GetAttribute("LocalInfoFileName");
                if (File.Exists(infoFileName))
                {
                    File.Delete(infoFileName);
                }

                string dataFileName = info.GetAttribute("LocalDataFileName");
                if (File.Exists(dataFileName))
                {
                    File.Delete(dataFileName);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Loads each .rfi file in the folder. An info file that fails to load (null) is deleted
        /// and skipped. Each loaded info gets the paths of its info file and its data file as
        /// attributes, where the data file is the info path with the type's extension:
        /// /tmp/rec/x.rfi for a Video recording gives /tmp/rec/x.webm. The data file's existence is
        /// not checked here.
        /// </summary>
        private static SessionRecordingInfo[] GetLocalSessionRecordingFiles(string localPath)
        {
            string path = localPath;

            if (!Directory.Exists(path))
            {
                LogManager.LogDebug("GetLocalSessionRecordingFiles: Path doesn't exist.");
                return new SessionRecordingInfo[0];
            }

            string[] sessionRecordingInfoFiles = Directory.GetFiles(path, "*" + INFO_FILENAME_EXTENSION);
            List<SessionRecordingInfo> infos = new List<SessionRecordingInfo>();

            foreach (string sessionRecordingInfoFile in sessionRecordingInfoFiles)
            {
                SessionRecordingInfo info = SerializationManager.LoadObjectFromFile<SessionRecordingInfo>(sessionRecordingInfoFile);

                if (info == null)
                {
                    try
                    {
                        File.Delete(sessionRecordingInfoFile);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                else
                {
                    info.SetAttribute("LocalInfoFileName", sessionRecordingInfoFile);

                    info.SetAttribute("LocalDataFileName", Path.ChangeExtension(sessionRecordingInfoFile, GetExtensionFromRecordingType(info.RecordingType)));

                    infos.Add(info);
                }
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Default storage resolves to the data source setting, and when that is also Default it
        /// resolves to FileSystemCustom. Only FileSystemCustom is handled; any other type returns a
        /// failed result. Both the data file and the info file are copied to the destination
        /// directory.
        /// </summary>
        private static SessionRecordingDocumentData SaveSessionRecordingDocument(SessionRecordingInfo info, SessionRecordingStorageType storageType, string sessionRecordingPath)
        {        	
            if (storageType == SessionRecordingStorageType.Default)
            {
                storageType = DataSourceService.DataSourceSettings.RecordingStorageType;

                if (storageType == SessionRecordingStorageType.Default)
                {
                    storageType = SessionRecordingStorageType.FileSystemCustom;
                }
            }


            if (storageType == SessionRecordingStorageType.FileSystemCustom)
            {
                string customPath = sessionRecordingPath;

				if (string.IsNullOrEmpty(customPath))
				{
					LogManager.LogSilentError("Unable to save the recording, the path is empty.");
					return new SessionRecordingDocumentData(false);
				}

                try
                {
                    FileUtils.CreateDirectory(customPath);

                    string dataFileName = info.GetAttribute("LocalDataFileName");
                    string dataFileNameWithoutExtension = Path.GetFileNameWithoutExtension(dataFileName);
                    string dataExtension = Path.GetExtension(dataFileName);
                    string dataDestFile = FileUtils.Combine(customPath, Path.GetFileName(dataFileName));

                    string infoFileName = info.GetAttribute("LocalInfoFileName");
                    string infoExtension = Path.GetExtension(infoFileName);
                    string infoDestFile = FileUtils.Combine(customPath, Path.GetFileName(infoFileName));

                    // Both names get the same numbered suffix until neither exists, so the pair
                    // keeps one base name. For example, when x.webm exists the pair becomes
                    // x_(1).webm and x_(1).rfi, then x_(2).
                    int ptr = 1;
                    while (File.Exists(dataDestFile) || File.Exists(infoDestFile))
                    {
                        string uniqueFileName = String.Format("{0}_({1})", dataFileNameWithoutExtension, ptr++);
                        dataDestFile = Path.Combine(customPath, uniqueFileName + dataExtension);
                        infoDestFile = Path.Combine(customPath, uniqueFileName + infoExtension);
                    }

                    // File.Copy without overwrite would throw on an existing target; the loop
                    // above avoids that. If the info copy throws after the data copy, the data
                    // file stays at the destination and the result is false.
                    File.Copy(dataFileName, dataDestFile);
                    File.Copy(infoFileName, infoDestFile);

                    // This runs inside the try, so an exception while opening the folder also
                    // makes the result false even though both files were copied.
                    if (OptionService.Options.AutomaticallyOpenFileLocationAfterSessionRecording)
                    {
	                    string dir = Path.GetDirectoryName(dataDestFile);
	                    if (dir != null)
		                    System.Diagnostics.Process.Start(dir);
                    }

                    // FileSystemCustom tells SaveSessionRecordingEntry that no data source entry
                    // is needed.
                    return new SessionRecordingDocumentData(true)
                    {
                        StorageType = SessionRecordingStorageType.FileSystemCustom,
                    };
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }

                return new SessionRecordingDocumentData(false);
            }

			return new SessionRecordingDocumentData(false);		                           
        }

		/// <summary>
		/// A null data source returns false before the storage type is checked, even for file
		/// system storage. FileSystemCustom needs no entry. Any other type stores a copy of the
		/// info with StorageType saved as its integer value through the data source log.
		/// </summary>
		private static bool SaveSessionRecordingEntry(SessionRecordingInfo info, SessionRecordingDocumentData documentData, BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            if (documentData.StorageType == SessionRecordingStorageType.FileSystemCustom)
            {
                return true;
            }

            var recordingInfo = new SessionRecordingInfo(info);

            recordingInfo.SetAttribute("StorageType",((int) documentData.StorageType).ToString());

            return dataSource.Log.SaveRecording(recordingInfo);
        }
    }
}
