/*
 * Describes one secret as listed by the server: its id, name and type, plus the id and name of the
 * folder that holds it. The constructor stores every argument unchanged; its parameter order
 * differs from the property order, with folderName last.
 */
using Daldevel.RemoteDesktopManager.SSWebService101;

namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public class SecretServerEntry
    {
        public SecretServerEntry(int secretId, int folderId, string secretName, int secretTypeId, string secretTypeName, string folderName)
        {
            this.SecretId = secretId;
            this.FolderId = folderId;
            this.FolderName = folderName;
            this.SecretName = secretName;
            this.SecretTypeId = secretTypeId;
            this.SecretTypeName = secretTypeName;
        }

        public int FolderId { get; set; }
        public string FolderName { get; set; }
        public int SecretId { get; set; }
        public string SecretName { get; set; }
        public int SecretTypeId { get; set; }
        public string SecretTypeName { get; set; }
    }
}
