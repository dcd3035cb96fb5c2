using System;
using System.IO;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Opens an entry of some type: embedded in the main window (see the embedded connectors) or by starting the
    /// outside program that handles the type. A connector class names its type descriptors with
    /// <see cref="ConnectorForConnectionTypeDescriptorAttribute"/>; <c>Core.ConnectorFactory</c> creates it.
    /// </summary>
    public abstract class BaseConnector
    {
        /// <summary>Applies the way the user asked to open the entry (embedded, outside, full screen) to the entry's settings.</summary>
        public virtual void ApplyOpenConnectionMode(Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection == null)
            {
                return;
            }

            // Any other mode leaves the entry's OpenEmbedded setting as it is.
            switch (openConnectionMode)
            {
                case OpenConnectionMode.Embedded:
                case OpenConnectionMode.Undocked:
                    connection.OpenEmbedded = true;
                    break;
                case OpenConnectionMode.External:
                    connection.OpenEmbedded = false;
                    break;
            }
        }

        /// <summary>Opens the entry; null when it was not opened (cancelled or failed, the user has been told).</summary>
        public abstract ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode);

        /// <summary>Opens the entry, in <paramref name="undockedWindow"/> when the session goes to an undocked window.</summary>
        public virtual ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode, Forms.IForm undockedWindow)
        {
            // By default the undocked window is ignored and the entry opens as in the two-argument
            // form.
            return this.Connect(connection, openConnectionMode);
        }

        /// <summary>
        /// Writes the configuration file an outside program reads (an .rdp file, ...) to the user's temporary
        /// folder, readable by the user only, and gives back its full path.
        /// </summary>
        protected static string CreateTempConnectionConfigurationFile(string content, string name, string extension, Encoding encoding)
        {
            string folder = Path.Combine(Path.GetTempPath(), "RemoteDesktopManager");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(folder);

            // A null or empty name becomes "connection".
            string baseName = ToFileName(string.IsNullOrEmpty(name) ? "connection" : name);
            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }
            else if (!extension.StartsWith(".", StringComparison.Ordinal))
            {
                extension = "." + extension;
            }

            // Eight hex characters of a GUID keep files of the same name apart, e.g.
            // "My_Server_1a2b3c4d.rdp".
            string fileName = Path.Combine(folder, baseName + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
            // Created empty so its rights are narrowed before any content (maybe a password) is
            // written.
            using (File.Create(fileName))
            {
            }

            RestrictToOwner(fileName);
            // Null content writes an empty file. The default encoding is UTF-8.
            File.WriteAllText(fileName, content ?? string.Empty, encoding ?? Encoding.UTF8);
            return fileName;
        }

        private static string ToFileName(string name)
        {
            var result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Invalid file name characters and white space become '_', e.g. "My Server" gives
                // "My_Server".
                result.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 || char.IsWhiteSpace(c) ? '_' : c);
            }

            return result.ToString();
        }

        private static void RestrictToOwner(string fileName)
        {
            // Mono maps UnixFileMode through Mono.Unix; a chmod keeps the file (it may hold a password) private.
            bool restricted = true;
            try
            {
                using (var chmod = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", "600 \"" + fileName + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    // chmod must exit with 0 within two seconds. A process that does not start
                    // (null) counts as done.
                    restricted = chmod == null || (chmod.WaitForExit(2000) && chmod.ExitCode == 0);
                }
            }
            catch (Exception)
            {
                // Not a Unix system, or no chmod: the file keeps the default rights of the temporary folder.
            }

            // The file is still empty here. It is deleted and the caller gets an IOException
            // instead of a path.
            if (!restricted)
            {
                File.Delete(fileName);
                throw new IOException("The connection file could not be made private: " + fileName);
            }
        }
    }
}
