using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using File = Google.Apis.Drive.v3.Data.File;

namespace RemoteDesktopManager.GoogleDrive
{
    /// <summary>
    /// Drive operations for the file explorer, signed in with a refresh token. Transfers, deletes
    /// and renames start at once; lists, new folders, copies and moves start when ForceCompleted is
    /// called, so the caller can register the action id first. Each finished action lands in
    /// CompletedActions and raises Completed.
    /// </summary>
    public class GoogleDriveClient : IDisposable
    {
        private const string FOLDER_MIMETYPE = "application/vnd.google-apps.folder";
        private const string LIST_FIELDS = "nextPageToken, files(id, name, mimeType, size, modifiedTime, parents, exportLinks, webViewLink)";

        private readonly Dictionary<string, Func<GoogleDriveAction, Task>> deferred = new Dictionary<string, Func<GoogleDriveAction, Task>>();
        private readonly Dictionary<string, GoogleDriveAction> running = new Dictionary<string, GoogleDriveAction>();
        private DriveService service;

        public GoogleDriveClient(string refreshToken, string clientId, string clientSecret)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                return;
            }

            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = new ClientSecrets { ClientId = clientId, ClientSecret = clientSecret },
                Scopes = new[] { DriveService.Scope.Drive }
            });
            service = new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = new UserCredential(flow, "user", new TokenResponse { RefreshToken = refreshToken }),
                ApplicationName = ApplicationManager.ApplicationName
            });
        }

        public event Action<GoogleDriveAction> Completed;

        public event Action<GoogleDriveTransferAction> ProgressChanged;

        public List<GoogleDriveAction> CompletedActions { get; } = new List<GoogleDriveAction>();

        public bool IsConnected => service != null;

        public void Abort(string actionId)
        {
            lock (running)
            {
                if (actionId != null && running.TryGetValue(actionId, out var action))
                {
                    action.CancellationTokenSource.Cancel();
                }
            }
        }

        public void AbortAll()
        {
            lock (running)
            {
                foreach (var action in running.Values)
                {
                    action.CancellationTokenSource.Cancel();
                }
            }
        }

        public GoogleDriveAction Copy(string[] ids, string destinationId)
        {
            return Defer(GoogleDriveActionType.Copy, async action =>
            {
                foreach (var id in ids)
                {
                    await service.Files.Copy(new File { Parents = new[] { destinationId } }, id).ExecuteAsync(action.CancellationTokenSource.Token);
                }
            });
        }

        public GoogleDriveAction Delete(string id)
        {
            return Start(new GoogleDriveAction(NewId(), GoogleDriveActionType.Delete), action => service.Files.Delete(id).ExecuteAsync(action.CancellationTokenSource.Token));
        }

        public void Dispose()
        {
            AbortAll();
            service?.Dispose();
            service = null;
        }

        /// <summary>
        /// Downloads a file into the local folder, exported to exportMimeType when it is a Google
        /// document; fileName, when given, replaces the drive name. Returns the action id.
        /// </summary>
        public string Download(bool needsExport, string id, string name, long size, string exportMimeType, string localPath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = needsExport ? name + GoogleDriveFileHelper.GetExtensionFromMimeType(exportMimeType) : name;
            }

            var transfer = new GoogleDriveTransferAction(NewId(), GoogleDriveActionType.Transfer, GoogleDriveTransferType.Download, fileName);
            Start(transfer, async action =>
            {
                GoogleDriveFileHelper.IDriveDownloader downloader = needsExport
                    ? new GoogleDriveFileHelper.GoogleDriveDownloader(service.Files.Export(id, exportMimeType))
                    : new GoogleDriveFileHelper.GoogleDriveExporter(service.Files.Get(id));
                downloader.MediaDownloader.ProgressChanged += progress => Report(transfer, (ulong)progress.BytesDownloaded, (ulong)Math.Max(size, 0));
                using (var stream = new FileStream(Path.Combine(localPath, fileName), FileMode.Create))
                {
                    var result = await downloader.DownloadAsync(stream, action.CancellationTokenSource.Token);
                    if (result.Exception != null)
                    {
                        throw result.Exception;
                    }
                }
            });
            return transfer.ActionID;
        }

        /// <summary>
        /// Starts an action made by List, NewDir, Copy or Move.
        /// </summary>
        public void ForceCompleted(GoogleDriveAction action)
        {
            Func<GoogleDriveAction, Task> work;
            lock (deferred)
            {
                if (action == null || !deferred.TryGetValue(action.ActionID, out work))
                {
                    return;
                }

                deferred.Remove(action.ActionID);
            }

            Start(action, work);
        }

        /// <summary>
        /// The files of a folder ("root" for the drive's top); the files shared with the user when
        /// sharedWithMe is set and the folder is the top.
        /// </summary>
        public GoogleDriveAction List(string folderId, bool sharedWithMe)
        {
            return Defer(GoogleDriveActionType.List, async action =>
            {
                var files = new List<File>();
                string pageToken = null;
                do
                {
                    var request = service.Files.List();
                    request.Q = sharedWithMe && folderId == "root" ? "sharedWithMe and trashed = false" : $"'{folderId.Replace("'", "\\'")}' in parents and trashed = false";
                    request.Fields = LIST_FIELDS;
                    request.PageToken = pageToken;
                    var page = await request.ExecuteAsync(action.CancellationTokenSource.Token);
                    files.AddRange(page.Files);
                    pageToken = page.NextPageToken;
                }
                while (pageToken != null);

                action.List = files.ToArray();
            });
        }

        public GoogleDriveAction Move((string Id, string ParentId)[] items, string destinationId)
        {
            return Defer(GoogleDriveActionType.Move, async action =>
            {
                foreach (var item in items)
                {
                    var request = service.Files.Update(new File(), item.Id);
                    request.AddParents = destinationId;
                    request.RemoveParents = item.ParentId;
                    await request.ExecuteAsync(action.CancellationTokenSource.Token);
                }
            });
        }

        public GoogleDriveAction NewDir(string name, string parentId)
        {
            return Defer(GoogleDriveActionType.NewDir, action =>
            {
                var folder = new File { Name = name, MimeType = FOLDER_MIMETYPE, Parents = parentId == null ? null : new[] { parentId } };
                return service.Files.Create(folder).ExecuteAsync(action.CancellationTokenSource.Token);
            });
        }

        public GoogleDriveAction Rename(string id, string name)
        {
            return Start(new GoogleDriveAction(NewId(), GoogleDriveActionType.Rename), action => service.Files.Update(new File { Name = name }, id).ExecuteAsync(action.CancellationTokenSource.Token));
        }

        /// <summary>
        /// Uploads a local file into the folder; returns the action id.
        /// </summary>
        public string Upload(string localPath, string parentId)
        {
            var transfer = new GoogleDriveTransferAction(NewId(), GoogleDriveActionType.Transfer, GoogleDriveTransferType.Upload, Path.GetFileName(localPath));
            Start(transfer, async action =>
            {
                using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var size = (ulong)stream.Length;
                    var request = service.Files.Create(new File { Name = Path.GetFileName(localPath), Parents = new[] { parentId } }, stream, "application/octet-stream");
                    request.ProgressChanged += progress => Report(transfer, (ulong)progress.BytesSent, size);
                    var result = await request.UploadAsync(action.CancellationTokenSource.Token);
                    if (result.Exception != null)
                    {
                        throw result.Exception;
                    }
                }
            });
            return transfer.ActionID;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        private GoogleDriveAction Defer(GoogleDriveActionType type, Func<GoogleDriveAction, Task> work)
        {
            var action = new GoogleDriveAction(NewId(), type);
            lock (deferred)
            {
                deferred[action.ActionID] = work;
            }

            return action;
        }

        private void Report(GoogleDriveTransferAction action, ulong progress, ulong size)
        {
            action.UpdateProgress(progress, size);
            ProgressChanged?.Invoke(action);
        }

        private GoogleDriveAction Start(GoogleDriveAction action, Func<GoogleDriveAction, Task> work)
        {
            action.CancellationTokenSource = new CancellationTokenSource();
            lock (running)
            {
                running[action.ActionID] = action;
            }

            Task.Run(async () =>
            {
                try
                {
                    if (service == null)
                    {
                        throw new InvalidOperationException("The Google Drive account is not validated.");
                    }

                    await work(action);
                    action.SetResult(new GoogleDriveResult(GoogleDriveResultType.Success));
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    action.SetResult(new GoogleDriveResult(GoogleDriveResultType.Error, e.Message));
                }

                lock (running)
                {
                    running.Remove(action.ActionID);
                }

                lock (CompletedActions)
                {
                    CompletedActions.Add(action);
                }

                Completed?.Invoke(action);
            });
            return action;
        }
    }
}
