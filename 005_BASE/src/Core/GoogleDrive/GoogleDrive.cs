/*
 * Wraps a Google Drive v3 service built from a stored refresh token and exposes file operations:
 * listing, copying, moving, renaming, deleting, creating folders, and synchronous or background
 * upload and download. The constructor exchanges the refresh token for an access token at once and
 * records the outcome in IsConnected; the Drive calls after it rely on GoogleDriveService having
 * been created. Background transfers are tracked as GoogleDriveTransferAction objects: they enter
 * CurrentActions when started, are looked up by ActionID inside the library's callbacks, and are
 * moved to CompletedActions with a result before Completed fires. Errors are not rethrown; they
 * are logged through LogManager and appended to Logs, and methods with a return value then give
 * null or an empty list.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Upload;
using File = Google.Apis.Drive.v3.Data.File;
using Permission = Google.Apis.Drive.v3.Data.Permission;
#endregion Namespaces

namespace RemoteDesktopManager.GoogleDrive
{
    public class GoogleDriveClient : IDisposable
    {
        #region Constants

        /// <summary>
        /// Requests the full Drive scope and is handed to the authorization flow built in the
        /// constructor; being a public static array, it is shared by every client instance.
        /// </summary>
        public static string[] Scopes = {Google.Apis.Drive.v3.DriveService.Scope.Drive};
        
        public static string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";

        public static string RedirectUri = "http://127.0.0.1";

        /// <summary>
        /// NewDir sets this type on the new entry, and GoogleDriveFileHelper.IsFolder is used by
        /// List to split folders from files.
        /// </summary>
        public static string FolderMimeType = "application/vnd.google-apps.folder";

        /// <summary>
        /// Both uploads use this value twice: as the metadata MimeType and as the content type of
        /// the media upload.
        /// </summary>
        public static string DefaultMimeType = "application/unknown";
        #endregion Constants

        #region Events
        /// <summary>
        /// Raised once a background transfer has been given its result and moved from
        /// CurrentActions to CompletedActions.
        /// </summary>
        public event System.Action<GoogleDriveAction> Completed;
        /// <summary>
        /// Raised from the library's progress callbacks, not from the call that started the
        /// transfer.
        /// </summary>
        public event System.Action<GoogleDriveTransferAction> ProgressChanged;
        #endregion Events

        #region Properties
        /// <summary>
        /// Collects the full text of every caught exception, because most methods swallow errors;
        /// nothing here clears it.
        /// </summary>
        public StringBuilder Logs { get; private set; }
        public List<GoogleDriveAction> CompletedActions { get; private set; }
        /// <summary>
        /// Holds background transfers from start until their success or failure callback removes
        /// them; Abort and AbortAll search this list.
        /// </summary>
        public List<GoogleDriveAction> CurrentActions { get; private set; }
        public DriveService GoogleDriveService { get; private set; }

        /// <summary>
        /// True only when the token refresh and service creation both succeed; Dispose sets it back
        /// to false.
        /// </summary>
        public bool IsConnected { get; private set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// The credential is built from the refresh token alone, and an access token is fetched
        /// straight away, so a bad token, client ID or network failure shows up here. In that case
        /// IsConnected is false and GoogleDriveService stays null.
        /// </summary>
        public GoogleDriveClient(string refreshToken, string clientID, string clientSecret = null)
        {
            // The lists and Logs are created before the try block so the catch below can append to
            // Logs and callers can still read them after a failed connection.
            CurrentActions = new List<GoogleDriveAction>();
            CompletedActions = new List<GoogleDriveAction>();
            Logs = new StringBuilder();

            try
            {
                var secret = new ClientSecrets()
                {
                    ClientId = clientID,
                };

                // The secret is optional; without it the flow carries only the client ID.
                if (!string.IsNullOrEmpty(clientSecret))
                {
                    secret.ClientSecret = clientSecret;
                }

                var flow = new GoogleAuthorizationCodeFlow(
                    new GoogleAuthorizationCodeFlow.Initializer()
                    {
                        ClientSecrets = secret,
                        Scopes = Scopes
                    });

                var token = new TokenResponse()
                {
                    RefreshToken = refreshToken
                };

                var credentials = new UserCredential(flow, Environment.UserName, token);
                // Blocks until the token request ends; a failure arrives as an AggregateException
                // and is handled by the catch below.
                credentials.GetAccessTokenForRequestAsync(null, CancellationToken.None).Wait();
                
                GoogleDriveService = new DriveService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credentials,
                    ApplicationName = UIResources.lblRemoteDesktopManager
                });

                IsConnected = true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
                IsConnected = false;
            }
        }
        #endregion Constructors

        #region Functions

        /// <summary>
        /// Cancels the token of the first current action whose ActionID matches; an unknown ID does
        /// nothing. The action stays in CurrentActions until its transfer callbacks take it out.
        /// </summary>
        public void Abort(string id)
        {
            foreach (var action in CurrentActions)
            {
                if (action?.CancellationTokenSource == null || action.ActionID != id) continue;
                action.CancellationTokenSource.Cancel(false);
                break;
            }
        }

        /// <summary>
        /// Cancels every tracked action that has a token source, without removing any entry from
        /// CurrentActions.
        /// </summary>
        public void AbortAll()
        {
            foreach (var action in CurrentActions)
            {
                if (action?.CancellationTokenSource == null) continue;
                action.CancellationTokenSource.Cancel(false);
            }
        }
        
        public void Copy(File item, string folderID)
        {
            try
            {
                // The request body sets only Parents, so the copy is placed in folderID; the
                // returned metadata is discarded.
                var request = GoogleDriveService.Files.Copy(new File() {Parents = new List<string>() {folderID}}, item.Id);
                request.Fields = "id, parents";
                request.Execute();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        public void Delete(string itemID)
        {
            try
            {
                // Errors such as an unknown ID are logged and swallowed, so the caller gets no
                // sign of failure apart from Logs.
                GoogleDriveService.Files.Delete(itemID).Execute();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        public void Dispose()
        {
            // The null-conditional call covers a constructor that failed before the service was
            // created.
            GoogleDriveService?.Dispose();

            IsConnected = false;
        }

        /// <summary>
        /// Starts a download in the background and returns its tracking action at once, or null if
        /// the setup throws. The result is reported later through ProgressChanged and Completed,
        /// not through this return value.
        /// </summary>
        public GoogleDriveTransferAction Download(File file, bool needsExport, string downloadFolder, string overrideFilename = "")
        {
            try
            {
                GoogleDriveFileHelper.IDriveDownloader downloader = null;
                // With needsExport, the content comes from Files.Export in the format
                // GetExportMimeType picks from the file's own type and export links; otherwise it
                // comes from Files.Get.
                if (needsExport)
                {
                    downloader = new GoogleDriveFileHelper.GoogleDriveDownloader(GoogleDriveService.Files.Export(file.Id, GoogleDriveFileHelper.GetExportMimeType(file.MimeType, file.ExportLinks)));
                }
                else
                {
                    downloader = new GoogleDriveFileHelper.GoogleDriveExporter(GoogleDriveService.Files.Get(file.Id));
                }
                
                // Without an override, Path.GetFileName keeps only the last segment of the Drive
                // name, for example "a/b.txt" becomes "b.txt".
                string filePath = Path.Combine(downloadFolder, string.IsNullOrEmpty(overrideFilename)? Path.GetFileName(file.Name): overrideFilename);

                // The whole download is buffered in memory and written to disk only when the
                // Completed status arrives.
                MemoryStream stream = new MemoryStream();
                Guid actionId = Guid.NewGuid();
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                GoogleDriveTransferAction action = new GoogleDriveTransferAction(actionId.ToString(), GoogleDriveActionType.Transfer,
                GoogleDriveTransferType.Download, file.Name);
                action.CancellationTokenSource = cancellationTokenSource;
                // The action is registered before the handler is attached and the download
                // started, so the callbacks below can find it by ID.
                CurrentActions.Add(action);

                downloader.MediaDownloader.ProgressChanged += progress =>
                {
                    switch (progress.Status)
                    {
                        case Google.Apis.Download.DownloadStatus.Downloading:
                            {
                                // The action is looked up by ID, so an action no longer in
                                // CurrentActions gets no further progress updates.
                                var action2 = CurrentActions.FirstOrDefault(a => a.ActionID == actionId.ToString());
                                if (action2 is GoogleDriveTransferAction transfer)
                                {
                                    // For 512 of 2048 bytes this stores Progress 512 and Size
                                    // 2048; a file without a reported size gives Size 0.
                                    transfer.UpdateProgress((ulong)progress.BytesDownloaded, (ulong)(file.Size ?? 0));
                                    ProgressChanged?.Invoke(transfer);
                                }
                                return;
                            }
                        case Google.Apis.Download.DownloadStatus.Completed:
                            {
                                // SaveStream writes and disposes the buffer before the action is
                                // completed, so Completed handlers find the file already on disk.
                                SaveStream(stream, filePath);
                                var action2 = CurrentActions.FirstOrDefault(a => a.ActionID == actionId.ToString());
                                if (action2 != null)
                                {
                                    action2.SetResult(new GoogleDriveResult(GoogleDriveResultType.Success));
                                    CurrentActions.Remove(action2);
                                    CompletedActions.Add(action2);
                                    Completed?.Invoke(action2);
                                }
                                return;
                            }
                        case Google.Apis.Download.DownloadStatus.Failed:
                            {
                                // On failure the buffer is released without writing any file, and
                                // the error text is null when the progress carries no exception.
                                stream.Dispose();
                                var action2 = CurrentActions.FirstOrDefault(a => a.ActionID == actionId.ToString());
                                if (action2 != null)
                                {
                                    action2.SetResult(new GoogleDriveResult(GoogleDriveResultType.Error, progress.Exception?.ToString()));
                                    CurrentActions.Remove(action2);
                                    CompletedActions.Add(action2);
                                    Completed?.Invoke(action2);
                                }
                                return;
                            }
                    }
                };

                // The returned task is not awaited; the outcome reaches callers only through the
                // ProgressChanged handler above.
                downloader.DownloadAsync(stream, cancellationTokenSource.Token);
                return action;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                Logs.Append(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Blocks until the download ends and reports whole percentages through progressAction;
        /// errors are logged, not thrown.
        /// </summary>
        public void DownloadSynchronous(File file, bool needsExport, string downloadFolder, Action<int> progressAction = null)
        {
            // From here on downloadFolder holds the target file path built from the folder and the
            // Drive name, and SaveStream writes to it.
            downloadFolder = Daldevel.Utils.FileUtils.Combine(downloadFolder, file.Name);

            try
            {
                GoogleDriveFileHelper.IDriveDownloader downloader = null;
                if (needsExport)
                {
                    downloader = new GoogleDriveFileHelper.GoogleDriveDownloader(GoogleDriveService.Files.Export(file.Id, GoogleDriveFileHelper.GetExportMimeType(file.MimeType, file.ExportLinks)));
                }
                else
                {
                    downloader = new GoogleDriveFileHelper.GoogleDriveExporter(GoogleDriveService.Files.Get(file.Id));
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    downloader.MediaDownloader.ProgressChanged += progress =>
                    {
                        switch (progress.Status)
                        {
                            case Google.Apis.Download.DownloadStatus.Downloading:
                                {
                                    // A null or zero size compares false, giving 0; otherwise 300
                                    // of 1200 bytes gives 0.25, reported as 25.
                                    double percent = file.Size > 0 ? (double)progress.BytesDownloaded / (double)file.Size : 0;
                                    progressAction?.Invoke((int)(percent * 100));

                                    return;
                                }
                            case Google.Apis.Download.DownloadStatus.Completed:
                                {
                                    progressAction?.Invoke(100);
                                    return;
                                }
                        }
                    };

                    // Waits for the download to end before writing the buffer to the target path.
                    downloader.DownloadAsync(stream).Wait();

                    // SaveStream disposes the stream, and the using block then disposes it again,
                    // which a MemoryStream allows.
                    SaveStream(stream, downloadFolder);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                Logs.Append(ex.ToString());
            }
        }

        /// <summary>
        /// Reads the whole local file into memory and uploads it into destinationDirectory, or into
        /// "root" when its Id is empty. A missing file does nothing, and a null
        /// destinationDirectory throws inside the try and is only logged.
        /// </summary>
        public void UploadSynchronous(string filePath, File destinationDirectory, Action<int> progressAction = null)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    File body = new File()
                    {
                        Name = Path.GetFileName(filePath),
                        MimeType = DefaultMimeType,
                        Parents = new List<string>()
                        {
                            string.IsNullOrEmpty(destinationDirectory.Id) ? "root": destinationDirectory.Id
                        }
                    };

                    var file = System.IO.File.ReadAllBytes(filePath);

                    using (MemoryStream stream = new MemoryStream(file))
                    {
                        var upload = GoogleDriveService.Files.Create(body, stream, DefaultMimeType);
                        // Allows the parent to be in a shared drive as well as in My Drive.
                        upload.SupportsTeamDrives = true;

                        upload.ProgressChanged += delegate (IUploadProgress x)
                        {
                            // The percentage is taken from the in-memory length; 262144 of 1048576
                            // bytes gives 25.
                            double percent = (double)x.BytesSent / (double)stream.Length;
                            progressAction?.Invoke((int)(percent * 100));
                        };

                        // Reports 100 when the server returns the metadata of the created file.
                        upload.ResponseReceived += delegate (File x)
                        {
                            progressAction?.Invoke(100);
                        };

                        var uploadProgress = upload.UploadAsync().Result;
                        if (uploadProgress.Status == UploadStatus.Failed)
                        {
                            // A Failed status is turned into an exception so the catch below logs
                            // it; IOException is used when the progress carries none.
                            throw uploadProgress.Exception ?? new IOException("Upload failed.");
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the direct children of directoryID, or of "root" when it is empty, with folders
        /// first and files after, each sorted by name. On error the list is empty, so Logs is the
        /// only way to tell a failure from an empty folder.
        /// </summary>
        public List<File> List(string directoryID)
        {
            try
            {
                var listRequest = GoogleDriveService.Files.List();
                // Backslashes are doubled before quotes are escaped so the query string literal
                // stays valid; escaping in the other order would double the backslash added for
                // each quote. An ID a'b becomes a\'b.
                var parentID = (string.IsNullOrEmpty(directoryID) ? "root" : directoryID).Replace("\\", "\\\\").Replace("'", "\\'");
                listRequest.Q = $"'{parentID}' in parents";
                // "*" requests every file field, so the returned File objects are fully filled for
                // callers and for IsFolder.
                listRequest.Fields = "*";
                var allFiles = new List<File>();
                FileList fileList;
                // Each Execute returns one page; copying NextPageToken onto the same request makes
                // the next pass fetch the following page until none is left.
                do
                {
                    fileList = listRequest.Execute();
                    if (fileList.Files != null) allFiles.AddRange(fileList.Files);
                    listRequest.PageToken = fileList.NextPageToken;
                }
                while (!string.IsNullOrEmpty(listRequest.PageToken));

                if (allFiles.Count == 0)
                {
                    return new List<File>();
                }

                List<File> result = new List<File>();

                // Ordering uses the default string comparison on Name.
                List<File> folders = allFiles.Where(x => GoogleDriveFileHelper.IsFolder(x)).OrderBy(x => x.Name).ToList();
                List<File> files = allFiles.Where(x => !GoogleDriveFileHelper.IsFolder(x)).OrderBy(x => x.Name).ToList();
                result.AddRange(folders);
                result.AddRange(files);


                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
                return new List<File>();
            }
        }

        /// <summary>
        /// One update adds folderID and removes every current parent, so the item ends up in
        /// folderID only. Null Parents makes string.Join throw, and the error is logged.
        /// </summary>
        public void Move(File item, string folderID)
        {
            try
            {
                var previousParents = string.Join(",", item.Parents);

                // The empty body changes no metadata; only the AddParents and RemoveParents
                // parameters take effect.
                var request = GoogleDriveService.Files.Update(new File(), item.Id);
                request.Fields = "id, parents";
                request.AddParents = folderID;
                request.RemoveParents = previousParents;
                request.Execute();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        /// <summary>
        /// Creates a folder entry under folderID, or under "root" when it is empty; no check is
        /// made for an existing folder with the same name.
        /// </summary>
        public void NewDir(string name, string folderID)
        {
            try
            {
                var file = new File()
                {
                    Name = name,
                    Parents = new List<string> { string.IsNullOrEmpty(folderID) ? "root": folderID },
                    MimeType = FolderMimeType
                };
                var request = GoogleDriveService.Files.Create(file);
                request.Execute();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        public void Rename(File item, string newName)
        {
            try
            {
                // Only Name is set in the body, so the update changes nothing but the name.
                var file = new File()
                {
                    Name = newName,
                };

                var request = GoogleDriveService.Files.Update(file, item.Id);
                request.Execute();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the content of fileToReplace with the local file, renames it to the local file
        /// name and keeps its existing MIME type. FileMode.OpenOrCreate means a missing local path
        /// is created and uploaded as empty content.
        /// </summary>
        public void Update(string filePath, File fileToReplace)
        {
            try
            {
                var file = new File() { Name = Path.GetFileName(filePath) };
                using (var stream = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    var request = GoogleDriveService.Files.Update(file, fileToReplace.Id, stream, fileToReplace.MimeType);
                    request.Upload();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
            }
        }

        /// <summary>
        /// Starts an upload in the background and returns its tracking action, or null when the
        /// file does not exist or the setup throws. The action is finished by exactly one of two
        /// paths: ResponseReceived on success, or the continuation on fault, cancellation or Failed
        /// status.
        /// </summary>
        public GoogleDriveTransferAction Upload(string filePath, File destinationDirectory)
        {
            try
            {
                GoogleDriveTransferAction result = null;
                if (System.IO.File.Exists(filePath))
                {
                    Guid actionID = Guid.NewGuid();

                    File body = new File()
                    {
                        Name = Path.GetFileName(filePath),
                        MimeType = DefaultMimeType,
                        Parents = new List<string>()
                        {
                            string.IsNullOrEmpty(destinationDirectory.Id) ? "root":destinationDirectory.Id
                        }
                    };

                    var file = System.IO.File.ReadAllBytes(filePath);

                    // No using block here, because the stream must outlive this method; the
                    // success handler or the failure continuation disposes it.
                    MemoryStream stream = new MemoryStream(file);
                    var upload = GoogleDriveService.Files.Create(body, stream, DefaultMimeType);
                    upload.SupportsTeamDrives = true;

                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result = new GoogleDriveTransferAction(actionID.ToString(), GoogleDriveActionType.Transfer,
                    GoogleDriveTransferType.Upload, Path.GetFileName(filePath));
                    result.CancellationTokenSource = cancellationTokenSource;
                    CurrentActions.Add(result);

                    // Once the action has left CurrentActions, progress updates are ignored.
                    upload.ProgressChanged += x =>
                    {
                        var action = CurrentActions.FirstOrDefault(a => a.ActionID == actionID.ToString());
                        if (action == null) return;

                        result.UpdateProgress((ulong)x.BytesSent, (ulong)stream.Length);
                        ProgressChanged?.Invoke(result);
                    };

                    upload.ResponseReceived += x =>
                    {
                        stream.Dispose();

                        var action = CurrentActions.FirstOrDefault(a => a.ActionID == actionID.ToString());
                        if (action == null) return;

                        action.SetResult(new GoogleDriveResult(GoogleDriveResultType.Success));
                        CurrentActions.Remove(action);
                        CompletedActions.Add(action);
                        Completed?.Invoke(action);
                    };

                    upload.UploadAsync(cancellationTokenSource.Token).ContinueWith(t =>
                    {
                        // A task that ran to completion without Failed status returns here,
                        // because ResponseReceived has already handled success.
                        if (!t.IsFaulted && !t.IsCanceled && t.Result.Status != UploadStatus.Failed) return;

                        stream.Dispose();

                        var action = CurrentActions.FirstOrDefault(a => a.ActionID == actionID.ToString());
                        if (action == null) return;

                        // The error text comes from the task's exception when it faulted, is null
                        // when it was canceled, and otherwise comes from the upload's own
                        // exception.
                        string error = t.IsFaulted ? t.Exception?.ToString() : (t.IsCanceled ? null : t.Result.Exception?.ToString());
                        action.SetResult(new GoogleDriveResult(GoogleDriveResultType.Error, error));
                        CurrentActions.Remove(action);
                        CompletedActions.Add(action);
                        Completed?.Invoke(action);
                    });
                }

                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                Logs.Append(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// WriteTo copies the whole buffer whatever its Position, FileMode.Create overwrites any
        /// existing file, and the memory stream is disposed afterwards, so callers must not reuse
        /// it.
        /// </summary>
        private static void SaveStream(MemoryStream stream, string saveTo)
        {
            using (FileStream file = new FileStream(saveTo, FileMode.Create, FileAccess.Write))
            {
                stream.WriteTo(file);
                stream.Dispose();
            }
        }

        #endregion Functions
    }

    /// <summary>
    /// Plain holder that pairs a Drive file with an operation value; nothing in the client reads
    /// it.
    /// </summary>
    public class GoogleDriveFileAction
    {
        #region Properties
        public Google.Apis.Drive.v3.Data.File File { get; set; }
        public GoogleDriveFileOperation Operation { get; set; }
        #endregion Properties

        #region Constructors

        public GoogleDriveFileAction()
        {

        }
        #endregion Constructors
    }

    /// <summary>
    /// Immutable outcome of a finished action. ErrorMessage defaults to an empty string, but the
    /// transfer callbacks may pass null, so readers should handle both.
    /// </summary>
    public class GoogleDriveResult
    {
        public readonly GoogleDriveResultType Result;
        public readonly string ErrorMessage;

        public GoogleDriveResult(GoogleDriveResultType result, string errorMessage = "")
        {
            Result = result;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Adds transfer direction, display name and byte counts to a tracked action; the client
    /// updates the counts from its progress callbacks.
    /// </summary>
    public class GoogleDriveTransferAction: GoogleDriveAction
    {
        #region Properties
        public GoogleDriveTransferType GoogleDriveTransferType { get; private set; }
        public string Name { get; private set; }
        public ulong Progress { get; private set; }
        public ulong Size { get; private set; }
        #endregion Properties

        #region Constructors

        public GoogleDriveTransferAction(string actionID, GoogleDriveActionType actionType, GoogleDriveTransferType transferType, string name)
            : base(actionID, actionType)
        {
            GoogleDriveTransferType = transferType;
            Name = name;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Both values are overwritten on each call; Size is 0 when Drive reported no size, so any
        /// percentage built from them must guard the division.
        /// </summary>
        public void UpdateProgress(ulong progress, ulong size)
        {
            Progress = progress;
            Size = size;
        }
        #endregion Methods
    }
}
