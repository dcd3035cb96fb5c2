/*
 * Holds one secret listing row: IDs and names for the secret, its type and its folder. The
 * constructor takes folderName last, after the type fields, unlike the property order.
 */
namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public class SecretServerEntry
    {
        public SecretServerEntry(int secretId, int folderId, string secretName, int secretTypeId, string secretTypeName, string folderName)
        {
            SecretId = secretId;
            FolderId = folderId;
            FolderName = folderName;
            SecretName = secretName;
            SecretTypeId = secretTypeId;
            SecretTypeName = secretTypeName;
        }

        public int FolderId { get; set; }
        public string FolderName { get; set; }
        public int SecretId { get; set; }
        public string SecretName { get; set; }
        public int SecretTypeId { get; set; }
        public string SecretTypeName { get; set; }

    }
}
