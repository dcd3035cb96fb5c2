/*
 * Turns CSV rows into Connection objects for import. The public Import opens either a file path or
 * pasted text, configures a CsvReader with the chosen delimiter and header flag, and passes it to
 * the private Import. That method walks the records, tracks skipped and failed record numbers, and
 * calls CreateConnection for each good row. CreateConnection picks the connection kind from the
 * import mode and then applies every mapping. Each mapping is a template whose $column$ tokens
 * ResolveVariables fills from the current row. Rows that yield no connection or no name count as
 * skipped and do not stop the import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CsvImportManager
    {
        /// <summary>
        /// Shows the message and returns null when reading fails with an IOException; no other
        /// exception type is caught here, so the rest reach the caller.
        /// </summary>
        public static CsvImportResult Import(CsvImportSettings settings)
        {
            try
            {
                // IsUsingFilePath picks the source: when true CsvFilePath is read from disk,
                // otherwise CsvPasteValue is parsed as in-memory text. Both readers are disposed
                // when the import returns.
                using (TextReader reader = settings.IsUsingFilePath ? (TextReader)new StreamReader(settings.CsvFilePath) : new StringReader(settings.CsvPasteValue))
                using (var csv = new CsvReader(reader, System.Threading.Thread.CurrentThread.CurrentCulture))
                {
                    // These must be set before the first Read, because the private Import decides
                    // from HasHeaderRecord whether the first record is consumed as the header.
                    csv.Configuration.Delimiter = settings.Delimiter;
                    csv.Configuration.HasHeaderRecord = settings.HasHeader;

                    return Import(csv, settings);
                }
            }
            catch (IOException e)
            {
                UIManager.ShowErrorMessage(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one connection from a row. It returns null when the import mode matches none of
        /// the cases, and the caller records that row as skipped. The mode decides the connection
        /// kind, then the mappings fill its fields; a later mapping for the same property
        /// overwrites an earlier one.
        /// </summary>
        private static Connection CreateConnection(string[] data, string[] headers, CsvImportSettings settings)
        {
            Connection connection = null;

            switch (settings.ConnectionType)
            {
                case GenericCsvImportMode.Template:
                    // Template mode takes no row data to choose the kind and starts from the
                    // template selected by TemplateId.
                    connection = Kernel.TemplateService.CreateFromTemplate(settings.TemplateId.ToString());
                    break;
                case GenericCsvImportMode.ConnectionType:
                    var csvImportMapping = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionType);
                    var csvImportMappingVendor = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionVendorType);
                    // A missing mapping resolves to an empty string, which leads to the Putty
                    // default below.
                    string mapping = csvImportMapping != null ? ResolveVariables(data, headers, csvImportMapping) : string.Empty;
                    string mappingVendor = csvImportMappingVendor != null ? ResolveVariables(data, headers, csvImportMappingVendor) : string.Empty;

                    // This TryParse overload is case-sensitive, and like any Enum.TryParse it also
                    // accepts numeric text such as "1".
                    if (Enum.TryParse(mapping, out ConnectionType parseResult))
                    {
                        connection = Kernel.ConnectionService.CreateConnectionInstance(parseResult);
                    }
                    else
                    {
                        // Blank text falls back to Putty. Non-blank text that is not an enum name
                        // is passed, with the resolved vendor text, to the lookup by type name.
                        connection = string.IsNullOrWhiteSpace(mapping) ? Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Putty) : Kernel.ConnectionService.CreateConnectionByTypeName(mapping, mappingVendor);
                    }
                    break;
                case GenericCsvImportMode.SingleConnection:
                    // Single-connection mode always makes a credential connection with static
                    // credentials; the mappings below supply its values.
                    connection = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Credential);
                    connection.Credentials.CredentialType = CredentialResolverConnectionType.Static;
                    break;
                case GenericCsvImportMode.DataEntry:

                    var csvImportMappingDataEntry = settings.ImportMappings.FirstOrDefault(x => x.ImportProperty == ImportProperty.ConnectionType);
                    // Unlike the connection-type mode, this parse ignores case. A missing or
                    // unparsed value defaults to the Web data entry type, and that type decides
                    // which DataEntry fields the domain, password and username mappings fill.
                    var isParsed = Enum.TryParse(csvImportMappingDataEntry != null ? ResolveVariables(data, headers, csvImportMappingDataEntry) : string.Empty, true, out DataEntryConnectionType type);
                    connection = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.DataEntry);
                    connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(isParsed ? type : DataEntryConnectionType.Web));
                    connection.OpenEmbedded = true;
                    break;
            }

            if (connection == null)
            {
                return null;
            }

            // Every mapping is resolved against the row, including the connection type and vendor
            // mappings; those have no case below and only took part in choosing the kind above.
            foreach (CsvImportMapping csvImportMapping in settings.ImportMappings)
            {
                string variable = ResolveVariables(data, headers, csvImportMapping);

                switch (csvImportMapping.ImportProperty)
                {
                    case ImportProperty.Description:
                        connection.Description = Utils.HtmlUtils.UrlDecode(variable);
                        break;
                    case ImportProperty.Domain:
                        connection.HostDomain = variable;

                        // The value goes into the host field and also into either the web or the
                        // plain data entry field, depending on whether the data entry types
                        // include Web. Password and username follow the same split.
                        if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                        {
                            connection.DataEntry.WebDomain = variable;
                        }
                        else
                        {
                            connection.DataEntry.Domain = variable;
                        }
                        break;
                    case ImportProperty.Group:
                        connection.Group = variable;
                        break;
                    case ImportProperty.Name:
                        connection.Name = variable;
                        break;
                    case ImportProperty.Password:
                        connection.HostPassword = variable;

                        if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                        {
                            connection.DataEntry.WebPassword = variable;
                        }
                        else
                        {
                        	connection.DataEntry.Password = variable;
                        }
                        break;
                    case ImportProperty.Url:
                    // Url and Host mappings share this branch and both set Host. Only in data
                    // entry mode is the value also stored as the data entry URL, which later
                    // serves as the fallback name.
                    case ImportProperty.Host:
                        connection.Host = variable;

                        if (settings.ConnectionType == GenericCsvImportMode.DataEntry)
                        {
                            connection.DataEntry.Url = variable;
                        }
                        break;
                    case ImportProperty.Port:
                        // A failed parse leaves port at 0, so "3389" gives 3389 while "" or "abc"
                        // sets HostPort to 0.
                        int.TryParse(variable, out var port);
                        connection.HostPort = port;
                        break;
                    case ImportProperty.Username:
                        connection.HostUserName = variable;
                        if (connection.DataEntry.HasType(DataEntryConnectionType.Web))
                        {
                            connection.DataEntry.WebUserName = variable;
                        }
                        else
                        {
							connection.DataEntry.UserName = variable;
                        }
                        break;
                    case ImportProperty.CustomField1:
                        connection.MetaInformation.CustomField1Value = variable;
                        break;
                    case ImportProperty.CustomField2:
                        connection.MetaInformation.CustomField2Value = variable;
                        break;
                    case ImportProperty.CustomField3:
                        connection.MetaInformation.CustomField3Value = variable;
                        break;
                    case ImportProperty.CustomField4:
                        connection.MetaInformation.CustomField4Value = variable;
                        break;
                    case ImportProperty.CustomField5:
                        connection.MetaInformation.CustomField5Value = variable;
                        break;
                    case ImportProperty.Keywords:
                        connection.MetaInformation.Keywords = variable;
                        break;
                    case ImportProperty.DataEntryCustomResolver:
                        try
                        {
                            // The property name is the mapping template with its dollar signs
                            // removed, so "$Notes$" targets Notes, while the value is the resolved
                            // column text. A failure is only logged, so one bad custom field does
                            // not reject the row.
                            connection.SetPropertyDirect(string.Empty, csvImportMapping.MappingField.Replace("$", string.Empty), variable);
                        }
                        catch (Exception e)
                        {
                            LogManager.LogDebug(e);
                        }
                        break;
                }
            }

            // With no name mapped, the data entry URL becomes the name; if that is empty too, the
            // caller skips the row.
            if (string.IsNullOrEmpty(connection.Name))
            {
                connection.Name = connection.DataEntry.Url;
            }

            return connection;
        }

        /// <summary>
        /// Reads every record and returns the built connections plus the record numbers that were
        /// skipped or threw. lineCount counts records as they are read, header included, so the
        /// first data record is 2 with a header and 1 without.
        /// </summary>
        private static CsvImportResult Import(CsvReader reader, CsvImportSettings settings)
        {
            var lineCount = 0;
            var skippedLines = new List<int>();
            var errorLines = new List<int>();

            var connections = new List<Connection>();
            // The main form's current group is read once, before the loop, and combined with each
            // imported connection's group.
            var currentGroup = ((IConnectionSource)UIManager.FrmMain).CurrentGroup;

            string[] headers = new string[0];

            if (reader.Configuration.HasHeaderRecord)
            {
                // Read followed by ReadHeader consumes the first record as the header. Those
                // header names are what $name$ tokens match against.
                reader.Read();
                reader.ReadHeader();
                lineCount++;

                headers = reader.Context.HeaderRecord;
            }

            bool isBadRow = false;
            // CsvHelper calls this for malformed data during Read instead of throwing. The flag is
            // checked and reset after Read returns, so only that record is skipped.
            reader.Configuration.BadDataFound = context => { isBadRow = true; };

            var parseCount = 0;
            while (reader.Read())
            {
                lineCount++;

                if (isBadRow)
                {
                    isBadRow = false;
                    skippedLines.Add(lineCount);
                    continue;
                }

                try
                {
                    // ParseCount counts every record handed to CreateConnection, whether it
                    // succeeds, is skipped or throws; bad-data records are excluded.
                    parseCount++;
                    // Without a header, names are generated once from the first data record's
                    // width. Three fields give col1, col2 and col3, so a mapping of $col2$ reads
                    // the second field; fields beyond that width in later rows cannot be
                    // referenced.
                    if (headers.Length == 0)
                    {
                        headers = new string[reader.Context.Record.Length];
                        for (int i = 0; i < reader.Context.Record.Length; i++)
                        {
                            headers[i] = $"col{i + 1}";
                        }
                    }

                    Connection connection = CreateConnection(reader.Context.Record, headers, settings);
                    // A null result or a blank name counts as skipped, not as an error.
                    if (connection == null || string.IsNullOrWhiteSpace(connection.Name))
                    {
                        skippedLines.Add(lineCount);
                        continue;
                    }

                    connection.Group = Utils.FileUtils.Combine(currentGroup, connection.Group);
                    connections.Add(connection);
                }
                catch (Exception e)
                {
                    // Any exception while building a row is logged and its record number is kept
                    // in ErrorLines; the loop then continues with the next record.
                    LogManager.LogDebug(e);
                    errorLines.Add(lineCount);
                }
            }

            return new CsvImportResult()
            {
                Connections = connections.ToArray(),
                SkippedLines = skippedLines.ToArray(),
                ErrorLines = errorLines.ToArray(),
                ParseCount = parseCount
            };
        }

        /// <summary>
        /// Fills each $name$ token in the mapping template with the row value of the column whose
        /// header matches, ignoring case. For headers Host and Port and row values srv and 22, the
        /// template "$host$:$PORT$" becomes "srv:22". An unknown name, or a column past the end of
        /// the row, becomes empty. Text without tokens comes back unchanged and acts as a constant.
        /// </summary>
        private static string ResolveVariables(string[] data, string[] headers, CsvImportMapping map)
        {
            var headersLower = headers.Select(x => x.ToLower()).ToList();
            string value = map.MappingField;

            // The lazy .*? keeps adjacent tokens apart, so "$a$$b$" yields the matches $a$ and $b$
            // instead of a single match.
            var reg = new Regex(@"\$(.*?)\$");
            MatchCollection mc = reg.Matches(map.MappingField);

            for (int i = 0; i < mc.Count; ++i)
            {
                var variable = mc[i].Value;
                var index = headersLower.IndexOf(variable.Trim('$').ToLower());
                var dataValue = index >= 0 && index < data.Length ? data[index] : string.Empty;

                // Dollar signs in the data are doubled because $ starts a substitution in a Regex
                // replacement string. IgnoreCase matches the token regardless of letter case, and
                // every occurrence of it is replaced in one pass.
                value = Regex.Replace(value, Regex.Escape(variable), dataValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return value;
        }

        /// <summary>
        /// Pairs a target property with a template whose $column$ tokens are filled from each row.
        /// </summary>
        public class CsvImportMapping
        {
            public ImportProperty ImportProperty { get; set; }
            public string MappingField { get; set; }
        }

        public class CsvImportResult
        {
            public Connection[] Connections { get; set; }

            public int[] SkippedLines { get; set; }
            /// <summary>
            /// Record numbers here and in ErrorLines use Import's record count, which includes the
            /// header record.
            /// </summary>
            public int SkipCount => SkippedLines.Length;

            public int[] ErrorLines { get; set; }
            public int ErrorCount => ErrorLines.Length;

            public int ParseCount { get; set; }
        }

        /// <summary>
        /// IsUsingFilePath selects between CsvFilePath and CsvPasteValue, and TemplateId is read
        /// only in Template mode.
        /// </summary>
        public class CsvImportSettings
        {
            public GenericCsvImportMode ConnectionType;
            public string Delimiter;
            public bool HasHeader;
            public bool IsUsingFilePath;
            public Guid TemplateId;

            public CsvImportMapping[] ImportMappings;

            public string CsvFilePath;
            public string CsvPasteValue;
        }
    }
}
