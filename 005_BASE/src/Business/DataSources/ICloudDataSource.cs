using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A data source reached through the vendor's cloud sign-in (Hub Business, Hub Personal).</summary>
    public interface ICloudDataSource
    {
        Guid ID { get; }

        string Name { get; }

        /// <summary>Address of the service.</summary>
        string Server { get; }

        /// <summary>The account signed in (e-mail).</summary>
        string UserName { get; set; }
    }
}
