/*
 * Describes the Azure Blob Storage connection type: the base gets its display name, type value and
 * icon, and the constructor marks it as openable embedded and files it under the cloud explorer
 * category.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class AzureBlobStorageConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureBlobStorageConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_AzureBlobStorage, ConnectionType.AzureBlobStorage, SvgNames.AzureBlobStorage)
        {
            this.SupportEmbedded = true;
            this.ConnectionCategory = ConnectionCategory.CloudExplorer;
        }

        /// <summary>
        /// Search terms for this type; a new array is built on every read.
        /// </summary>
        public override string[] Keywords => new[] { "AZURE", "BLOB", "STORAGE" };
    }
}
