/*
 * Finds, names and deletes the per-connection session log and recording files in the current data
 * source's directories. Each file is named after its connection's ID plus an extension. The path
 * helpers build names from Connection.ID, and GetFiles reverses that by matching a file's base
 * name against the IDs of the public connections, then the private ones. Listing returns
 * SessionFile records that carry a display name, an icon and the UTC last-write time. Deleting
 * logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class SessionLogsManager
	{
		/// <summary>
		/// Immutable snapshot of one file found by GetFiles; Name and Image come from the matching
		/// connection or from the unknown fallback.
		/// </summary>
		public class SessionFile
		{
			private readonly string file;
			private readonly Pixbuf image;
			private readonly DateTime lastModified;
			private readonly string name;
			private readonly FileType type;

			public SessionFile(string file, FileType type, string name, Pixbuf image, DateTime lastModified)
			{
				this.file = file;
				this.type = type;
				this.name = name;
				this.image = image;
				this.lastModified = lastModified;
			}

			public string File => file;

			public Pixbuf Image => image;

			public DateTime LastModified => lastModified;

			public string Name => name;

			public FileType Type => type;
		}

		public enum FileType
		{
			Log,

			Recording
		}

		private const string SESSION_LOG_EXTENSION = "log";
		private const string SESSION_RECORDING_EXTENSION = "trp";
		/// <summary>
		/// Recordings under this older extension are still listed and deleted alongside the current
		/// one.
		/// </summary>
		private const string SESSION_RECORDING_EXTENSION_LEGACY = "recording";

		/// <summary>
		/// Blank 32x32 RGBA icon shared by every listed file whose name matches no connection.
		/// </summary>
		private static readonly Pixbuf unknownImage = new Pixbuf(Gdk.Colorspace.Rgb, true, 8, 32, 32);

		public static void DeleteLogFile(Connection connection)
		{
			if (connection == null) { return; }

			string file = GetLogFilePath(connection);

			DeleteFile(file);
		}

		public static void DeleteRecordingFile(Connection connection)
		{
			if (connection == null) { return; }

			string file = GetRecordingFilePath(connection);

			DeleteFile(file);
			// A connection may still have a recording under the old extension, so both id.trp and
			// id.recording in the same folder are removed; a file that does not exist is ignored.
			DeleteFile(Path.ChangeExtension(file, SESSION_RECORDING_EXTENSION_LEGACY));
		}

		public static SessionFile[] GetAllSessionLogs()
		{
			return GetFiles(FileManager.CurrentDataSourceSessionLogsDirectory, FileType.Log);
		}

		public static SessionFile[] GetAllSessionRecordings()
		{
			return GetFiles(FileManager.CurrentDataSourceSessionRecordingsDirectory, FileType.Recording);
		}

		public static string GetLogFileName(Connection connection)
		{
			if (connection == null) { return null; }

			// The name is the connection ID followed by ".log", as in <id>.log; GetFiles relies on
			// this to map a file back to its connection.
			return string.Format("{0}.{1}", connection.ID, SESSION_LOG_EXTENSION);
		}

		public static string GetLogFilePath(Connection connection)
		{
			if (connection == null) { return null; }

			string dataSourceSessionLogsDirectory = FileManager.CurrentDataSourceSessionLogsDirectory;
			string logFileName = GetLogFileName(connection);

			if (logFileName == null) { return null; }

			return FileUtils.Combine(dataSourceSessionLogsDirectory, logFileName);
		}

		public static string GetRecordingFileName(Connection connection)
		{
			if (connection == null) { return null; }

			return string.Format("{0}.{1}", connection.ID, SESSION_RECORDING_EXTENSION);
		}
		
		public static string GetRecordingFilePath(Connection connection)
		{
			if (connection == null) { return null; }

			string dataSourceSessionLogsDirectory = FileManager.CurrentDataSourceSessionRecordingsDirectory;
			string logFileName = GetRecordingFileName(connection);

			if (logFileName == null) { return null; }

			return FileUtils.Combine(dataSourceSessionLogsDirectory, logFileName);
		}

		private static void DeleteFile(string filePath)
		{
			if (filePath == null) { return; }

			// Errors such as a locked file or a missing permission are logged and swallowed, so
			// callers never get an exception from a delete.
			try {
				if (System.IO.File.Exists(filePath)) {
					System.IO.File.Delete(filePath);
				}
			} catch (Exception e) {
				LogManager.LogError(e);
			}
		}

		private static SessionFile[] GetFiles(string folder, FileType type)
		{
			string[] extentions;

			if (type == FileType.Recording) {
				extentions = new[] { SESSION_RECORDING_EXTENSION, SESSION_RECORDING_EXTENSION_LEGACY };
			} else {
				extentions = new[] { SESSION_LOG_EXTENSION };
			}

			string[] allFiles;

			try {
				// A missing folder, or one that cannot be read, yields an empty array rather than
				// an error.
				if (Directory.Exists(folder)) {
					allFiles = Directory.GetFiles(folder);
				} else {
					return new SessionFile[] { };
				}
			} catch (Exception exception) {
				LogManager.LogError(exception);
				return new SessionFile[] { };
			}

			List<Connection> publicConnections = EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.ToList();
			List<Connection> privateConnections = PrivateConnectionManager.ConnectionWithSubConnections.ToList();

			var sessionFiles = new List<SessionFile>();

			foreach (string f in allFiles) {
				FileInfo fileInfo;
				try {
					fileInfo = new FileInfo(f);
				} catch {
					continue;
				}

				foreach (string extention in extentions) {
					// FileInfo.Extension includes the dot and the comparison is case-sensitive, so
					// "x.TRP" is skipped; at most one extension can match, so each file gives at
					// most one entry.
					if (fileInfo.Extension != "." + extention) { continue; }

					string fileName = Path.GetFileName(f);
					string connectionId = Path.GetFileNameWithoutExtension(f);

					// Upper-casing both sides makes the ID match case-insensitive; public
					// connections are searched first, so a file whose ID exists in both lists
					// takes the public one's name and icon.
					Connection connection = publicConnections.FirstOrDefault(c => string.Equals(c.ID.ToString().ToUpper(), connectionId.ToUpper()));

					if (connection == null) {
						connection = privateConnections.FirstOrDefault(c => string.Equals(c.ID.ToString().ToUpper(), connectionId.ToUpper()));
					}

					string name;

					Pixbuf image;

					if (connection != null) {
						name = connection.NameFormatted + "." + extention;
						image = ImageManager.GetSmallImage(connection).ToPixbuf();
					} else {
						// Files whose base name matches no connection are still listed, shown as
						// the unknown label followed by the file name in angle brackets.
						name = UIResources.lblUnknown + " <" + fileName + ">";
						image = unknownImage;
					}

					sessionFiles.Add(new SessionFile(f, type, name, image, fileInfo.LastWriteTimeUtc));
				}
			}

			return sessionFiles.ToArray();
		}
	}
}
