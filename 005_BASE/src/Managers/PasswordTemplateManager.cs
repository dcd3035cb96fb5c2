/*
 * Decides whether password templates may be used, in local form, in shared form or in either.
 * HasAccess is true when either kind is allowed. Both kinds are denied in the free edition or when
 * no data source settings are loaded. Shared access also needs the shared-templates setting, an
 * online data source that supports settings, and the administer-password-template role right.
 */
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PasswordTemplateManager
    {
        public static bool HasAccess
        {
            get
            {
                if (HasLocalAccess)
                {
                    return true;
                }
                return HasSharedAccess;
            }
        }

        public static bool HasLocalAccess
        {
            get
            {
                if (RegistrationService.IsFreeEdition)
                {
                    return false;
                }
                if (DataSourceService.DataSourceSettings == null)
                {
                    return false;
                }
                // Local templates are allowed when the settings allow them, or when the data
                // source is not advanced or does not support data source settings.
                return DataSourceService.DataSourceSettings.AllowLocalPasswordTemplates || !DataSourceService.IsAdvancedDataSource || !DataSourceService.DataSource.IsDataSourceSettingsSupported;
            }
        }

        public static bool HasSharedAccess
        {
            get
            {
                if (RegistrationService.IsFreeEdition)
                {
                    return false;
                }
                if (DataSourceService.DataSourceSettings == null)
                {
                    return false;
                }

                if(DataSourceService.DataSourceSettings.AllowSharedPasswordTemplates == false)
                {
                    return false;
                }

                if (DataSourceService.DataSource == null)
                {
                    return false;
                }
                return !OfflineManager.IsOffline && DataSourceService.DataSource.IsDataSourceSettingsSupported && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.AdministratePasswordTemplate);
            }
        }
    }
}
