using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The custom security of a user or role (legacy security): what it may do besides the add/edit/delete rights,
    /// its time based access, offline mode and the user settings kept with it. Stored as XML in
    /// <see cref="Entities.UserSecurityEntity.CustomSecurity"/>.
    /// </summary>
    public class CustomSecurity
    {
        private DataSourceUserSettings userSettings;

        public CustomSecurity()
        {
        }

        public CustomSecurity(bool isAdministrator)
        {
            if (isAdministrator)
            {
                SetAsAdministrator();
            }
        }

        public bool AllowDragAndDrop { get; set; } = true;

        public bool AllowOfflineMode { get; set; } = true;

        public bool CanExport { get; set; }

        public bool CanImport { get; set; }

        public bool CanMove { get; set; } = true;

        public bool CanViewDetails { get; set; } = true;

        public bool CanViewGlobalLogs { get; set; }

        public bool CanViewInformations { get; set; } = true;

        /// <summary>Names or ids of the roles given to the user.</summary>
        public string[] CustomRoles { get; set; }

        public ThreeStatesCheck DataSourceSettingsAllowMigration { get; set; }

        public ThreeStatesCheck DataSourceSettingsDisableEntriesLifeCycle { get; set; }

        public bool DenyAdd { get; set; }

        public bool DenyAddInRoot { get; set; }

        public bool DenyDelete { get; set; }

        public bool DenyEdit { get; set; }

        public OfflineMode OfflineMode { get; set; } = OfflineMode.Edit;

        /// <summary>The custom days (flags of the days of the week).</summary>
        public int SelectedDayOfWeek { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; } = string.Empty;

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; } = string.Empty;

        /// <summary>The user settings (accounts of external vaults, ...), read from <see cref="UserSettingsValue"/>.</summary>
        [XmlIgnore, JsonIgnore]
        public DataSourceUserSettings UserSettings
        {
            get
            {
                if (userSettings == null)
                {
                    if (!string.IsNullOrEmpty(UserSettingsValue))
                    {
                        userSettings = SerializationManager.LoadObjectFromString<DataSourceUserSettings>(UserSettingsValue, true);
                    }

                    userSettings = userSettings ?? new DataSourceUserSettings();
                }

                return userSettings;
            }
            set
            {
                userSettings = value;
            }
        }

        /// <summary>The user settings as stored (XML).</summary>
        public string UserSettingsValue { get; set; }

        /// <summary>Gives every right of the custom security, as an administrator has.</summary>
        public void SetAsAdministrator()
        {
            AllowDragAndDrop = true;
            AllowOfflineMode = true;
            CanExport = true;
            CanImport = true;
            CanMove = true;
            CanViewDetails = true;
            CanViewGlobalLogs = true;
            CanViewInformations = true;
            DenyAdd = false;
            DenyAddInRoot = false;
            DenyDelete = false;
            DenyEdit = false;
            OfflineMode = OfflineMode.Edit;
        }

        public string ToXml()
        {
            if (userSettings != null)
            {
                UserSettingsValue = SerializationManager.SaveObjectToString(userSettings);
            }

            return SerializationManager.SaveObjectToString(this);
        }
    }
}
