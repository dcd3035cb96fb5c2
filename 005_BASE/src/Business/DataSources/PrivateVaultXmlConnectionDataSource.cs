using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The user's private vault of a data source that has none of its own, kept in a local XML file named by the
    /// data source's id: PrivateVaults/&lt;id&gt;.xml in the application's local folder.
    /// </summary>
    public class PrivateVaultXmlConnectionDataSource : XmlConnectionDataSource
    {
        public PrivateVaultXmlConnectionDataSource()
        {
            this.PrivateVaultMode = true;
            this.Name = "Private Vault";
        }

        /// <summary>The data source's id; setting it names the vault's file.</summary>
        public override Guid ID
        {
            get => base.ID;
            set
            {
                base.ID = value;
                this.FileName = Path.Combine(FileService.LocalApplicationDirectory, "PrivateVaults", value.ToString() + ".xml");
            }
        }
    }

    /// <summary>The user's private vault kept as a file of the user's Online Drive account.</summary>
    public class PrivateVaultDaldevelOnlineDriveConnectionDataSource : DaldevelOnlineDriveConnectionDataSource
    {
        public PrivateVaultDaldevelOnlineDriveConnectionDataSource()
        {
            this.PrivateVaultMode = true;
            this.Name = "Private Vault";
        }
    }
}
