namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Document settings of an entry: <see cref="Connection.Document"/>.
    /// </summary>
    public class DocumentConnection : BaseEntrySettings
    {
        private long size;

        public DocumentConnectionType DocumentType { get; set; }

        public string ConnectionSubType { get; set; }

        public DocumentDataMode DocumentDataMode { get; set; } = DocumentDataMode.LocalFile;

        /// <summary>File name, path or URL of the document, depending on <see cref="DocumentDataMode"/>.</summary>
        public string Filename { get; set; }

        /// <summary>Content kept inline in the entry.</summary>
        public byte[] Data { get; set; }

        /// <summary>ID of the embedded data (attachment) holding the content.</summary>
        public string EmbeddedDataID { get; set; }

        /// <summary>Size in bytes of the content (inline content counts itself when no size was recorded).</summary>
        public long Size
        {
            get => size > 0 ? size : (Data?.LongLength ?? 0);
            set => size = value;
        }

        public string Password { get; set; }

        public bool AllowExport { get; set; } = true;

        public bool AllowPreview { get; set; } = true;

        public PDFViewerType PDFViewer { get; set; } = PDFViewerType.Default;

        public bool UseWebDefaultCredentials { get; set; }

        // Opening with a program
        public string Program { get; set; }

        public bool UseDefaultWorkingDirectory { get; set; } = true;

        public string WorkingDirectory { get; set; }

        public bool RunAsAdministrator { get; set; }

        public bool UseShellExecute { get; set; } = true;
    }
}
