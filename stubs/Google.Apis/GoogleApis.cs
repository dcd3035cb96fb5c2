// Stands in for the Google API client libraries (Google.Apis, Google.Apis.Auth, Google.Apis.Drive.v3; not served by
// NuGet here). Only the types and members the program calls. Google's servers cannot be reached from this build:
// getting an access token and every Drive request fail with GoogleApiException ("service not available"), so a
// Google Drive client never reports itself connected and never lists made-up files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Google
{
    public class GoogleApiException : Exception
    {
        public GoogleApiException(string serviceName, string message) : base(message)
        {
            this.ServiceName = serviceName;
        }

        public string ServiceName { get; }

        internal static GoogleApiException Unavailable(string serviceName)
        {
            return new GoogleApiException(serviceName, serviceName + " service not available: this build has no connection to Google.");
        }
    }
}

namespace Google.Apis.Http
{
    /// <summary>Something that sets up the HTTP client of a service (e.g. adds the OAuth bearer token).</summary>
    public interface IConfigurableHttpClientInitializer
    {
    }
}

namespace Google.Apis.Auth.OAuth2.Responses
{
    public class TokenResponse
    {
        public string AccessToken { get; set; }

        public long? ExpiresInSeconds { get; set; }

        public string RefreshToken { get; set; }

        public string Scope { get; set; }

        public string TokenType { get; set; }
    }
}

namespace Google.Apis.Auth.OAuth2.Flows
{
    using System.Linq;
    using Google.Apis.Auth.OAuth2.Responses;

    public interface IAuthorizationCodeFlow
    {
        ClientSecrets ClientSecrets { get; }

        IEnumerable<string> Scopes { get; }

        Task<TokenResponse> RefreshTokenAsync(string userId, string refreshToken, CancellationToken taskCancellationToken);
    }

    public class GoogleAuthorizationCodeFlow : IAuthorizationCodeFlow
    {
        public const string TokenServerUrl = "https://oauth2.googleapis.com/token";

        public GoogleAuthorizationCodeFlow(Initializer initializer)
        {
            if (initializer?.ClientSecrets == null || string.IsNullOrEmpty(initializer.ClientSecrets.ClientId))
            {
                throw new ArgumentException("A client id is required.", nameof(initializer));
            }

            this.ClientSecrets = initializer.ClientSecrets;
            this.Scopes = (initializer.Scopes ?? Enumerable.Empty<string>()).ToArray();
        }

        public ClientSecrets ClientSecrets { get; }

        public IEnumerable<string> Scopes { get; }

        /// <summary>
        /// Throws at the call rather than in the returned task, and never reaches the token server.
        /// The library's version asks that server for a new access token.
        /// </summary>
        public Task<TokenResponse> RefreshTokenAsync(string userId, string refreshToken, CancellationToken taskCancellationToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentException("A refresh token is required.", nameof(refreshToken));
            }

            throw GoogleApiException.Unavailable("Google OAuth 2.0 (" + TokenServerUrl + ")");
        }

        public class Initializer
        {
            public ClientSecrets ClientSecrets { get; set; }

            public IEnumerable<string> Scopes { get; set; }
        }
    }
}

namespace Google.Apis.Auth.OAuth2
{
    using Google.Apis.Auth.OAuth2.Flows;
    using Google.Apis.Auth.OAuth2.Responses;
    using Google.Apis.Http;

    public class ClientSecrets
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }

    /// <summary>A user's OAuth 2.0 credential: a token and the flow that refreshes it.</summary>
    public class UserCredential : IConfigurableHttpClientInitializer
    {
        public UserCredential(IAuthorizationCodeFlow flow, string userId, TokenResponse token)
        {
            this.Flow = flow ?? throw new ArgumentNullException(nameof(flow));
            this.UserId = userId;
            this.Token = token ?? throw new ArgumentNullException(nameof(token));
        }

        public IAuthorizationCodeFlow Flow { get; }

        public TokenResponse Token { get; private set; }

        public string UserId { get; }

        /// <summary>The access token, refreshed first when there is none yet.</summary>
        public async Task<string> GetAccessTokenForRequestAsync(string authUri = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Refreshes only when there is no access token. The library also refreshes an expired
            // one, so this stub keeps handing out a stale token.
            if (string.IsNullOrEmpty(this.Token.AccessToken))
            {
                var refreshed = await this.Flow.RefreshTokenAsync(this.UserId, this.Token.RefreshToken, cancellationToken).ConfigureAwait(false);
                refreshed.RefreshToken = refreshed.RefreshToken ?? this.Token.RefreshToken;
                this.Token = refreshed;
            }

            return this.Token.AccessToken;
        }
    }
}

