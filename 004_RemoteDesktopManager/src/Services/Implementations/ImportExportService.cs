/*
 * Reads and writes entries and data sources as files. Exports serialize entries as CSV, HTML, XML
 * or an .rdm entry list, optionally encrypting the whole text with a password or a master key, and
 * log each exported entry. WriteToRDP builds the text of an .rdp file from an entry's settings.
 * Imports read an .rdm file, sending text that is not XML through DecryptFile. ImportFromRDMFile
 * then clones each entry under the target folder and saves it to the current data source,
 * collecting per-entry errors instead of stopping. Encrypt and DecryptFile share one rule through
 * TryDecodeKey: a 32-byte base 64 key is a key, anything else a password.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Entries and data sources to and from files. An .rdm file is the XML of an entry list; protected with a
    /// master key (or a password) its whole text is encrypted. An .rdd file is the XML of a data source list.
    /// </summary>
    public class ImportExportService : IImportExportService
    {
        public string ServiceName => nameof(ImportExportService);

        public void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false)
        {
            // Only a null or empty value is skipped; whitespace is still written as a node.
            if (ignoreIfEmpty && string.IsNullOrEmpty(value))
            {
                return;
            }

            xml.AppendLine(this.GetXmlNode(name, value));
        }

        /// <summary>The names of the entries whose host is the computer or its address, comma separated.</summary>
        public string ExistList(string computer, string ip)
        {
            // Blank arguments are dropped and the rest trimmed; with none left, no lookup is made.
            var hosts = new[] { computer, ip }.Where(h => !string.IsNullOrWhiteSpace(h)).Select(h => h.Trim()).ToArray();
            if (hosts.Length == 0)
            {
                return string.Empty;
            }

            // Each entry's Host is compared case-insensitively with the trimmed names, and entries
            // with an empty host never match. Distinct removes repeated names. Example: "srv1"
            // matching entries named "A" and "B" gives "A, B".
            var names = (Kernel.ConnectionService.Connections ?? new Connection[0])
                .Where(c => c != null && !string.IsNullOrEmpty(c.Host) && hosts.Any(h => string.Equals(h, c.Host, StringComparison.OrdinalIgnoreCase)))
                .Select(c => c.Name)
                .Distinct();
            return string.Join(", ", names);
        }

        public void ExportConnectionToCsvFile(IEnumerable<Connection> connections, string fileName, string password)
        {
            var csv = new StringBuilder();
            // The header and every field pass through Csv. The nine column names must stay in the
            // same order as the row array below.
            csv.AppendLine(string.Join(",", new[] { "Name", "Group", "ConnectionType", "Host", "Port", "UserName", "Domain", "Password", "Description" }.Select(Csv)));
            foreach (Connection connection in (connections ?? Enumerable.Empty<Connection>()).Where(c => c != null))
            {
                // A HostPort of zero or less leaves the port cell empty. The password column holds
                // whatever GetHostPassword returns, and the file is encrypted only as a whole,
                // when a password is given.
                csv.AppendLine(string.Join(",", new[]
                {
                    connection.Name, connection.Group, connection.ConnectionType.ToString(), connection.Host,
                    connection.HostPort > 0 ? connection.HostPort.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    Kernel.ConnectionTypeService.GetHostUserName(connection, false), Kernel.ConnectionTypeService.GetHostDomain(connection, false),
                    Kernel.ConnectionTypeService.GetHostPassword(connection, false), connection.Description,
                }.Select(Csv)));
                // Each entry is logged as its row is built, which is before WriteProtected runs.
                LogManager.LogConnectionExported(connection, LogConnectionExportedFormat.Csv);
            }

            WriteProtected(fileName, csv.ToString(), password);
        }

        public void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password)
        {
            connections = connections ?? new Connection[0];
            // The file name without its extension is handed to HtmlExportManager together with
            // print mode.
            string html = HtmlExportManager.Export(connections, Path.GetFileNameWithoutExtension(fileName), new HtmlExportParameters { Mode = HtmlExportMode.Print });
            WriteProtected(fileName, html, password);
            // Here logging follows the write, so an exception from WriteProtected leaves no export
            // records.
            foreach (Connection connection in connections.Where(c => c != null))
            {
                LogManager.LogConnectionExported(connection, LogConnectionExportedFormat.Html);
            }
        }

        public void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password)
        {
            connections = (connections ?? new Connection[0]).Where(c => c != null).ToArray();
            // Clones are serialized, not the live entries. Nulls were removed first, so the loop
            // below logs exactly the exported entries.
            WriteProtected(fileName, SerializationManager.SaveObjectToString(connections.Select(c => c.Clone()).ToArray()), password);
            foreach (Connection connection in connections)
            {
                LogManager.LogConnectionExported(connection, LogConnectionExportedFormat.Xml);
            }
        }

        public void ExportDataSource(string fileName, BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            // The data source is written as a one-element array, the form ImportDataSource reads
            // back as BaseConnectionDataSource[].
            File.WriteAllText(fileName, SerializationManager.SaveObjectToString(new[] { dataSource }), Encoding.UTF8);
        }

        public void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool inludeRelated, SecureString masterKey = null, bool removeAllGroups = false)
        {
            var exported = new List<Connection>();
            // ids keeps an entry that is both selected and the related credential of another from
            // being exported twice; its first occurrence wins.
            var ids = new HashSet<Guid>();
            foreach (Connection connection in (connections ?? new Connection[0]).Where(c => c != null))
            {
                Add(connection);
                // Only one level is followed: the credential entry's own credential is not added.
                if (inludeRelated && !string.IsNullOrEmpty(connection.CredentialConnectionID))
                {
                    Connection credential = Kernel.ConnectionService.FindConnection(connection.CredentialConnectionID);
                    if (credential != null)
                    {
                        Add(credential);
                    }
                }
            }

            string xml = SerializationManager.SaveObjectToString(exported.ToArray());
            // A null or empty key writes the XML as plain text; otherwise Encrypt chooses between
            // key and password encryption.
            string key = masterKey == null ? null : masterKey.FromSecureString();
            File.WriteAllText(fileName, string.IsNullOrEmpty(key) ? xml : Encrypt(xml, key), Encoding.UTF8);

            void Add(Connection connection)
            {
                // HashSet.Add returns false for an ID already exported, which ends the call before
                // anything is cloned or logged.
                if (!ids.Add(connection.ID))
                {
                    return;
                }

                // Clearing secrets and groups works on the clone, so the entry in the data source
                // stays untouched.
                Connection copy = connection.Clone();
                if (!includeCredentials)
                {
                    copy.ClearCredentialsAndSecrets();
                }

                if (removeAllGroups)
                {
                    copy.Group = string.Empty;
                }

                exported.Add(copy);
                if (logExport)
                {
                    // The original entry is logged, not the copy, and only when logExport is set.
                    LogManager.LogConnectionExported(connection, LogConnectionExportedFormat.Rdm);
                }
            }
        }

        public void ExportToRDPFile(Connection connection, string fileName, OpenConnectionMode openConnectionMode)
        {
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark.
            File.WriteAllText(fileName, this.WriteToRDP(connection, openConnectionMode), Encoding.Unicode);
        }

        public string GetXmlNode(string name, string value)
        {
            // Spaces become underscores and other characters not allowed in names are encoded by
            // XmlConvert; an empty name becomes "Value". Example: "Host Name" with "a&b" gives
            // "<Host_Name>a&amp;b</Host_Name>".
            string element = XmlConvert.EncodeLocalName(string.IsNullOrEmpty(name) ? "Value" : name.Replace(' ', '_'));
            return "<" + element + ">" + SecurityElement.Escape(value ?? string.Empty) + "</" + element + ">";
        }

        public BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                // A missing file gives an empty array, not null.
                return new BaseConnectionDataSource[0];
            }

            var dataSources = SerializationManager.LoadObjectFromFile<BaseConnectionDataSource[]>(fileName, true) ?? new BaseConnectionDataSource[0];
            foreach (BaseConnectionDataSource dataSource in dataSources.Where(d => d != null))
            {
                // Each imported data source gets a new ID, so it cannot clash with the one it was
                // exported from or with a second import of the same file.
                dataSource.ID = Guid.NewGuid();
            }

            return dataSources.Where(d => d != null).ToArray();
        }

        public ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null)
        {
            Connection[] connections = this.ReadConnectionsFromRDMFile(fileName);
            // Null means a missing file or a canceled master-key prompt, and both are reported as
            // a canceled import.
            if (connections == null)
            {
                return new ImportResult { Canceled = true };
            }

            return this.ImportFromRDMFile(currentGroup, connections, true, parameters);
        }

        /// <summary>Saves the entries in the current data source, under <paramref name="currentGroup"/>.</summary>
        public ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null)
        {
            parameters = parameters ?? new ImportParameter();
            var result = new ImportResult();
            BaseConnectionDataSource dataSource = Kernel.ConnectionService.DataSource;
            // Without a current data source, nothing is saved and the result is marked canceled.
            if (dataSource == null)
            {
                result.Canceled = true;
                return result;
            }

            foreach (Connection source in (connections ?? new Connection[0]).Where(c => c != null))
            {
                // GenerateNewIDs uses Clone(false), the same form Paste uses to add entries as new
                // ones.
                Connection connection = parameters.GenerateNewIDs ? source.Clone(false) : source.Clone();
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    // This is the same re-rooting as in the clipboard paste. Example: the current
                    // group "Import" with "A;;B" gives "Import\A;Import;Import\B".
                    connection.Group = string.IsNullOrEmpty(connection.Group)
                        ? currentGroup
                        : string.Join(";", connection.Group.Split(';').Select(g => string.IsNullOrEmpty(g) ? currentGroup : currentGroup + "\\" + g));
                }

                // When IDs are kept and ReplaceExisting is off, an ID already present is swapped
                // for a new one, so the existing entry is left alone. With ReplaceExisting on, the
                // ID is kept as it is.
                if (!parameters.GenerateNewIDs && !parameters.ReplaceExisting && Kernel.ConnectionService.FindConnection(connection.ID) != null)
                {
                    connection.ID = Guid.NewGuid();
                }

                // A failure is recorded as "name: message" and the loop continues with the next
                // entry.
                try
                {
                    Kernel.ConnectionService.SaveConnection(dataSource, connection, null, ConnectionDataSourceDestination.Default);
                    result.Imported.Add(connection);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    result.Errors.Add(connection.Name + ": " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>Adds the dropped or chosen files: entry files (.rdm, .xml) are imported, other files become document entries.</summary>
        public void ImportOrLinkFiles(IEnumerable<string> fileNames, bool silent, string currentGroup)
        {
            var errors = new List<string>();
            int count = 0;
            // Paths that do not exist are skipped without an error.
            foreach (string fileName in (fileNames ?? Enumerable.Empty<string>()).Where(File.Exists))
            {
                // The extension is compared lower-cased, so ".RDM" and ".XML" are imported too.
                string extension = Path.GetExtension(fileName).ToLowerInvariant();
                if (extension == ".rdm" || extension == ".xml")
                {
                    // Each entry file goes through the full import, including the master-key
                    // prompt for protected files.
                    ImportResult result = this.ImportFromRDMFile(currentGroup, fileName);
                    count += result.Count;
                    errors.AddRange(result.Errors);
                    continue;
                }

                // Any other file becomes a document entry that points at the file path; its
                // content is not read here.
                Connection document = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Document, true);
                document.Name = Path.GetFileNameWithoutExtension(fileName);
                document.Group = currentGroup ?? string.Empty;
                document.Document.Filename = fileName;
                try
                {
                    Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, document, null, ConnectionDataSourceDestination.Default);
                    count++;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    errors.Add(document.Name + ": " + ex.Message);
                }
            }

            // The tree is refreshed only when something was added.
            if (count > 0)
            {
                Kernel.ActionService.RefreshConnections();
            }

            // silent suppresses only the error message; the refresh above still happens.
            if (!silent && errors.Count > 0)
            {
                Kernel.UIService.ShowErrorMessage(string.Join(Environment.NewLine, errors));
            }
        }

        /// <summary>The entries of an .rdm (or entry .xml) file; for a protected file the master key is asked. Null when canceled.</summary>
        public Connection[] ReadConnectionsFromRDMFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            // The text is trimmed before the XML test, so leading whitespace does not make a plain
            // file look encrypted.
            string text = File.ReadAllText(fileName).Trim();
            // Text that is not XML is treated as encrypted.
            if (!SerializationManager.IsXml(text))
            {
                text = this.DecryptFile(text);
                if (text == null)
                {
                    return null;
                }
            }

            // A null deserialization result becomes an empty array, so only a missing file or a
            // cancel gives null.
            return SerializationManager.LoadObjectFromString<Connection[]>(text, true) ?? new Connection[0];
        }

        /// <summary>The .rdp file of an RDP entry (mstsc format).</summary>
        public string WriteToRDP(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var rdp = new StringBuilder();
            if (connection == null)
            {
                return string.Empty;
            }

            RDPConnection settings = connection.RDP;
            string host = connection.Host ?? string.Empty;
            int port = connection.HostPort;
            bool fullScreen = openConnectionMode == OpenConnectionMode.FullScreen || connection.ScreenSize == ScreenSize.FullScreen;
            // Port 3389 and an unset port are omitted. Example: host "srv" with port 3390 gives
            // "full address:s:srv:3390".
            Line(rdp, "full address:s:", port > 0 && port != 3389 ? host + ":" + port.ToString(CultureInfo.InvariantCulture) : host);
            // The value 2 means full screen and 1 windowed; full screen is chosen by either the
            // open mode or the entry's screen size.
            Line(rdp, "screen mode id:i:", fullScreen ? "2" : "1");
            GetScreenSize(connection, out int width, out int height);
            // Both size lines are written only when both values are positive. Default, Auto,
            // FullScreen and names that do not parse write neither.
            if (width > 0 && height > 0)
            {
                Line(rdp, "desktopwidth:i:", width.ToString(CultureInfo.InvariantCulture));
                Line(rdp, "desktopheight:i:", height.ToString(CultureInfo.InvariantCulture));
            }

            Line(rdp, "session bpp:i:", Kernel.RDPService.GetColorIntValue(connection.ScreenColor).ToString(CultureInfo.InvariantCulture));
            Line(rdp, "use multimon:i:", settings.MultiMonitors ? "1" : "0");
            // The SoundHook value is written as its enum number, so that numbering must stay in
            // line with the .rdp audiomode values.
            Line(rdp, "audiomode:i:", ((int)connection.SoundHook).ToString(CultureInfo.InvariantCulture));
            Line(rdp, "audiocapturemode:i:", settings.AudioCaptureRedirectionMode ? "1" : "0");
            Line(rdp, "redirectclipboard:i:", connection.UsesClipboard ? "1" : "0");
            Line(rdp, "redirectprinters:i:", connection.UsesPrinters ? "1" : "0");
            Line(rdp, "redirectcomports:i:", connection.UsesSerialPorts ? "1" : "0");
            Line(rdp, "redirectsmartcards:i:", connection.UsesSmartDevices ? "1" : "0");
            Line(rdp, "administrative session:i:", connection.Console ? "1" : "0");
            Line(rdp, "allow desktop composition:i:", connection.DesktopComposition ? "1" : "0");
            Line(rdp, "authentication level:i:", Kernel.RDPService.GetAuthentificationLevelIntValue(connection.AuthentificationLevel).ToString(CultureInfo.InvariantCulture));
            Line(rdp, "enablecredsspsupport:i:", settings.NetworkLevelAuthentication ? "1" : "0");
            Line(rdp, "compression:i:", settings.Compression ? "1" : "0");
            // Only whether reconnection is on is written; the attempt count is not.
            Line(rdp, "autoreconnection enabled:i:", settings.AutoReconnectionAttempts > 0 ? "1" : "0");

            string userName = Kernel.ConnectionTypeService.GetHostUserName(connection, false);
            string domain = Kernel.ConnectionTypeService.GetHostDomain(connection, false);
            if (!string.IsNullOrEmpty(userName))
            {
                // Example: domain "CORP" and user "bob" give "username:s:CORP\bob", and the domain
                // also gets its own line below.
                Line(rdp, "username:s:", string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName);
            }

            if (!string.IsNullOrEmpty(domain))
            {
                Line(rdp, "domain:s:", domain);
            }

            // RemoteApp mode needs a program name. Otherwise an after-login program becomes the
            // alternate shell, and the two are never both written.
            if (settings.RemoteApp && !string.IsNullOrEmpty(settings.RemoteApplicationProgram))
            {
                Line(rdp, "remoteapplicationmode:i:", "1");
                Line(rdp, "remoteapplicationprogram:s:", settings.RemoteApplicationProgram);
                Line(rdp, "remoteapplicationcmdline:s:", settings.RemoteApplicationCmdLine ?? string.Empty);
            }
            else if (!string.IsNullOrEmpty(settings.AfterLoginProgram))
            {
                Line(rdp, "alternate shell:s:", settings.AfterLoginProgram);
            }

            // Gateway lines are written only when a gateway is in use and a host is named.
            if (settings.GatewayUsageMethod != RDPGatewayUsageMethod.DoNotUseAnRDPGateway && !string.IsNullOrEmpty(settings.GatewayHostname))
            {
                Line(rdp, "gatewayhostname:s:", settings.GatewayHostname);
                Line(rdp, "gatewayusagemethod:i:", ((int)settings.GatewayUsageMethod).ToString(CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrEmpty(settings.LoadBalanceInfo))
            {
                Line(rdp, "loadbalanceinfo:s:", settings.LoadBalanceInfo);
            }

            return rdp.ToString();
        }

        private static void Line(StringBuilder rdp, string key, string value)
        {
            // Lines end with CRLF, and a null value is written as empty.
            rdp.Append(key).Append(value ?? string.Empty).Append("\r\n");
        }

        private static void GetScreenSize(Connection connection, out int width, out int height)
        {
            width = 0;
            height = 0;
            // Custom takes the entry's RDP width and height. Default, Auto and FullScreen leave
            // both at 0, which suppresses the size lines.
            switch (connection.ScreenSize)
            {
                case ScreenSize.Custom:
                    width = connection.RDP.CustomWidth;
                    height = connection.RDP.CustomHeight;
                    return;
                case ScreenSize.Default:
                case ScreenSize.Auto:
                case ScreenSize.FullScreen:
                    return;
            }

            // Other sizes are read from the enum name in the form R<width>x<height>: "R1024x768"
            // gives 1024 and 768. The condition x > 1 requires at least one digit, and a failed
            // TryParse leaves 0.
            string name = connection.ScreenSize.ToString();
            int x = name.IndexOf('x');
            if (name.StartsWith("R", StringComparison.Ordinal) && x > 1)
            {
                int.TryParse(name.Substring(1, x - 1), out width);
                int.TryParse(name.Substring(x + 1), out height);
            }
        }

        private static string Csv(string value)
        {
            value = value ?? string.Empty;
            // A value is quoted only when it contains a comma, a quote or a line break, and inner
            // quotes are doubled. Example: a"b becomes "a""b".
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static void WriteProtected(string fileName, string content, string password)
        {
            // An empty password writes the content as is; otherwise the whole file is the base 64
            // of the password-encrypted text.
            File.WriteAllText(fileName, string.IsNullOrEmpty(password) ? content : Managed.EncryptWithPasswordAsBase64String(content, password), Encoding.UTF8);
        }

        /// <summary>A master key given as the base 64 of a 256-bit key encrypts with that key, anything else as a password.</summary>
        private static string Encrypt(string xml, string key)
        {
            byte[] keyBytes = TryDecodeKey(key);
            // A key that decodes to 32 bytes encrypts directly; any other text is used as a
            // password.
            return keyBytes != null ? Managed.EncryptWithKeyAsBase64String(xml, keyBytes) : Managed.EncryptWithPasswordAsBase64String(xml, key);
        }

        private string DecryptFile(string text)
        {
            // The session master key is tried first without prompting, and a failure falls through
            // to the prompt.
            if (AdvancedEncryptionManager.Masterkey != null)
            {
                string plain = TryDecrypt(() => Managed.DecryptWithKeyAsUtf8String(text, AdvancedEncryptionManager.Masterkey));
                if (plain != null)
                {
                    return plain;
                }
            }

            // The prompt repeats until a key decrypts the text or the user cancels; each wrong key
            // shows an error first.
            while (true)
            {
                var login = Kernel.UIService.ShowXmlMasteyKeyLogin();
                if (login == null || login.Canceled)
                {
                    return null;
                }

                // The same key-or-password rule as Encrypt applies, so a file opens with the same
                // text it was written with.
                byte[] keyBytes = TryDecodeKey(login.MasterKey);
                string plain = keyBytes != null
                    ? TryDecrypt(() => Managed.DecryptWithKeyAsUtf8String(text, keyBytes))
                    : TryDecrypt(() => Managed.DecryptWithPasswordAsUtf8String(text, login.MasterKey ?? string.Empty));
                if (plain != null)
                {
                    return plain;
                }

                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.TheMasterKeyIsInvalid);
            }
        }

        private static byte[] TryDecodeKey(string key)
        {
            try
            {
                byte[] bytes = Daldevel.Cryptography.Utils.DecodeFromBase64(key);
                // Only exactly 32 bytes count as a key. Other lengths, null or text that is not
                // base 64 give null, and the caller then treats the text as a password.
                return bytes != null && bytes.Length == 32 ? bytes : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only DaldevelCryptoException becomes null, meaning a wrong key; any other exception
        /// propagates to the caller.
        /// </summary>
        private static string TryDecrypt(Func<string> decrypt)
        {
            try
            {
                return decrypt();
            }
            catch (DaldevelCryptoException)
            {
                return null;
            }
        }
    }
}
