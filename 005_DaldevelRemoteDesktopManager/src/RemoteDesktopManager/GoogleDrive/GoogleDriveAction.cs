/*
 * Holds the state of one Drive operation. Its ID and type are fixed when it is built. Callers may
 * replace the cancellation source and file list, but the result can only be set through SetResult.
 * GoogleDriveResult pairs an outcome with an error message, and GoogleDriveFileAction pairs a
 * Drive file with an operation.
 */
using System.Collections.Generic;
using System.Threading;

using RemoteDesktopManager;
using Google.Apis.Drive.v3.Data;

namespace RemoteDesktopManager.GoogleDrive
{
    public class GoogleDriveAction
    {
        public readonly GoogleDriveActionType GoogleDriveActiontype;

        public readonly string ActionID;
        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// File here is the Drive API's metadata type, not System.IO.File.
        /// </summary>
        public File[] List { get; set; }

        public GoogleDriveResult Result { get; private set; }

        public GoogleDriveAction(string actionID, GoogleDriveActionType actionType)
        {
            GoogleDriveActiontype = actionType;
            ActionID = actionID;
        }

        public void SetResult(GoogleDriveResult result)
        {
            Result = result;
        }
    }

    public class GoogleDriveFileAction
    {
        public File File { get; set; }
        public GoogleDriveFileOperation Operation { get; set; }
    }

    public class GoogleDriveResult
    {
        public readonly GoogleDriveResultType Result;
        public readonly string ErrorMessage;

        /// <summary>
        /// ErrorMessage defaults to an empty string, so a result built without a message never
        /// carries null there unless one is passed.
        /// </summary>
        public GoogleDriveResult(GoogleDriveResultType result, string errorMessage = "")
        {
            Result = result;
            ErrorMessage = errorMessage;
        }
    }
}
