/*
 * Wraps Azure Blob storage for the rest of the program as static calls keyed by an AccountInfo, a
 * container name and a blob path. Each call builds a new client from the AccountInfo, resolves a
 * container and then a blob or directory reference, and returns false or null when the container
 * or blob is not found. Directories are only name prefixes: CreateDirectory writes a marker blob,
 * while CopyDirectory and DeleteDirectory walk the prefix tree recursively, subdirectories before
 * files. Rename is a Copy followed by a delete of the source. GetContainerName and SubstractPath
 * turn URI paths into container names and container-relative paths, and both strip LocalAccount
 * when it is set.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Shared.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class AzureStorageManager
    {
        /// <summary>
        /// Name of the zero-length marker blob that CreateDirectory puts under a prefix, so the
        /// directory shows up in listings even when it holds no other blob.
        /// </summary>
        public const string EmptyDirFile = "$$DIR$$";

        public delegate byte[] ProcessReadData(byte[] data);

        /// <summary>
        /// Account segment that GetContainerName and SubstractPath remove, together with the slash
        /// after it, from the front of a path; when it is null or empty, nothing is stripped.
        /// </summary>
        public static string LocalAccount { get; set; }

        /// <summary>
        /// Shorthand for the six-argument Copy with fileOnly false, so a source name that matches
        /// no blob is copied as a directory.
        /// </summary>
        public static bool Copy(AccountInfo accountInfo, string sourceContainer, string sourceFileName, string destinationContainer, string destinationFileName)
        {
            return Copy(accountInfo, sourceContainer, sourceFileName, destinationContainer, destinationFileName, false);
        }

        /// <summary>
        /// Copies one blob, or with fileOnly false a whole prefix, within one account and possibly
        /// across containers. The source reference is null when its container is missing or the
        /// name is blank, and Exists then returns false, so such sources also take the directory
        /// branch.
        /// </summary>
        public static bool Copy(AccountInfo accountInfo, string sourceContainer, string sourceFileName, string destinationContainer, string destinationFileName, bool fileOnly)
        {
			var sourceBlob = AzureStorageManager.GetBlobReference(accountInfo, sourceContainer, sourceFileName, false);
			var destBlob = AzureStorageManager.GetBlobReference(accountInfo, destinationContainer, destinationFileName, false);

			// Is directory
			if (!AzureStorageManager.Exists(sourceBlob))
			{
				// CopyDirectory passes true here for each listed file, so a file that is gone by
				// the time it is copied returns false instead of being recursed into as a
				// directory.
				if (fileOnly)
				{
					return false;
				}

				return AzureStorageManager.CopyDirectory(accountInfo, sourceContainer, sourceFileName, destinationContainer, destinationFileName);
			}

			// Starts the server-side copy and then polls the destination until the copy is no
			// longer pending. Returns true only when the copy has succeeded.
			destBlob.StartCopyAsync(sourceBlob).Wait();

			destBlob.FetchAttributes();
			while (destBlob.CopyState != null && destBlob.CopyState.Status == CopyStatus.Pending)
			{
				System.Threading.Thread.Sleep(500);
				destBlob.FetchAttributes();
			}

            // A null CopyState after the loop counts as success; any final status other than
            // Success gives false.
            return destBlob.CopyState == null || destBlob.CopyState.Status == CopyStatus.Success;
        }

        /// <summary>
        /// Recreates the source prefix tree under destinationDir, depth first. Example with
        /// LocalAccount unset: sourceDir "x", destinationDir "z", subdirectory URI path "/c/x/y/"
        /// gives GetPathOnly "x/y", then SubstractPath "y", then recursion from "x/y" into "z/y".
        /// The result is true whatever the inner copies return.
        /// </summary>
        public static bool CopyDirectory(AccountInfo accountInfo, string sourceContainer, string sourceDir, string destinationContainer, string destinationDir)
        {
			var directory = AzureStorageManager.GetDirectoryReference(accountInfo, sourceContainer, sourceDir);
			var cloudBlobDirectories = AzureStorageManager.ListDirectories(directory);

			foreach (CloudBlobDirectory subDir in cloudBlobDirectories)
			{
				var path = AzureStorageManager.GetPathOnly(subDir.Uri.LocalPath);
				var targetName = AzureStorageManager.SubstractPath(sourceDir, path);
				targetName = destinationDir + "/" + targetName;

				AzureStorageManager.CopyDirectory(accountInfo, sourceContainer, path, destinationContainer, targetName);
			}

			var cloudBlockBlobs = AzureStorageManager.ListFiles(directory);

			foreach (var fileInfo in cloudBlockBlobs)
			{
				// Only the last path segment is kept, so each file lands directly under
				// destinationDir, while the source is addressed by its full blob name.
				var fileName = Path.GetFileName(fileInfo.Uri.LocalPath);

				fileName = destinationDir + "/" + fileName;

				AzureStorageManager.Copy(accountInfo, sourceContainer, fileInfo.Name, destinationContainer, fileName, true);
			}

			return true;
        }

		public static void CreateContainer(AccountInfo accountInfo, string container)
		{
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);

			// CreateIfNotExists lets this be called for an existing container without failing.
			containerRef.CreateIfNotExists();
		}

        /// <summary>
        /// Creates an empty directory in the current directory, this at the first level directory.
        /// </summary>
        /// <param name="accountInfo"></param>
        /// <param name="containerName"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
		public static bool CreateDirectory(AccountInfo accountInfo, string containerName, string directory)
        {
			// The trailing slash makes the marker a child of the prefix: "docs" and "docs/" both
			// give "docs/$$DIR$$".
			if (!directory.EndsWith("/"))
			{
				directory = directory + "/";
			}
			
			// Append an empty file to create an empty dir
			var filename = directory + AzureStorageManager.EmptyDirFile;

			// UploadFromBytes creates the container if it is missing, so this also works on a new
			// container.
			AzureStorageManager.UploadFromBytes(accountInfo, containerName, filename, new byte[0]);

			return true;
		}

		/// <summary>
		/// Returns false only when the container is not found; any other storage error from the
		/// existence probe propagates.
		/// </summary>
		public static bool DeleteContainer(AccountInfo accountInfo, string container)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);

			if (!AzureStorageManager.Exists(containerRef))
			{
				return false;
			}

			containerRef.Delete();

			return true;
        }

		/// <summary>
		/// Removes everything under the prefix by recursing into each direct subdirectory before
		/// deleting the blobs at this level; once no blob carries the prefix, the directory is
		/// gone, since it has no object of its own. A null directory lists nothing.
		/// </summary>
		public static bool DeleteDirectory(AccountInfo accountInfo, string container, CloudBlobDirectory cloudBlobDirectory)
        {
			var directories = AzureStorageManager.ListDirectories(cloudBlobDirectory);
			foreach (CloudBlobDirectory directory in directories)
			{
				AzureStorageManager.DeleteDirectory(accountInfo, container, directory);
			}

			var files = AzureStorageManager.ListFiles(cloudBlobDirectory);
			foreach (var fileInfo in files)
			{
				fileInfo.DeleteIfExists();
			}

			return true;
        }

		/// <summary>
		/// A missing container yields a null reference, which the overload above treats as an empty
		/// directory.
		/// </summary>
		public static bool DeleteDirectory(AccountInfo accountInfo, string container, string directory)
        {
			var cloudBlobDirectory = AzureStorageManager.GetDirectoryReference(accountInfo, container, directory);
			return AzureStorageManager.DeleteDirectory(accountInfo, container, cloudBlobDirectory);
		}

		public static bool DeleteFile(AccountInfo accountInfo, string container, string fileName)
        {
			var blob = AzureStorageManager.GetBlobReference(accountInfo, container, fileName, false);

			// DeleteIfExists gives false when the blob is absent, which lets Rename fall through
			// to DeleteDirectory.
			return blob.DeleteIfExists();
        }

		public static bool Download(AccountInfo accountInfo, string container, string fileName, string destinationFileName)
        {
			var blob = AzureStorageManager.GetBlobReference(accountInfo, container, fileName, false);

			if (!AzureStorageManager.Exists(blob))
			{
				return false;
			}

			// FileMode.Create overwrites an existing local file.
			blob.DownloadToFile(destinationFileName, FileMode.Create);

			return true;
		}

		/// <summary>
		/// Null when the blob or its container is missing; otherwise the whole blob is buffered in
		/// memory and then copied into an array.
		/// </summary>
		public static byte[] DownloadToBytes(AccountInfo accountInfo, string container, string fileName)
        {
			var stream = AzureStorageManager.DownloadToStream(accountInfo, container, fileName);

			if (stream == null)
			{
				return null;
			}

			return AzureStorageManager.ToArray(stream);
		}

		public static Stream DownloadToStream(AccountInfo accountInfo, string container, string fileName)
        {
			var cloudBlob = AzureStorageManager.GetBlobReference(accountInfo, container, fileName, false);

			if (!Exists(cloudBlob))
			{
				return null;
			}

			// The MemoryStream is returned with its position at the end of the written data, so
			// callers must rewind it before reading, as ToArray does.
			var blobStram = new MemoryStream();

			cloudBlob.DownloadToStream(blobStram);

			return blobStram;
		}

		/// <summary>
		/// Returns the first segment of a URI path after leading slashes and LocalAccount are
		/// removed. Example with LocalAccount "acct": "/acct/photos/x/a.jpg" becomes
		/// "photos/x/a.jpg", then "photos". A path with no slash is returned whole, and null or
		/// empty gives an empty string.
		/// </summary>
		public static string GetContainerName(string path)
        {
			if (string.IsNullOrEmpty(path))
			{
				return string.Empty;
			}

			path = path.TrimStart('/');

			if (!string.IsNullOrEmpty(AzureStorageManager.LocalAccount) && path.StartsWith(AzureStorageManager.LocalAccount))
			{
				path = path.Remove(0, AzureStorageManager.LocalAccount.Length + 1);
			}

			if (!path.Contains("/"))
			{
				return path;
			}

			int endIndexContainer = path.IndexOf("/");
			return path.Substring(0, endIndexContainer);
		}

        /// <summary>
        /// Null when the container does not exist; otherwise a reference to the prefix, which is
        /// not checked for existence.
        /// </summary>
        public static CloudBlobDirectory GetDirectoryReference(AccountInfo accountInfo, string container, string directory)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);
			if (!AzureStorageManager.Exists(containerRef))
			{
				return null;
			}

			return containerRef.GetDirectoryReference(directory);
		}

        /// <summary>
        /// Same container check as GetDirectoryReference, returning an untyped blob reference
        /// without checking the blob itself.
        /// </summary>
        public static CloudBlob GetFileReference(AccountInfo accountInfo, string container, string fileName)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);
			if (!AzureStorageManager.Exists(containerRef))
			{
				return null;
			}

			return containerRef.GetBlobReference(fileName);
		}

        /// <summary>
        /// Strips the container segment from a URI path, e.g. "/photos/x/a.jpg" becomes "x/a.jpg".
        /// </summary>
        public static string GetPathOnly(string fullPath)
        {
			return AzureStorageManager.SubstractPath(AzureStorageManager.GetContainerName(fullPath), fullPath);
		}

        /// <summary>
        /// Lists the container's top level, where prefixes come back as CloudBlobDirectory items
        /// and blobs as blob items.
        /// </summary>
        public static List<IListBlobItem> ListAll(AccountInfo accountInfo, string container)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);
			if (containerRef == null)
			{
				return new List<IListBlobItem>();
			}

			return new List<IListBlobItem>(containerRef.ListBlobs());
		}

        public static List<IListBlobItem> ListAll(AccountInfo accountInfo, string container, string directory)
        {
			if (string.IsNullOrEmpty(directory))
			{
				return AzureStorageManager.ListAll(accountInfo, container);
			}

			var directoryRef = AzureStorageManager.GetDirectoryReference(accountInfo, container, directory);
			if (directoryRef == null)
			{
				return new List<IListBlobItem>();
			}

			var blobs = new List<IListBlobItem>(directoryRef.ListBlobs());
			// An empty listing means the name is not a prefix, so it is treated as a single blob
			// and its reference is returned as the only item, whether or not that blob exists.
			if (blobs.Count != 0)
			{
				return blobs;
			}

			var item = AzureStorageManager.GetFileReference(accountInfo, container, directory);

			blobs.Add(item);
			
			return blobs;
        }

		public static List<CloudBlobContainer> ListContainer(AccountInfo accountInfo)
        {
			var client = AzureStorageManager.GetClient(accountInfo);
			var containers = client.ListContainers();

			return new List<CloudBlobContainer>(containers);
		}

		/// <summary>
		/// Keeps only the CloudBlobDirectory entries of the directory's own listing, that is, its
		/// direct subprefixes; the next two overloads do the same for a container's top level and
		/// for a named prefix.
		/// </summary>
		public static List<CloudBlobDirectory> ListDirectories(CloudBlobDirectory directory)
        {
			if (directory == null)
			{
				return new List<CloudBlobDirectory>();
			}

			var cloudBlobDirectories = new List<CloudBlobDirectory>();

			var blobList = directory.ListBlobs();
			foreach (IListBlobItem blobItem in blobList)
			{
				if (blobItem as CloudBlobDirectory != null)
				{
					cloudBlobDirectories.Add(blobItem as CloudBlobDirectory);
				}
			}

			return cloudBlobDirectories;
		}

        public static List<CloudBlobDirectory> ListDirectories(AccountInfo accountInfo, string container)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);
			if (containerRef == null)
			{
				return new List<CloudBlobDirectory>();
			}

			var cloudBlobDirectories = new List<CloudBlobDirectory>();

			var blobList = containerRef.ListBlobs();
			foreach (IListBlobItem blobItem in blobList)
			{
				if (blobItem as CloudBlobDirectory != null)
				{
					cloudBlobDirectories.Add(blobItem as CloudBlobDirectory);
				}
			}

			return cloudBlobDirectories;
		}

        public static List<CloudBlobDirectory> ListDirectories(AccountInfo accountInfo, string container, string directory)
        {
			var directoryRef = AzureStorageManager.GetDirectoryReference(accountInfo, container, directory);

			var cloudBlobDirectories = new List<CloudBlobDirectory>();

			if (directoryRef == null)
			{
				return cloudBlobDirectories;
			}

			var blobList = directoryRef.ListBlobs();
			foreach (IListBlobItem blobItem in blobList)
			{
				if (blobItem as CloudBlobDirectory != null)
				{
					cloudBlobDirectories.Add(blobItem as CloudBlobDirectory);
				}
			}

			return cloudBlobDirectories;
		}

		/// <summary>
		/// Keeps only block blobs from the container's top level; prefixes and other blob kinds are
		/// skipped.
		/// </summary>
		public static List<CloudBlockBlob> ListFiles(AccountInfo accountInfo, string container)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);
			if (containerRef == null)
			{
				return new List<CloudBlockBlob>();
			}

			var cloudBlobFiles = new List<CloudBlockBlob>();

			var blobList = containerRef.ListBlobs();

			foreach (IListBlobItem blobItem in blobList)
			{
				if (blobItem as CloudBlockBlob != null)
				{
					cloudBlobFiles.Add(blobItem as CloudBlockBlob);
				}
			}

			return cloudBlobFiles;
		}

        /// <summary>
        /// Same filter for one directory level; a null directory gives an empty list.
        /// </summary>
        public static List<CloudBlockBlob> ListFiles(CloudBlobDirectory directory)
        {
			if (directory == null)
			{
				return new List<CloudBlockBlob>();
			}

			var cloudBlobFiles = new List<CloudBlockBlob>();

			var blobList = directory.ListBlobs();
			foreach (IListBlobItem blobItem in blobList)
			{
				if (blobItem as CloudBlockBlob != null)
				{
					cloudBlobFiles.Add(blobItem as CloudBlockBlob);
				}
			}

			return cloudBlobFiles;
		}

        public static bool Rename(AccountInfo accountInfo, string container, string path, string newFilename)
        {
			// Empty names are rejected before any storage request is made.
			if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(newFilename))
			{
				return false;
			}

			// Delete runs only after a successful copy. It tries the name as a file first and
			// falls back to deleting a folder with that name. Copy waits for the server-side copy,
			// so the delete begins only after the copy has finished.
			return AzureStorageManager.Copy(accountInfo, container, path, container, newFilename) && (AzureStorageManager.DeleteFile(accountInfo, container, path) || AzureStorageManager.DeleteDirectory(accountInfo, container, path));
		}

		/// <summary>
		/// Removes fullPath from the front of localPath after leading slashes and LocalAccount are
		/// stripped, then trims slashes. Example: ("photos", "/photos/x/a.jpg") gives "x/a.jpg".
		/// When localPath does not start with fullPath, fullPath itself is returned with its
		/// slashes trimmed.
		/// </summary>
		public static string SubstractPath(string fullPath, string localPath)
        {
			localPath = localPath.TrimStart('/');

			if (!string.IsNullOrEmpty(AzureStorageManager.LocalAccount) && localPath.StartsWith(AzureStorageManager.LocalAccount))
			{
				localPath = localPath.Remove(0, AzureStorageManager.LocalAccount.Length + 1);
			}
			
			var tmp = fullPath;

			if (localPath.StartsWith(tmp))
			{
				tmp = localPath.Substring(tmp.Length, localPath.Length - tmp.Length);
			}

			return tmp.Trim('/');
		}

		/// <summary>
		/// Reports whether a container listing succeeds with these settings. Copying into a list
		/// enumerates the listing, so the request runs inside the try, and any exception gives
		/// false.
		/// </summary>
		public static bool TestConnection(AccountInfo accountInfo)
        {
			try
			{
				var client = AzureStorageManager.GetClient(accountInfo);
				var containers = client.ListContainers();
				var containerList = new List<CloudBlobContainer>(containers);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
        }

		/// <summary>
		/// Rewinds the stream and reads its full length in one Read call; the length is cast to int
		/// for that call.
		/// </summary>
		public static byte[] ToArray(Stream stream)
        {
			if (stream == null)
			{
				return null;
			}

			stream.Position = 0;
			var arrayOfBytes = new byte[stream.Length];
			stream.Read(arrayOfBytes, 0, (int)stream.Length);

			return arrayOfBytes;
		}

		/// <summary>
		/// Uploads a local file, creating the container if needed, then sets the blob's content
		/// type from FileManager.GetMIMEType in a second request.
		/// </summary>
		public static bool Upload(AccountInfo accountInfo, string container, string fileName, string destinationFileName)
        {
			var cloudBlockBlob = AzureStorageManager.GetBlobReference(accountInfo, container, destinationFileName, true);

			if (cloudBlockBlob == null)
			{
				return false;
			}

			cloudBlockBlob.UploadFromFile(fileName);

			var mimeType = FileManager.GetMIMEType(fileName);

			// For "application/unknown" the content type set by the upload is left unchanged.
			if (mimeType == "application/unknown")
			{
				return true;
			}

			cloudBlockBlob.Properties.ContentType = mimeType;

			cloudBlockBlob.SetProperties();

			return true;
		}

        /// <summary>
        /// Writes the array as the whole blob, replacing any existing one; a zero-length array
        /// gives an empty blob, which is what CreateDirectory relies on.
        /// </summary>
        public static bool UploadFromBytes(AccountInfo accountInfo, string container, string fileName, byte[] data)
        {
			var cloudBlockBlob = AzureStorageManager.GetBlobReference(accountInfo, container, fileName, true);

			if (cloudBlockBlob == null)
			{
				return false;
			}

			cloudBlockBlob.UploadFromByteArray(data, 0, data.Length);

			return true;
		}

        /// <summary>
        /// Uploads from the stream's current position, so a stream that has just been written to
        /// must be rewound first.
        /// </summary>
        public static bool UploadFromStream(AccountInfo accountInfo, string container, string fileName, Stream data)
        {
			var cloudBlockBlob = AzureStorageManager.GetBlobReference(accountInfo, container, fileName, true);

			if (cloudBlockBlob == null)
			{
				return false;
			}

			cloudBlockBlob.UploadFromStream(data);

			return true;
		}

		/// <summary>
		/// Unlike the container overload, every StorageException is reported as false, not only
		/// not-found.
		/// </summary>
		private static bool Exists(CloudBlob blob)
        {
			if (blob == null)
			{
				return false;
			}

			try
			{
				return blob.Exists();
			}
			catch (StorageException)
			{
				return false;
			}
		}

		private static bool Exists(CloudBlobContainer container)
        {
			if (container == null)
			{
				return false;
			}

			try
			{
				// FetchAttributes is used to probe for existence. Only a not-found response maps to
				// false; any other storage error, such as an authentication failure, is rethrown.
				container.FetchAttributes();
				return true;
			}
			catch (StorageException exception)
			{
				if (exception.RequestInformation.HttpStatusCode == (int)System.Net.HttpStatusCode.NotFound)
				{
					return false;
				}

				throw;
			}
		}

		/// <summary>
		/// Resolves a block blob reference. When createContainer is true, the container is created
		/// before the existence check, so only the upload methods pass true; with false, a missing
		/// container gives null. A blank fileName also gives null.
		/// </summary>
		private static CloudBlockBlob GetBlobReference(AccountInfo accountInfo, string container, string fileName, bool createContainer)
        {
			var containerRef = AzureStorageManager.GetCloudBlobContainer(accountInfo, container);

			if (createContainer)
			{
				containerRef.CreateIfNotExists();
			}

			if (!AzureStorageManager.Exists(containerRef))
			{
				return null;
			}

			if (string.IsNullOrWhiteSpace(fileName))
			{
				return null;
			}

			return containerRef.GetBlockBlobReference(fileName);
		}

		/// <summary>
		/// Builds a new client on every call. With UseDevelopmentStorage set, the account name, key
		/// and SSL flag are ignored and the local development account is used; otherwise the shared
		/// key signs requests and UseSSL chooses https or http.
		/// </summary>
		private static CloudBlobClient GetClient(AccountInfo accountInfo)
        {
			if (accountInfo.UseDevelopmentStorage)
			{
				return CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient();
			}

			var storageCredentials = new StorageCredentials(accountInfo.AccountName, accountInfo.AccountSharedKey);

			var storageAccount = new CloudStorageAccount(storageCredentials, accountInfo.UseSSL);

			return storageAccount.CreateCloudBlobClient();
		}

		/// <summary>
		/// Only creates a reference and makes no request, so the container may not exist.
		/// </summary>
		private static CloudBlobContainer GetCloudBlobContainer(AccountInfo accountInfo, string container)
        {
			var client = AzureStorageManager.GetClient(accountInfo);

			return client.GetContainerReference(container);
		}

		/// <summary>
		/// Connection settings read by GetClient; the parameterless constructor leaves every value
		/// at its default.
		/// </summary>
		public class AccountInfo
        {
            public AccountInfo()
            {
            }

            public AccountInfo(string accountName, string accountSharedKey, bool useSsl, bool useDevelopmentStorage)
            {
                this.AccountName = accountName;
                this.AccountSharedKey = accountSharedKey;
                this.UseSSL = useSsl;
                this.UseDevelopmentStorage = useDevelopmentStorage;
            }

            public string AccountName { get; set; }

            public string AccountSharedKey { get; set; }

            public bool UseDevelopmentStorage { get; set; }

            public bool UseSSL { get; set; }
        }
    }
}
