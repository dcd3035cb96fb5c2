/*
 * Helps download Google Drive files. Two small adapters put a Drive export request and a Drive get
 * request behind one download interface, so callers can stream either kind the same way.
 * GetExportMimeType picks the format a native Google spreadsheet or document should be exported
 * to, from the types the caller reports as supported. GetExtensionFromMimeType turns the chosen
 * type into a file extension, and IsFolder recognises folders by their Drive MIME type.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Download;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopManager
{
    public static class GoogleDriveFileHelper
    {
        const string GOOGLE_SPREADSHEET_MIMETYPE = "application/vnd.google-apps.spreadsheet";
        const string GOOGLE_DOCS_MIMETYPE = "application/vnd.google-apps.document";
        const string EXCEL_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        const string WORD_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        
        /// <summary>
        /// Common surface of both request wrappers: the media downloader, for progress and chunk
        /// settings, plus synchronous or asynchronous download into a stream supplied by the
        /// caller.
        /// </summary>
        public interface IDriveDownloader
        {
            IMediaDownloader MediaDownloader { get; }
            void Download(Stream stream);
            System.Threading.Tasks.Task<IDownloadProgress> DownloadAsync(Stream stream);
            System.Threading.Tasks.Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken);
        }

        /// <summary>
        /// Forwards every member to a Drive export request.
        /// </summary>
        public class GoogleDriveDownloader : IDriveDownloader
        {
            private readonly FilesResource.ExportRequest request;

            public GoogleDriveDownloader(FilesResource.ExportRequest request)
            {
                this.request = request;
            }

            public IMediaDownloader MediaDownloader => this.request.MediaDownloader;
            public void Download(Stream stream) => this.request.Download(stream);
            public Task<IDownloadProgress> DownloadAsync(Stream stream) => this.request.DownloadAsync(stream);
            public Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken) => this.request.DownloadAsync(stream, cancellationToken);
        }

        /// <summary>
        /// Forwards every member to a Drive get request.
        /// </summary>
        public class GoogleDriveExporter : IDriveDownloader
        {
            private readonly FilesResource.GetRequest request;

            public GoogleDriveExporter(FilesResource.GetRequest request)
            {
                this.request = request;
            }

            public IMediaDownloader MediaDownloader => this.request.MediaDownloader;
            public void Download(Stream stream) => this.request.Download(stream);
            public Task<IDownloadProgress> DownloadAsync(Stream stream) => this.request.DownloadAsync(stream);
            public Task<IDownloadProgress> DownloadAsync(Stream stream, CancellationToken cancellationToken) => this.request.DownloadAsync(stream, cancellationToken);
        }

        /// <summary>
        /// Maps native Google types to a concrete export format. Any other type, or a null or empty
        /// dictionary, comes back unchanged, and only the dictionary keys are examined.
        /// Spreadsheets prefer the xlsx type, and documents prefer docx, then text/plain. Failing
        /// those, the first key is taken: a spreadsheet whose supported keys are pdf and csv gets
        /// whichever key the dictionary enumerates first.
        /// </summary>
        public static string GetExportMimeType(string mimeType, IDictionary<string, string> supportedExportTypes)
        {

            if (supportedExportTypes == null || supportedExportTypes.Count < 1)
            {
                return mimeType;
            }

            switch (mimeType)
            {
                case GOOGLE_SPREADSHEET_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(EXCEL_EXPORT_MIMETYPE))
                        return EXCEL_EXPORT_MIMETYPE;
                    return supportedExportTypes.Keys.First();

                case GOOGLE_DOCS_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(WORD_EXPORT_MIMETYPE))
                        return WORD_EXPORT_MIMETYPE;
                    if (supportedExportTypes.ContainsKey("text/plain"))
                        return "text/plain";
                    return supportedExportTypes.Keys.First();
            }

            return mimeType;
        }

        /// <summary>
        /// Native spreadsheet and document types map to the same extensions as their preferred
        /// exports, .xlsx and .txt. Any type not listed gives an empty string, so appending the
        /// result leaves the name without an extension.
        /// </summary>
        public static string GetExtensionFromMimeType(string mimeType)
        {
            switch (mimeType)
            {
                case GOOGLE_SPREADSHEET_MIMETYPE:
                case EXCEL_EXPORT_MIMETYPE:
                    return ".xlsx";

                case "application/pdf":
                    return ".pdf";

                case WORD_EXPORT_MIMETYPE:
                    return ".docx";

                case "application/vnd.oasis.opendocument.text":
                    return ".odf";

                case "image/svg+xml":
                    return ".svg";

                case "text/csv":
                    return ".csv";

                case "image/jpeg":
                    return ".jpg";

                case "text/html":
                    return ".html";

                case "application/rtf":
                    return ".rtf";

                case GOOGLE_DOCS_MIMETYPE:
                case "text/plain":
                    return ".txt";
            }

            return string.Empty;
        }

        /// <summary>
        /// Extension method on Drive file metadata. A null MimeType simply yields false.
        /// </summary>
        public static bool IsFolder(this Google.Apis.Drive.v3.Data.File file) => file.MimeType == "application/vnd.google-apps.folder";

    }
}