namespace Google.Apis.Services
{
    using Google.Apis.Http;

    public abstract class BaseClientService : IDisposable
    {
        protected BaseClientService(Initializer initializer)
        {
            this.HttpClientInitializer = initializer?.HttpClientInitializer;
            this.ApplicationName = initializer?.ApplicationName;
        }

        public string ApplicationName { get; }

        public IConfigurableHttpClientInitializer HttpClientInitializer { get; }

        public abstract string Name { get; }

        /// <summary>
        /// Empty, as this stub holds no HTTP client. The library's Dispose releases its HttpClient.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public class Initializer
        {
            public string ApplicationName { get; set; }

            public IConfigurableHttpClientInitializer HttpClientInitializer { get; set; }
        }
    }
}

namespace Google.Apis.Download
{
    public enum DownloadStatus
    {
        NotStarted,
        Downloading,
        Completed,
        Failed,
    }

    public interface IDownloadProgress
    {
        long BytesDownloaded { get; }

        Exception Exception { get; }

        DownloadStatus Status { get; }
    }

    public interface IMediaDownloader
    {
        event Action<IDownloadProgress> ProgressChanged;
    }
}

namespace Google.Apis.Upload
{
    public enum UploadStatus
    {
        NotStarted,
        Starting,
        Uploading,
        Completed,
        Failed,
    }

    public interface IUploadProgress
    {
        long BytesSent { get; }

        Exception Exception { get; }

        UploadStatus Status { get; }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        public IDictionary<string, string> ExportLinks { get; set; }

        public string Id { get; set; }

        public string MimeType { get; set; }

        public string Name { get; set; }

        public IList<string> Parents { get; set; }

        public long? Size { get; set; }
    }

    public class FileList
    {
        public IList<File> Files { get; set; }

        public string NextPageToken { get; set; }
    }

    public class Permission
    {
        public string EmailAddress { get; set; }

        public string Id { get; set; }

        public string Role { get; set; }

        public string Type { get; set; }
    }
}

