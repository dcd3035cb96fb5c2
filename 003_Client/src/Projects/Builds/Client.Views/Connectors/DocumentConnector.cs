/*
 * Launches a document entry's file or URL with an external program. PrepareProcessStartInfo turns
 * the connection's document into a ProcessStartInfo: it asks DocumentTypeService for the file
 * name, hands URLs over unchanged and checks that a local file exists. It then picks either
 * xdg-open or the document's configured program, and applies the document's working-directory,
 * run-as-administrator and shell-execute settings. Connect calls it, and Execute starts the
 * process and wraps it in a ConnectionResult of type Document. A missing file or a failed start
 * shows a message and yields null.
 */
using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using System.ComponentModel;
using System.IO;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Client;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    // Each document type descriptor is registered twice, once with each flag value, so this
    // connector is chosen for that type in either case.
    [ConnectorForConnectionTypeDescriptor(typeof(DefaultDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(DefaultDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(ImageDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(ImageDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(WordDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(WordDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(ExcelDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(ExcelDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(PowerPointDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(PowerPointDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(VideoDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(VideoDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextEditorDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(PDFDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(PDFDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(VisioDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(VisioDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(RichTextEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(RichTextEditorDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(CertificateDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(CertificateDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(PhonebookDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(PhonebookDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(EmailDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(EmailDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(OneNoteDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(OneNoteDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(SpreadsheetDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(SpreadsheetDocumentTypeDescriptor), true)]
    public class DocumentConnector : BaseConnector
    {
        // The out filename carries whatever PrepareDocument produced, even when null is returned,
        // so Connect can test it and use it in messages; only a null connection sets it to empty
        // here.
        public static ProcessStartInfo PrepareProcessStartInfo(Connection connection, out string filename)
        {
            if (connection == null)
            {
                filename = string.Empty;
                return null;
            }

            filename = DocumentTypeService.PrepareDocument(connection);

            // A URL is started as it is, before the empty and existence checks, and skips the
            // program, working-directory, administrator and shell-execute settings below.
            if (StringUtils.IsHttp(filename))
            {
                return new ProcessStartInfo(filename);
            }

            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }
            
            // A relative name is resolved against the current directory before the existence
            // check.
            if (!File.Exists(Path.GetFullPath(filename)))
            {
                UIService.ShowErrorMessage(MsgResources.TheFileDoesNotExist);
                return null;
            }

            string program;
            string arguments;
            
            // With no configured program the file goes to xdg-open. Either way the file name has
            // its variables expanded and its outer quotes removed, and it is quoted once again
            // below, so a path with spaces stays one argument.
            if (string.IsNullOrEmpty(connection.Document.Program))
            {
                program = "xdg-open";
                arguments = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(filename));
            }
            else
            {
                program = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(connection.Document.Program));
                program = StringUtils.EnsureQuote(program, false);

                arguments = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(filename));
            }

            // A program given relatively, such as ./tools/view, is made absolute against the
            // current directory.
            if (program.StartsWith("."))
            {
                program = Path.GetFullPath(program);
            }
            
            arguments = StringUtils.EnsureQuote(arguments, false);

            ProcessStartInfo processStartInfo = new ProcessStartInfo(program, arguments);

            // The working directory becomes the program's folder. For xdg-open, GetFullPath
            // resolves the bare name against the current directory, so the working directory
            // becomes that current directory.
            if (connection.Document.UseDefaultWorkingDirectory)
            {
                string temp = Path.GetFullPath(StringUtils.RemoveQuotes(program));
                if (!string.IsNullOrEmpty(temp))
                {
                    processStartInfo.WorkingDirectory = StringUtils.NullToEmpty(System.IO.Path.GetDirectoryName(temp));
                }
            }
            else if (!string.IsNullOrEmpty(connection.Document.WorkingDirectory))
            {
                processStartInfo.WorkingDirectory = StringUtils.RemoveQuotes(connection.Document.WorkingDirectory);
            }

            if (connection.Document.RunAsAdministrator)
            {
                Business.BusinessHelper.SetProcessStartInfoForRunAsAdmin(processStartInfo);
            }
            
            // Assigned after the run-as-administrator helper, so the document's own setting is the
            // one that stays.
            processStartInfo.UseShellExecute = connection.Document.UseShellExecute;
            return processStartInfo;
        }

        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            string filename;
            ProcessStartInfo processStartInfo = PrepareProcessStartInfo(connection, out filename);
            // Both must be present: a null start info covers a null connection, a missing file or
            // an empty name.
            if (processStartInfo == null || string.IsNullOrEmpty(filename))
            {
                return null;
            }
            
            try
            {
                return Execute(connection, filename, processStartInfo, openConnectionMode);
            }
            catch (Win32Exception ex)
            {
                // The file name and the exception's message go both into the log and into the
                // error shown to the user.
                string msg = string.Format(MsgResources.UnableToExecuteTheCommandLineXCrLfCrLfY, filename, ex.Message);
                LogManager.LogInfo(msg);
                UIService.ShowErrorMessage(msg);
            }
            
            return null;
        }

        private static ConnectionResult Execute(Connection connection, string fileName, ProcessStartInfo processStartInfo, OpenConnectionMode openConnectionMode)
        {
            Process process = new Process
            {
                StartInfo = processStartInfo
            };

            bool started;
            try
            {
                // Any failure to start is reported as no application being able to open the file,
                // and no result is returned.
                started = process.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                UIManager.ShowMessage("No application knows how to open " + fileName);
                return null;
            }

            // A negative Id also brings up the message, but a result holding the process is still
            // returned, as it is when Start returns false.
            if (started && process.Id < 0)
            {
                UIManager.ShowMessage("No application knows how to open " + fileName);
            }

            return new ConnectionResult(ConnectionType.Document, connection, openConnectionMode, process);
        }
    }
}
