/*
 * Serializable analytics record of an opened connection's type, subtype and open mode, whose
 * properties start as empty strings.
 */
using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class AnalyticsOpenedConnectionEventItem
    {
        [DefaultValue("")]
        public string ConnectionSubType { get; set; } = string.Empty;

        [DefaultValue("")]
        public string ConnectionType { get; set; } = string.Empty;

        [DefaultValue("")]
        public string OpenMode { get; set; } = string.Empty;

        public AnalyticsOpenedConnectionEventItem()
        {
        }

        public AnalyticsOpenedConnectionEventItem(string connectionType, string connectionSubType, string openMode)
        {
            // A null argument becomes an empty string, which matches the initializer and the
            // DefaultValue, so a property starts non-null whichever constructor is used.
            this.ConnectionType = connectionType ?? string.Empty;
            ConnectionSubType = connectionSubType ?? string.Empty;
            OpenMode = openMode ?? string.Empty;
        }
    }
}
