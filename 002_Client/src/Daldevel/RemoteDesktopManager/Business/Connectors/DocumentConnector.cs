/*
 * Opens a document entry in an external program. PrepareProcessStartInfo asks DocumentTypeService
 * for the document's file, then builds a ProcessStartInfo from the entry's program, working
 * directory, elevation and shell settings. Connect calls it and hands the result to Execute, which
 * starts the process and wraps it in a ConnectionResult. Each step returns null when it cannot
 * continue, showing a message for a missing file or a failed start, and Connect passes that null
 * on.
 */
using System;
using System.Diagnostics;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Microsoft.Win32;
using Daldevel.RemoteDesktopManager.Properties;
using Client;
using System.ComponentModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof (CertificateDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (CertificateDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (DefaultDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (DefaultDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (EmailDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (EmailDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (ExcelDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (ExcelDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (HtmlDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (HtmlDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (ImageDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (ImageDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (OneNoteDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (OneNoteDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (PDFDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (PDFDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (PhonebookDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (PhonebookDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (PowerPointDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (PowerPointDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (RichTextEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (RichTextEditorDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (SpreadsheetDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (SpreadsheetDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (TextEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (TextEditorDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (VideoDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (VideoDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (VisioDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (VisioDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof (WordDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof (WordDocumentTypeDescriptor), true)]
    public class DocumentConnector : BaseConnector
    {
        // When connection is null, returns null with an empty filename; otherwise filename is
        // always set to what DocumentTypeService prepared.
        public static ProcessStartInfo PrepareProcessStartInfo(Connection connection, out string filename)
        {
            if (connection == null)
            {
                filename = string.Empty;
                return null;
            }

            filename = DocumentTypeService.PrepareDocument(connection, true);

            // A web address is checked before the empty test and started directly, skipping the
            // program, working directory and elevation settings below.
            if (Daldevel.Utils.StringUtils.IsHttp(filename))
            {
                return new ProcessStartInfo(filename);
            }
            
            // An empty result returns null without any message.
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }
            
            if (!File.Exists(Path.GetFullPath(filename)))
            {
                UIService.ShowErrorMessage(MsgResources.TheFileDoesNotExist, false);
                return null;
            }

            var executableFile = "";
            var executableArgs = "";

            // With no program set, the file is handed to xdg-open; otherwise the configured
            // program, with its variables expanded, gets the file as its argument.
            if (string.IsNullOrEmpty(connection.Document.Program))
            {
                executableFile = "xdg-open";
                executableArgs = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(filename));
            }
            else
            {
                // Quotes are stripped after expansion and then added back once, so a program
                // written with or without quotes ends up quoted the same way.
                executableFile = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(connection.Document.Program));
                executableFile = StringUtils.EnsureQuote(executableFile, false);
                executableArgs = StringUtils.RemoveQuotes(VariableManager.ExpandVariables(filename));
            }

            if (executableFile.StartsWith("."))
            {
                executableFile = Path.GetFullPath(executableFile);
            }
           
            // The file argument is quoted in both branches, so a path with spaces reaches the
            // program as one argument.
            executableArgs = StringUtils.EnsureQuote(executableArgs, false);

            var startInfo = new ProcessStartInfo(executableFile, executableArgs);

            if (connection.Document.UseDefaultWorkingDirectory)
            {
                // Quotes are removed again because the executable may have been quoted above. For
                // xdg-open, GetFullPath resolves the bare name against the current directory, so
                // the working directory becomes that directory.
                var fullPath = Path.GetFullPath(StringUtils.RemoveQuotes(executableFile));
                if (!string.IsNullOrEmpty(fullPath))
                {
                    startInfo.WorkingDirectory = StringUtils.NullToEmpty(Path.GetDirectoryName(fullPath));
                }
            }
            else if(!string.IsNullOrEmpty(connection.Document.WorkingDirectory))
            {
                // Used only when the default directory is not requested and the entry names a
                // directory.
                startInfo.WorkingDirectory = StringUtils.RemoveQuotes(connection.Document.WorkingDirectory);
            }

            if (connection.Document.RunAsAdministrator)
            {
                BusinessHelper.SetProcessStartInfoForRunAsAdmin(startInfo);
            }

            startInfo.UseShellExecute = connection.Document.UseShellExecute;

            return startInfo;
        }

        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            var processStartInfo = PrepareProcessStartInfo(connection, out var fileName);
            
            // A start info without a filename counts as nothing to open.
            if (processStartInfo == null || string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            try
            {
                return Execute(connection, fileName, processStartInfo, openConnectionMode);
            }
            catch (Win32Exception ex)
            {
                // The message names the file and the system error text; it is logged as
                // information and shown to the user.
                var message = string.Format(MsgResources.UnableToExecuteTheCommandLineXCrLfCrLfY, fileName, ex.Message);
                
                LogManager.LogInfo(message);
                
                UIService.ShowErrorMessage(message, false);

                return null;
            }
        }

        private static ConnectionResult Execute(Connection connection, string fileName,
            ProcessStartInfo processStartInfo, OpenConnectionMode openConnectionMode)
        {
            var process = new Process {StartInfo = processStartInfo};

            try
            {
                // A start failure is reported to the user and nothing is opened.
                process.Start();
            }
            catch (Exception e)
            {
                // The exception is written to the console only, not to the log manager.
                Console.WriteLine(e);
                UIManager.ShowMessage("No application knows how to open " + fileName);
                return null;
            }

            // A negative Id shows the same message, yet the result is still returned.
            if (process.Id < 0)
            {
                UIManager.ShowMessage("No application knows how to open " + fileName);
            }
    
            // Every document started here is reported with ConnectionType.FileExplorer, whatever
            // its document type.
            return new ConnectionResult(ConnectionType.FileExplorer, connection, openConnectionMode, process);
        }
    }
}