namespace Google.Apis.Drive.v3
{
    using Google.Apis.Download;
    using Google.Apis.Drive.v3.Data;
    using Google.Apis.Services;
    using Google.Apis.Upload;

    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            this.Files = new FilesResource(this);
        }

        public FilesResource Files { get; }

        public override string Name => "drive";

        public static class Scope
        {
            public const string Drive = "https://www.googleapis.com/auth/drive";
        }
    }

    public class FilesResource
    {
        private readonly DriveService service;

        public FilesResource(DriveService service)
        {
            this.service = service;
        }

        /// <summary>
        /// These ignore the body, file id, MIME type and content type. The library's requests send
        /// them to Drive.
        /// </summary>
        public CopyRequest Copy(File body, string fileId) => new CopyRequest(this.service);

        public CreateRequest Create(File body) => new CreateRequest(this.service);

        public CreateMediaUpload Create(File body, Stream stream, string contentType) => new CreateMediaUpload(this.service, stream);

        public DeleteRequest Delete(string fileId) => new DeleteRequest(this.service);

        public ExportRequest Export(string fileId, string mimeType) => new ExportRequest(this.service);

        public GetRequest Get(string fileId) => new GetRequest(this.service);

        public ListRequest List() => new ListRequest(this.service);

        public UpdateRequest Update(File body, string fileId) => new UpdateRequest(this.service);

        public UpdateMediaUpload Update(File body, string fileId, Stream stream, string contentType) => new UpdateMediaUpload(this.service, stream);

        /// <summary>A Drive request; sending it needs Google's servers, which this build cannot reach.</summary>
        public abstract class DriveRequest<TResponse>
        {
            protected DriveRequest(DriveService service)
            {
                this.Service = service;
            }

            public string Fields { get; set; }

            public DriveService Service { get; }

            /// <summary>
            /// Always throws without sending anything. The library sends the request and returns
            /// Drive's parsed response.
            /// </summary>
            public TResponse Execute()
            {
                throw GoogleApiException.Unavailable("Google Drive");
            }
        }

        public class CopyRequest : DriveRequest<File>
        {
            public CopyRequest(DriveService service) : base(service)
            {
            }
        }

        public class CreateRequest : DriveRequest<File>
        {
            public CreateRequest(DriveService service) : base(service)
            {
            }
        }

        public class DeleteRequest : DriveRequest<string>
        {
            public DeleteRequest(DriveService service) : base(service)
            {
            }
        }

        public class ListRequest : DriveRequest<FileList>
        {
            public ListRequest(DriveService service) : base(service)
            {
            }

            public string Q { get; set; }

            public string PageToken { get; set; }
        }

        public class UpdateRequest : DriveRequest<File>
        {
            public UpdateRequest(DriveService service) : base(service)
            {
            }

            public string AddParents { get; set; }

            public string RemoveParents { get; set; }
        }

        /// <summary>A download of a file's content; it fails as soon as it starts.</summary>
        public abstract class MediaRequest : DriveRequest<File>, IMediaDownloader
        {
            protected MediaRequest(DriveService service) : base(service)
            {
            }

            public event Action<IDownloadProgress> ProgressChanged;

            public IMediaDownloader MediaDownloader => this;

            public void Download(Stream stream)
            {
                this.DownloadAsync(stream).GetAwaiter().GetResult();
            }

            public Task<IDownloadProgress> DownloadAsync(Stream stream) => this.DownloadAsync(stream, CancellationToken.None);

            /// <summary>
            /// Writes nothing to the stream and reports Failed at once. The library downloads the
            /// content into it.
            /// </summary>
            public Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken)
            {
                IDownloadProgress progress = new Progress(GoogleApiException.Unavailable("Google Drive"));
                this.ProgressChanged?.Invoke(progress);
                return Task.FromResult(progress);
            }

            private sealed class Progress : IDownloadProgress
            {
                public Progress(Exception exception)
                {
                    this.Exception = exception;
                }

                public long BytesDownloaded => 0;

                public Exception Exception { get; }

                public DownloadStatus Status => DownloadStatus.Failed;
            }
        }

        public class ExportRequest : MediaRequest
        {
            public ExportRequest(DriveService service) : base(service)
            {
            }
        }

        public class GetRequest : MediaRequest
        {
            public GetRequest(DriveService service) : base(service)
            {
            }
        }

        /// <summary>An upload of a file's content; it fails as soon as it starts.</summary>
        public abstract class MediaUpload
        {
            protected MediaUpload(DriveService service, Stream stream)
            {
                this.Service = service;
                this.Length = stream?.Length ?? 0;
            }

            public event Action<IUploadProgress> ProgressChanged;

            public event Action<File> ResponseReceived;

            public long Length { get; }

            public DriveService Service { get; }

            public bool? SupportsTeamDrives { get; set; }

            public IUploadProgress Upload() => this.UploadAsync(CancellationToken.None).GetAwaiter().GetResult();

            public Task<IUploadProgress> UploadAsync() => this.UploadAsync(CancellationToken.None);

            /// <summary>
            /// Fails at once and never raises ResponseReceived. The library raises that with
            /// Drive's file after a completed upload.
            /// </summary>
            public Task<IUploadProgress> UploadAsync(CancellationToken cancellationToken)
            {
                IUploadProgress progress = new Progress(GoogleApiException.Unavailable("Google Drive"));
                this.ProgressChanged?.Invoke(progress);
                return Task.FromResult(progress);
            }

            private sealed class Progress : IUploadProgress
            {
                public Progress(Exception exception)
                {
                    this.Exception = exception;
                }

                public long BytesSent => 0;

                public Exception Exception { get; }

                public UploadStatus Status => UploadStatus.Failed;
            }
        }

        public class CreateMediaUpload : MediaUpload
        {
            public CreateMediaUpload(DriveService service, Stream stream) : base(service, stream)
            {
            }
        }

        public class UpdateMediaUpload : MediaUpload
        {
            public UpdateMediaUpload(DriveService service, Stream stream) : base(service, stream)
            {
            }
        }
    }
}
