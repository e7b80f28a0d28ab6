/*
 * Lists a data source's backup history from RDMOManager in a sortable view that works in one of
 * two modes. In Manage mode the action buttons and a right-click menu are available, and
 * activating a row toggles its star; in Restore mode selection is single, a Select button shows,
 * and activating the one selected row answers Ok so the caller can read SelectedBackupHistory.
 * LoadBackupHistory must run first, since it stores the data source name that every star, note and
 * delete call and every refresh uses. Each change ends with a click on the refresh button.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System.Globalization;

namespace Client.Windows
{
    public class RDMOBackupHistoryWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indexes of storeBackup rows, matching the order of the values appended in
        /// LoadBackupHistory; column 9 holds the RDMOBackupHistory object itself, which the
        /// selection and the star sort read back.
        /// </summary>
        private const int MODEL_COLUMN_IMAGE = 0;
        private const int MODEL_COLUMN_ID = 1;
        private const int MODEL_COLUMN_DATE = 2;
        private const int MODEL_COLUMN_USERNAME = 3;
        private const int MODEL_COLUMN_MACHINENAME = 4;
        private const int MODEL_COLUMN_NOTE = 5;
        private const int MODEL_COLUMN_ENTRYCOUNT = 6;
        private const int MODEL_COLUMN_ITEMCOUNT = 7;
        private const int MODEL_COLUMN_MODE = 8;
        private const int MODEL_COLUMN_VALUE = 9;
        private const int MODEL_COLUMN_ISFAVORITE = 10;

        [Builder.Object] private readonly TreeView listBackup;
        [Builder.Object] private readonly TreeModelSort sortBackup;
        [Builder.Object] private readonly ListStore storeBackup;

        [Builder.Object] private readonly Button butFavorite;
        [Builder.Object] private readonly Button butRestore;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butSelect;

        [Builder.Object] private readonly SizeGroup sgButtons;
        [Builder.Object] private readonly Box boxButtons;

        [Builder.Object] private readonly Menu menu;

        [Builder.Object] private readonly MenuItem mnuRestore;

        private string DataSourceName { get; set; }
        private BackupHistoryMode Mode { get; }

        public RDMOBackupHistoryWindow(BackupHistoryMode mode = BackupHistoryMode.Manage) : this(mode, BuilderHelper.CreateBuilder())
        {
       
        }

        private RDMOBackupHistoryWindow(BackupHistoryMode mode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            BuilderHelper.Translate(menu);

            Mode = mode;

            // The date column holds formatted text, so it is parsed back for ordering; if either
            // value fails to parse, the two rows compare as equal.
            sortBackup.SetSortFunc(MODEL_COLUMN_DATE, (model, iter1, iter2) => // sort by Date
            {
                var sDateTime1 = model.GetValue(iter1, MODEL_COLUMN_DATE) as string;
                var sDateTime2 = model.GetValue(iter2, MODEL_COLUMN_DATE) as string;

                var result = DateTime.TryParse(sDateTime1, out var dateTime1);

                if (!result || !DateTime.TryParse(sDateTime2, out var dateTime2))
                    return 0;

                return dateTime1.CompareTo(dateTime2);
            });

            // Compares the second row's star with the first, putting starred rows first in
            // ascending order: first unstarred and second starred gives true.CompareTo(false) = 1,
            // so the first row sorts after. A missing second object returns -1, and a missing
            // first counts as unstarred.
            sortBackup.SetSortFunc(MODEL_COLUMN_IMAGE, (model, iter1, iter2) => // sort by Star
            {
                var backupHistory1 = model.GetValue(iter1, MODEL_COLUMN_VALUE) as RDMOBackupHistory;
                var backupHistory2 = model.GetValue(iter2, MODEL_COLUMN_VALUE) as RDMOBackupHistory;

                if (backupHistory2 == null)
                    return -1;

                return backupHistory2.Star.CompareTo(backupHistory1?.Star ?? false);
            });

            // Starts sorted by ID; IDs are stored zero-padded to five digits, so 42 becomes
            // "00042" and sorts before "00100".
            sortBackup.SetSortColumnId(MODEL_COLUMN_ID, SortType.Ascending);

            boxButtons.Visible = Mode == BackupHistoryMode.Manage;
            butSelect.Visible = Mode == BackupHistoryMode.Restore;

            if (Mode == BackupHistoryMode.Restore)
            {
                listBackup.Selection.Mode = SelectionMode.Single;
                listBackup.RowActivated += OnRestore;
            }
            else
            {
                butCancel.Label = UIResources.butClose;
                listBackup.RowActivated += OnFavorite;
            }
        }

        /// <summary>
        /// Builds a new array on every read from the object column of each selected row, empty when
        /// nothing is selected; the handlers below read it several times, rebuilding it each time.
        /// </summary>
        public RDMOBackupHistory[] SelectedBackupHistory
        {
            get
            {
                var returnBackupHistories = new List<RDMOBackupHistory>();

                listBackup.Selection.SelectedForeach((model, path, iter) =>
                {
                    returnBackupHistories.Add(model.GetValue(iter, MODEL_COLUMN_VALUE) as RDMOBackupHistory);
                });

                return returnBackupHistories.ToArray();
            }
        }

        /// <summary>
        /// ID of the first selected backup, or -1 when none is selected; the handlers use it as
        /// their has-a-selection test.
        /// </summary>
        private int SelectedId
        {
            get
            {
                var selected = SelectedBackupHistory;

                foreach (var backupHistory in selected)
                {
                    return backupHistory.ID;
                }

                return -1;
            }
        }

        /// <summary>
        /// Note of the first selected backup, or empty; it prefills the note editor even when
        /// several rows are selected.
        /// </summary>
        private string SelectedNote
        {
            get
            {
                var selected = SelectedBackupHistory;

                foreach (var backupHistory in selected)
                {
                    return backupHistory.Note;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps the name for later actions, treats a null result as no backups, reverses the
        /// array, rebuilds the store, then selects the first row of the sorted view if there is
        /// one.
        /// </summary>
        public void LoadBackupHistory(string dataSourceName)
        {
            DataSourceName = dataSourceName;

            var backupList = RDMOManager.GetBackupHistory(dataSourceName) ?? new RDMOBackupHistory[] { };
            Array.Reverse(backupList);
            storeBackup.Clear();

            foreach (var backup in backupList)
            {
                // Every row gets the same favorites image, with the star state in the last column;
                // the date is shown in local time with the application's date format plus the
                // short time.
                var iter = storeBackup.AppendValues(ImageResources.RibbonFavoritesSmall.ToPixbuf(), // image
                backup.ID.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0'),  // ID
                backup.UtcDate.ToLocalTime().ToString(FormatManager.GetDateFormat()) + " " + backup.UtcDate.ToLocalTime().ToShortTimeString(),  //Date
                backup.UserName,  // user
                backup.MachineName,  // machine
                backup.Note,// note
                backup.EntryCount,// number of entries
                backup.ItemCount,// item count
                backup.ManualBackup ? UIResources.lblManual : UIResources.lblAutomatic,  // mode
                backup,// object
                backup.Star);
            }

            if (sortBackup.GetIterFirst(out var iterFirst))
            {
                listBackup.Selection.SelectIter(iterFirst);
            }
        }

        /// <summary>
        /// Flips each selected backup's star separately, so one starred and one unstarred backup
        /// end up the other way round.
        /// </summary>
        private void OnFavorite(object sender, EventArgs args)
        {
            if (SelectedBackupHistory.Length < 1)
                return;

            foreach (var backupHistory in SelectedBackupHistory)
            {
                RDMOManager.StarBackupHistory(DataSourceName, backupHistory.ID, !backupHistory.Star);
            }

            butRefresh.Click();
        }

        /// <summary>
        /// On Ok the one note is saved to every selected backup; finally destroys the note dialog
        /// whether it was confirmed or cancelled.
        /// </summary>
        private void OnEditNote(object sender, EventArgs args)
        {
            if (SelectedId < 0)
                return;

            var frmRDMOBackupNote = new RDMOBackupNoteWindow();
            frmRDMOBackupNote.Note = SelectedNote;

            try
            {
                if (frmRDMOBackupNote.Run() != (int)ResponseType.Ok)
                    return;

                foreach (var selectedBackupHistory in SelectedBackupHistory)
                {
                    RDMOManager.SaveBackupHistoryNote(DataSourceName, selectedBackupHistory.ID, frmRDMOBackupNote.Note);
                }

                butRefresh.Click();
            }
            finally
            {
                frmRDMOBackupNote.Destroy();
            }
        }

        /// <summary>
        /// Acts only with exactly one selected row: answers Ok and hides, leaving that selection
        /// for the caller.
        /// </summary>
        private void OnRestore(object sender, EventArgs args)
        {
            if (SelectedBackupHistory.Length != 1)
                return;

            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnDelete(object sender, EventArgs args)
        {
            if (SelectedId < 0)
                return;

            // One selected row names its padded ID in the question; several use the plural text.
            var message = listBackup.Selection.CountSelectedRows() != 1 ?
                MsgResources.DoYouReallyWantToDeleteTheSelectedBackups :
                string.Format(MsgResources.DoYouReallyWantToDeleteTheBackupX, SelectedId.ToString().PadLeft(5, '0'));

            if (!UIManager.ShowConfirmationMessage(message, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
                return;

            foreach (var backupHistory in SelectedBackupHistory)
            {
                RDMOManager.DeleteBackupHistory(DataSourceName, backupHistory.ID);
            }


            butRefresh.Click();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            LoadBackupHistory(DataSourceName);
        }

        public enum BackupHistoryMode
        {
            Manage,
            Restore,
        }

        /// <summary>
        /// The menu opens only in Manage mode, for mouse button 3, with at least one row selected.
        /// </summary>
        private void OnRightClick(object sender, ButtonReleaseEventArgs args)
        {
            if (Mode != BackupHistoryMode.Manage || args.Event.Button != 3 || this.SelectedBackupHistory.Length < 1)
                return;

            menu.Popup();
        }

        /// <summary>
        /// Enables the widget only while a row is selected.
        /// </summary>
        private void UpdateSensitivity(Widget widget)
        {
            widget.Sensitive = SelectedId != -1;
        }
    }
}
