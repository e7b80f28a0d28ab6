/*
 * Runs the two steps of importing sessions. DoImport lets the user pick files and a target folder
 * and hands them to ImportExportService. SelectImportSessionList shows parsed connections for
 * selection and adds the chosen ones to the current store inside one data source batch. Duplicate
 * IDs are resolved through a prompt whose answer can carry over to later items, and clear-text
 * secrets are moved into their stored fields before each add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class SessionMenuManager
	{
		
		public static void DoImport(string[] importFilter = null)
		{
			if (ConnectionManager.DataSource.IsExpired) {
				UIService.ShowExpiredSubscriptionMessage();
				return;
			}
			
			var dialog = new SelectImportFileWindow();

			// The current group is preselected as the target only when a group other than the
			// connection root is selected.
			if (UIManager.FrmMain.IsGroupSelected && !UIManager.FrmMain.IsConnectionRootSelected) {
				dialog.CurrentFolder = UIManager.FrmMain.CurrentGroup;
			}

			if (!ArrayUtils.IsNullOrEmpty(importFilter)) {
				dialog.ImportFilter = importFilter;
			}

			// The view is refreshed only after OK with at least one file; the dialog is destroyed
			// on both paths.
			if (dialog.Run() == (int) Gtk.ResponseType.Ok && dialog.FilesList.Length > 0) {
				ImportExportService.ImportOrLinkFiles(dialog.FilesList, true, dialog.SelectedFolder);
                dialog.Destroy();
				UIManager.FrmMain.RefreshView(true);
			} else {
                dialog.Destroy();
			}
		}
		
		public static bool SelectImportSessionList(Connection[] connections, CsvPasswordImporter importer = null)
		{
			// A null importer passes null for all three values through the null-conditional
			// operator.
			return SelectImportSessionList(connections, importer?.SkipCount, importer?.ErrorCount, importer?.Separator);
		}

		private static bool SelectImportSessionList(Connection[] connections, int? skipCount, int? errorCount, int? parseCount)
		{
			var dialog = new ImportItemsWindow();
			dialog.LoadItems(ToImportItems(connections));

			if (dialog.Run() != (int) Gtk.ResponseType.Ok) {
                dialog.Destroy();
				return false;
			}

			// OK with nothing selected counts as success but opens no batch.
			if (dialog.SelectedImportItems.Length == 0) {
                dialog.Destroy();
				return true;
			}

			try {
				ConnectionManager.DataSource.BeginBatch();

				UIService.ShowWaitProgress(MsgResources.Importing);

				DuplicateAction duplicateAction = DuplicateAction.None;

				var finalConnectionsList = new List<Connection>();

				var selectedConnection = new List<Connection>();

				foreach (var importItem in dialog.SelectedImportItems) {
					if (importItem.Tag is Connection connection) {
						selectedConnection.Add(connection);
					}
				}
				
				// With ChangeID set, the selection is replaced by what ChangeConnectionsIDs
				// returns for the items that are not secure notes.
				if (dialog.ChangeID) {
					var updatedGuidConnections = ConnectionManager.ChangeConnectionsIDs(selectedConnection.Where(c => c.ConnectionType != ConnectionType.SecureNote).ToArray());
					selectedConnection = updatedGuidConnections.ToList();
				}

				foreach (var c in selectedConnection) {
					if (c == null){ continue; }
					// An ID not yet present in the target store (the private one when
					// PrivateConnectionManager.IsCurrent) is added as is; private imports are also
					// flagged IsPrivate.
					if (PrivateConnectionManager.IsCurrent == false) {
						if (!ConnectionManager.Exists(c.ID)) {
							finalConnectionsList.Add(c);
							continue; // Add the connection
						}
					} else {
						if (!PrivateConnectionManager.Exists(c.ID)) {
							c.IsPrivate = true;
							finalConnectionsList.Add(c);
							continue; // Add the connection
						}
					}

					// duplicateAction lives across iterations: SkipAll drops every later
					// duplicate, the All answers apply without asking, and single answers leave a
					// value that asks again. For example, three duplicates answered Skip then
					// DuplicateAll: the first is dropped, the second prompts again and gets a new
					// GUID, and the third gets one without asking.
					if (duplicateAction != DuplicateAction.SkipAll) {
						// Ask question if user has not selected a action
						if (duplicateAction == DuplicateAction.OverwriteAll) {
							finalConnectionsList.Add(c);
						} else if (duplicateAction == DuplicateAction.DuplicateAll) {
							c.ID = Guid.NewGuid();
							finalConnectionsList.Add(c);
						} else {
							string message = string.Format(MsgResources.TheSessionXAlreadyExistsPleaseSelectAnAction, c.Name);
							duplicateAction = UIService.ShowDuplicateActionMessage(message, true);
							switch (duplicateAction) {
								case DuplicateAction.None:
									// A None answer aborts the whole import: nothing queued so far
									// is added, and the finally block still ends the batch.
									return false;
								case DuplicateAction.Skip:
									continue;
								case DuplicateAction.Overwrite:
								case DuplicateAction.OverwriteAll:
									finalConnectionsList.Add(c);
									continue;
								case DuplicateAction.Duplicate:
								case DuplicateAction.DuplicateAll:
									c.ID = Guid.NewGuid();
									finalConnectionsList.Add(c);
									continue;
							}
						}
					}
				}

				foreach (var connection in finalConnectionsList) {
					// Each clear-text field is moved into its stored form and then blanked, so the
					// connection is added without the plain value.
					if (!string.IsNullOrEmpty(connection.ClearTextPassword)) {
						ConnectionTypeService.SetHostPassword(connection, connection.ClearTextPassword);
						connection.ClearTextPassword = string.Empty;
					}

					if (!string.IsNullOrEmpty(connection.DataEntry.ClearTextSecureNote) && connection.DataEntry.HasType(DataEntryConnectionType.SecureNote)) {
						// The plain note text is turned into RTF by loading it into a WinForms
						// RichTextBox.
						var rtb = new RichTextBox { Text = connection.DataEntry.ClearTextSecureNote };
						connection.DataEntry.SecureNoteRtf = rtb.Rtf;
						connection.DataEntry.ClearTextSecureNote = string.Empty;
					}

					if (!string.IsNullOrEmpty(connection.Credentials.ClearTextConnectionString) && connection.Credentials.CredentialType == CredentialResolverConnectionType.ConnectionString) {
						connection.Credentials.ConnectionString = connection.Credentials.ClearTextConnectionString;
						connection.Credentials.ClearTextConnectionString = string.Empty;
					}

					ConnectionManager.AddConnection(ConnectionManager.DataSource, connection, connection.SharedTemplate, false, false);
				}
			} finally {
                // Runs on every exit once the try block is entered, including the early return
                // false, so the dialog closes and the batch ends.
                dialog.Destroy();
				UIService.HideWaitProgress();
				ConnectionManager.DataSource.EndBatch();
			}

			return true;
		}

		private static ImportItem[] ToImportItems(Connection[] connections)
		{
			if (ArrayUtils.IsNullOrEmpty(connections)) {
				return new ImportItem[] { };
			}

			List<ImportItem> importItems = new List<ImportItem>();
			foreach (Connection c in connections) {
				// URL entries pass DataEntry.Url where all others pass Host as the item's third
				// value.
				if (c.ConnectionType == ConnectionType.URL) {
					importItems.Add(new ImportItem(c.Group, c.Name, c.DataEntry.Url, c));
				} else {
					importItems.Add(new ImportItem(c.Group, c.Name, c.Host, c));
				}
			}

			return importItems.ToArray();
		}
	}
}
