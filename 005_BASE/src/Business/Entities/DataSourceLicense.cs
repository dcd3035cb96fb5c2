/*
 * Holds one licence serial stored in a data source, with an ID, an optional description and its
 * creation time.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A licence serial registered in a data source's settings, shared by its users.</summary>
    [Serializable]
    public partial class DataSourceLicense
    {
        /// <summary>
        /// Leaves every property at its default. Only the serial constructor assigns an ID and a
        /// date.
        /// </summary>
        public DataSourceLicense()
        {
        }

        /// <summary>
        /// Gives the licence a new random ID and stamps it with the local time.
        /// </summary>
        public DataSourceLicense(string serial)
        {
            this.ID = Guid.NewGuid();
            this.Serial = serial;
            this.CreationDate = DateTime.Now;
        }

        public DateTime? CreationDate { get; set; }

        public string Description { get; set; }

        public Guid ID { get; set; }

        public string Serial { get; set; }

        public override string ToString()
        {
            return this.Serial;
        }
    }
}
