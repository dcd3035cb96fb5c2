using System;
using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of document entry (every <see cref="DocumentTypeDescriptor"/> class of the program) and the
    /// reading of a document's content: a file on disk, a web address, data kept in the entry or in an attachment
    /// of the data source.
    /// </summary>
    public static class DocumentTypeManager
    {
        private static DocumentTypeDescriptor[] descriptors;

        public static DocumentTypeDescriptor[] Descriptors
        {
            get
            {
                if (descriptors == null)
                {
                    // Built on first use without a lock; two threads at once may both build, and
                    // the last array assigned is kept.
                    descriptors = TypeDescriptorRegistry.CreateDescriptors<DocumentTypeDescriptor>();
                }

                // A copy, so callers cannot change the cached array.
                return descriptors.ToArray();
            }
        }

        /// <summary>The content of a document kept in the program (in the entry or in an attachment); null for a file or web document.</summary>
        public static byte[] ExportDocumentToBytes(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // Sources are tried in this order: data in the entry, the entry's embedded data, an
            // attachment, then a local file. A web document gives null.
            var document = connection.Document;
            if (document.Data != null && document.Data.Length > 0)
            {
                return document.Data;
            }

            if (connection.EmbeddedDataInfo?.Data != null)
            {
                return connection.EmbeddedDataInfo.Data;
            }

            if (IsEmbeddedDataInAttachment(connection))
            {
                var attachments = ConnectionService.DataSource?.Attachment;
                var item = attachments?.GetEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.Document)
                    ?? attachments?.GetEmbeddedAttachment(connection.ID.ToString(), PrivateAttachmentType.None);
                return item == null ? null : attachments.GetDocument(item);
            }

            if ((document.DocumentDataMode == DocumentDataMode.LocalFile || document.DocumentDataMode == DocumentDataMode.FullPath) && !string.IsNullOrEmpty(document.Filename))
            {
                // Variables are expanded before the existence check. A missing file gives null
                // instead of throwing.
                string fileName = VariableManager.ExpandVariables(document.Filename);
                return File.Exists(fileName) ? File.ReadAllBytes(fileName) : null;
            }

            return null;
        }

        /// <summary>The document's content as text (UTF-8, a byte order mark honoured); empty when it has none.</summary>
        public static string ExportDocumentToString(Connection connection)
        {
            byte[] data = ExportDocumentToBytes(connection);
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // Without a byte order mark the bytes are read as UTF-8; a mark for another Unicode
            // encoding switches to that encoding.
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The kind whose extensions include the file's; the generic document kind when none does.</summary>
        public static DocumentTypeDescriptor Find(string fileName)
        {
            var all = Descriptors;
            // Preference goes to a kind that can open the file externally, then any kind of that
            // extension, then the generic kind with no extensions. The result is null if the
            // program has none.
            return all.FirstOrDefault(d => d.SupportExternal && d.IsOfExtension(fileName))
                ?? all.FirstOrDefault(d => d.IsOfExtension(fileName))
                ?? all.FirstOrDefault(d => d.Extensions.Length == 0);
        }

        public static DocumentTypeDescriptor Find(Connection connection)
        {
            return connection == null ? null : Find(connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        public static DocumentTypeDescriptor Find(DocumentConnectionType connectionType, string connectionSubType)
        {
            var all = Descriptors;
            return all.FirstOrDefault(d => d.IsOfType(connectionType, connectionSubType))
                ?? all.FirstOrDefault(d => d.IsOfType(connectionType, string.Empty));
        }

        /// <summary>The file extensions (without the dot) a file picker offers for the kind; "*" for any file.</summary>
        public static string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            var descriptor = Find(documentConnectionType, connectionSubType);
            // A copy of the kind's extensions, so the descriptor's array is not handed out.
            return descriptor == null || descriptor.Extensions.Length == 0 ? new[] { "*" } : descriptor.Extensions.ToArray();
        }

        public static string[] GetFilter(Connection connection)
        {
            return connection == null ? new[] { "*" } : GetFilter(connection.Document.DocumentType, connection.Document.ConnectionSubType);
        }

        public static string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            var descriptor = Find(connectionType, connectionSubType);
            // Without a known kind, the ID is "Document", the enum member's name and the subtype
            // joined without a separator.
            return descriptor != null ? descriptor.TypeID : "Document" + connectionType + (connectionSubType ?? string.Empty);
        }

        /// <summary>Whether the document's content is kept as an attachment of the data source rather than in the entry.</summary>
        public static bool IsEmbeddedDataInAttachment(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            var mode = connection.Document.DocumentDataMode;
            // Data already in the entry wins over any attachment, and the data source must support
            // private attachments.
            return (mode == DocumentDataMode.Attachment || mode == DocumentDataMode.PrivateAttachment)
                && (connection.Document.Data == null || connection.Document.Data.Length == 0)
                && ConnectionService.DataSource?.Attachment != null
                && ConnectionService.DataSource.Attachment.IsPrivateAttachmentSupported;
        }

        /// <summary>
        /// The file (or web address) to open for the document: its own file, or a copy of the content kept in the
        /// program written to the user's local application data folder (readable by the user only) under the entry's name.
        /// </summary>
        public static string PrepareDocument(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var document = connection.Document;
            switch (document.DocumentDataMode)
            {
                case DocumentDataMode.LocalFile:
                case DocumentDataMode.FullPath:
                case DocumentDataMode.Webbrowser:
                    // Returned without checking that the file exists; a web address passes through
                    // after variable expansion.
                    return VariableManager.ExpandVariables(document.Filename ?? string.Empty);
            }

            byte[] data = ExportDocumentToBytes(connection);
            if (data == null)
            {
                return null;
            }

            // The extension comes from the stored file name, else from the kind's first extension,
            // and stays empty when the kind lists none.
            string extension = Path.GetExtension(document.Filename ?? string.Empty);
            if (string.IsNullOrEmpty(extension))
            {
                var descriptor = Find(connection);
                extension = descriptor != null && descriptor.Extensions.Length > 0 ? "." + descriptor.Extensions[0] : string.Empty;
            }

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RemoteDesktopManager", "Documents");
            Directory.CreateDirectory(folder);
            // The folder is restricted before any copy is written into it.
            RestrictToOwner(folder, "700");
            string name = string.IsNullOrEmpty(document.Filename) ? connection.Name : Path.GetFileNameWithoutExtension(document.Filename);
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = (name ?? string.Empty).Replace(invalid, '_');
            }

            // The first 8 hex digits of the ID keep two entries of the same name apart, while the
            // same entry overwrites its earlier copy. For example, name "Report", an ID beginning
            // 1a2b3c4d and extension ".pdf" give "Report_1a2b3c4d.pdf".
            string fileName = Path.Combine(folder, (string.IsNullOrEmpty(name) ? connection.ID.ToString("N") : name) + "_" + connection.ID.ToString("N").Substring(0, 8) + extension);
            File.WriteAllBytes(fileName, data);
            RestrictToOwner(fileName, "600");
            return fileName;
        }

        private static void RestrictToOwner(string path, string mode)
        {
            try
            {
                // The path is quoted so that spaces keep it a single argument. chmod is given at
                // most two seconds.
                using (var chmod = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", mode + " \"" + path + "\"") { UseShellExecute = false }))
                {
                    chmod?.WaitForExit(2000);
                }
            }
            catch (Exception)
            {
                // No chmod: the path keeps the rights of the user's data folder.
            }
        }
    }
}
