/*
 * Loads, migrates, initializes and saves the application's options and a companion
 * option-extension object. Both objects live in lazily created static fields and are serialized to
 * files whose paths come from FileManager. At startup LoadOptions, or PreLoadOptions when only the
 * language is needed, runs DoLoadOption. DoLoadOption creates the option directory, seeds a
 * missing option file through EnsureOptionsExist and deserializes it, falling back to the backup
 * copy on failure. It migrates the result once per application version and writes it back when
 * InitializeOptions changed something. Every save goes through DoSaveOptionsObject, which copies a
 * valid existing file to its backup path before serializing and retries once if the result is not
 * valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class OptionManager
    {
        public enum IsDevelopmentComputerOverrideValue
        {
            None,
            True,
            False
        }

        private static IsDevelopmentComputerOverrideValue? isDevelopmentComputerOverride = null;


        /// <summary>
        /// Raised by InitializeOptions, with the Option object as sender, only when the loaded
        /// options have no data sources. With any subscriber attached, the built-in local SQLite
        /// data source is not added.
        /// </summary>
        public static event EventHandler OnInitializeOptions;

        private static string StandardOptionsFileName
        {
            get
            {

                // Combines the local application subdirectory with the executable name, removes
                // every occurrence of "Free" anywhere in that combined path and turns ".exe" into
                // ".cfg". For example, AppFree.exe becomes App.cfg.
                string fileName = Daldevel.Utils.FileUtils.Combine(FileManager.LocalApplicationSubDirectory, ApplicationManager.Descriptor.ExecutableName).Replace("Free", string.Empty).Replace(".exe", ".cfg");
                // The relative name is rooted in the user's local application data folder;
                // MigrateStandardOptions and LoadStandardOptions read from this path.
                return Daldevel.Utils.FileUtils.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), fileName);
            }
        }

        public static bool AllowMultiInstance
        {
            get
            {
                // Reads the raw option file instead of the deserialized Options, so it can be
                // asked before options are loaded; with no file, multiple instances are refused.
                if (!File.Exists(FileManager.CurrentOptionFileName))
                {
                    return false;
                }

                // A plain text search for this exact serialized attribute; other quoting or casing
                // does not match.
                return FileUtils.ReadAllText(FileManager.CurrentOptionFileName).IndexOf("AllowMultiInstance=\"true\"") > 0;
            }
        }

        public static bool IsDpiAwareEnabled
        {
            get
            {
                // Scans the raw file text, like AllowMultiInstance, so it works before
                // deserialization; the element must appear exactly as written, with no whitespace
                // after the tag, for either value to be recognized.
                if (File.Exists(FileManager.CurrentOptionFileName))
                {
                    var optionText = File.ReadAllText(FileManager.CurrentOptionFileName);

                    if (optionText.IndexOf("<DisableHDPIAutoScaling>true") > 0)
                    {
                        return true;
                    }

                    if (optionText.IndexOf("<DisableHDPIAutoScaling>false") > 0)
                    {
                        return false;
                    }
                }

                return true; // Default value of DisableHDPIAutoScaling is true
            }
        }

        private static OptionExtension optionExtensionInternal = null;
        public static OptionExtension OptionExtension
        {
            get
            {
                // Created on first access, so callers never get null even before
                // DoLoadOptionExtension runs; the load and backup paths replace it through the
                // private setter.
                if (optionExtensionInternal == null)
                {
                    optionExtensionInternal = new OptionExtension();
                }
                return optionExtensionInternal;
            }
            private set { optionExtensionInternal = value; }
        }

        private static Option optionsInternal = null;
        public static Option Options
        {
            get
            {
                // A default Option is created on first read, so code reading Options before any
                // load gets defaults rather than null.
                if (optionsInternal == null)
                {
                    optionsInternal = new Option();
                }
                return optionsInternal;
            }
            private set { optionsInternal = value; }
        }

        /// <summary>
        /// Set by DoLoadOption to the option file's last write time in UTC, and only when that file
        /// exists.
        /// </summary>
        public static DateTime OriginalOptionsFileNameDateTime { get; set; }

        public static void ApplyImportedOptions(Option importedOptions)
        {
            // Null is what LoadImportOption returns on cancel or failure, so nothing is replaced
            // or restarted then.
            if (importedOptions == null)
            {
                return;
            }

            optionsInternal = importedOptions;

            // The imported object is saved and the application restarted so it takes effect
            // through a normal load. SaveOptions is not forced here, so nothing is written if the
            // main form is not ready.
            SaveOptions();
            ApplicationManager.RestartApplication();

        }

        public static void BackupCurrentOptionFileName()
        {
            // Overwrites any earlier .bak beside the option file; File.Copy throws if the option
            // file is missing, and nothing here catches it.
            File.Copy(FileManager.CurrentOptionFileName, FileManager.CurrentOptionFileName + ".bak", true);
        }

        public static void ExecuteLocalDatabaseMigration(Option importedOptions, string sourceFileName)
        {
            try
            {
                // Each data source may return migration information or null. Any exception stops
                // the remaining data sources and is only logged, so the caller learns nothing of a
                // partial migration.
                foreach (var dataSource in importedOptions.DataSourceList)
                {
                    var info = dataSource.GetMigrationInformation();

                    if (info != null)
                        info.Migrate();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        public static void LoadDefaultOption()
        {
            // Without a default configuration file the current Options stay as they are.
            if (!File.Exists(FileManager.DefaultConfigurationFileName))
            {
                return;
            }

            try
            {
                Options = LoadOptionFromFile(FileManager.DefaultConfigurationFileName);
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here, and on it Options stays
                // unchanged; other exception types reach the caller.
                LogManager.LogSilentError(ex);
            }
        }

        public static Option LoadImportOption(string fileName = "")
        {
            // An empty name makes the user pick a .cfg file, and the callback keeps only the first
            // selected file. fileName is tested right after the call, so a selection counts only
            // if the callback has run by then.
            if (String.IsNullOrEmpty(fileName))
            {
                UIService.ShowOpenPanel(FilterConsts.CFG_FILTER, false,
                    files =>
                    {
                        if (!ArrayUtils.IsNullOrEmpty(files))
                        {
                            fileName = files[0];
                        }                         
                    }, true, true);
            }

            // Cancelling or selecting nothing returns null.
            if (string.IsNullOrEmpty(fileName))
                return null;

            Option ret = null;

            try
            {
                ret = LoadOptionFromFile(fileName);
            }
            catch (Exception ex)
            {
                // Any load failure is logged and shown to the user, and null is returned.
                LogManager.LogSilentError(ex);
                UIService.ShowErrorMessage(MsgResources.UnableToLoadOptionFile, false);
            }

            return ret;
        }

        public static void LoadOptions()
        {
            // Options must be loaded first, because the language, lock settings, proxy and
            // connection settings below are all read from the freshly loaded object.
            DoLoadOption();
            DoLoadOptionExtension();

            LocalizationManager.CurrentLanguage = Options.CurrentLanguage;

            // Only the first data source's second-factor and fingerprint settings are copied to
            // LockManager; with no data sources, LockManager keeps whatever values it had.
            if (Options.DataSources.Length > 0)
            {
                LockManager.Yubikey = Options.DataSources[0].Yubikey;
                LockManager.GoogleAuthenticatorKey = Options.DataSources[0].GoogleAuthenticator;
                LockManager.DuoKey = Options.DataSources[0].Duo;
                LockManager.ProtectWithFingerprint = Options.DataSources[0].ProtectWithFingerprint;
            }

            try
            {
                // Only Default and Custom change the process-wide default web proxy; any other
                // setting type leaves it as it was. A proxy failure is logged at debug level and
                // does not stop loading.
                switch (Options.DefaultProxy.ProxySettingType)
                {
                    case ProxySettingType.Default:
                        System.Net.WebRequest.DefaultWebProxy = ProxyManager.GetDefaultWebProxy();
                        break;

                    case ProxySettingType.Custom:
                        System.Net.WebRequest.DefaultWebProxy = ProxyManager.GetCustomWebProxy();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }

            // On every load, the forced flag overrides whatever pane visibility was saved.
            if (Options.ForceShowSessionListAtStartup)
            {
                Options.ShowSessionSectionPane = true;
            }

            Connection.ConnectionConstructorType = Options.ConnectionConstructorType;
	        SerializationManager.UseConnectionLoaderManager = Options.UseConnectionLoaderManager;
        }

        public static void LoadStandardOptions()
        {
            // Returns without touching Options when this file is absent.
            if (!File.Exists(StandardOptionsFileName))
            {
                return;
            }

            try
            {
                Options = LoadOptionFromFile(StandardOptionsFileName);
                // DefaultMD5Hash is computed from the file at CurrentOptionFileName.
                Options.DefaultMD5Hash = FileManager.GetFileMD5Hash(FileManager.CurrentOptionFileName);
            }
            catch (Exception ex)
            {
                // A failure while loading leaves Options as it was. A failure in the hash step
                // leaves the just-loaded options in place.
                LogManager.LogSilentError(ex);
            }
        }

        public static void PreLoadOptions()
        {
            DoLoadOption();
            // Sets only the language; the extension, lock, proxy and connection settings applied
            // by LoadOptions are skipped.
            LocalizationManager.CurrentLanguage = Options.CurrentLanguage;
        }

        public static void SaveAllOptions()
        {
            SaveOptions();
            SaveOptionExtension();
        }

        public static void SaveOptionExtension()
        {
            // The stored open-node lists are emptied before writing, so none are persisted when
            // collapse-on-close is set.
            if (Options.CollapseOnClose)
            {
                OptionExtension.OpenedNodeListByDataSource.Clear();
            }

            // Saved silently: a failed write is logged but never shown to the user, unlike the
            // main options.
            DoSaveOptionsObject(FileManager.CurrentOptionExtensionFileName, FileManager.BackupOptionExtensionFileName, OptionExtension, silent:true);
        }

        public static void SaveOptions(bool forceSave = false)
        {
            // Until the main form is ready, saving is skipped unless forceSave is set. The startup
            // callers in this class do not force it, so their writes are dropped if the form is
            // not yet ready.
            if (!UIService.MainFormReady && !forceSave)
                return;
       
            DoSaveOptionsObject(FileManager.CurrentOptionFileName, FileManager.BackupOptionFileName, Options, silent: false);
        }

        public static void SetDataSourceToDefault(Guid datasourceID)
        {
            foreach (var item in Options.DataSourceList)
            {
                // Each data source whose ID matches is marked default and all others are cleared;
                // if no ID matches, every data source loses the flag.
                if (item.ID == datasourceID)
                {
                    item.IsDefault = true;
                }
                else
                {
                    item.IsDefault = false;
                }
            }
        }
        
        private static void DoLoadOption()
        {
            var save = false;

            // Created first, so seeding or saving an option file into it cannot fail for a missing
            // folder.
            if (!Directory.Exists(FileManager.CurrentOptionDirectory))
            {
                Directory.CreateDirectory(FileManager.CurrentOptionDirectory);
            }

            // May copy in an option file, and on a free edition may already load, migrate and save
            // standard options.
            EnsureOptionsExist();

            if (File.Exists(FileManager.CurrentOptionFileName))
            {
                OriginalOptionsFileNameDateTime = File.GetLastWriteTimeUtc(FileManager.CurrentOptionFileName);
                try
                {
                    Options = LoadOptionFromFile(FileManager.CurrentOptionFileName);

                   // Any read or migration failure switches to the backup. LoadBackupOption always
                   // assigns Options, so a failed read never leaves partial data. When no file
                   // exists at all, Options keeps its current or lazily created value.
                   MigrateOptions(Options);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    LoadBackupOption();
                }
            }

            //InitializeOptions
            if (InitializeOptions(Options))
            {
                save = true;
            }

            // A write happens only when InitializeOptions added data sources or processed the
            // delete-on-startup list.
            if (save)
            {
                SaveOptions();
            }
        }

        private static void DoLoadOptionExtension()
        {
            // A missing extension file keeps the existing instance; a corrupt one falls back to
            // the backup or to a new instance.
            if (File.Exists(FileManager.CurrentOptionExtensionFileName))
            {
                try
                {
                    OptionExtension = (OptionExtension)SerializationManager.LoadObjectFromFile(FileManager.CurrentOptionExtensionFileName, typeof(OptionExtension));
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    LoadBackupOptionExtension();
                }
            }

            // Runs whether or not a file was read, handing the stored local overrides string to
            // the override manager.
            ConnectionOverrideManager.ConnectionLocalOverridesSaverString = OptionExtension.ConnectionLocalOverrides;
        }

        private static void DoSaveOptionsObject(string fileName, string backupFileName, object data, bool silent)
        {
            // A null object writes nothing, leaving any existing file intact.
            if (data == null)
            {
                return;
            }

            try
            {
                //Keep backup
                if (FileUtils.FileIsValid(fileName))
                {
                    try
                    {
                        // Only a file that passes FileIsValid is copied over the backup, so an
                        // invalid current file never replaces the last good backup. A failed copy
                        // is logged and the save still goes on.
                        File.Copy(fileName, backupFileName, true);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex, false, true);
                    }
                }

                //Save options
                SerializationManager.SaveObjectToFile(fileName, data);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denial is logged at debug level only, other IO errors go to the silent
                // error log, and in both cases the validity check below makes a second attempt.
                LogManager.LogDebug(ex, false, true);
            }
            catch (IOException ex)
            {
                LogManager.LogSilentError(ex);
            }

            //Check if options file is valid, if not save again
            if (!FileUtils.FileIsValid(fileName))
            {
                // The retry runs whenever the file is invalid after the first attempt, including
                // after a caught exception. Only this second failure is shown to the user, and
                // only when silent is false. Exception types other than these two, thrown by the
                // first attempt, leave the method uncaught.
                try
                {
                    SerializationManager.SaveObjectToFile(fileName, data);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LogManager.LogDebug(ex, false, true);
                    if (!silent)
                    {
                        UIService.ShowValidationMessage(MsgResources.ErrorInSave);
                    }
                }
                catch (IOException ex)
                {
                    LogManager.LogDebug(ex, false, true);
                    if (!silent)
                    {
                        UIService.ShowValidationMessage(MsgResources.ErrorInSave);
                    }
                }
            }
        }

        private static void EnsureOptionsExist()
        {
            // An existing option file is never overwritten or re-seeded.
            if (File.Exists(FileManager.CurrentOptionFileName))
            {
                return;
            }

            // Seeds the file from LocalRoamingOptionFileNameRaw when local settings are selected,
            // or from LocalOptionFileNameRaw when roaming ones are, falling back to
            // RootOptionFileName. Any other option source copies nothing.
            switch (FileManager.OptionSource)
            {
                case FileManager.OptionSourceEnum.LocalApplicationSettings:
                    if (File.Exists(FileManager.LocalRoamingOptionFileNameRaw))
                    {
                        File.Copy(FileManager.LocalRoamingOptionFileNameRaw, FileManager.CurrentOptionFileName);
                    }
                    else if (File.Exists(FileManager.RootOptionFileName))
                    {
                        File.Copy(FileManager.RootOptionFileName, FileManager.CurrentOptionFileName);
                    }
                    break;

                case FileManager.OptionSourceEnum.RoamingApplicationSettings:
                    if (File.Exists(FileManager.LocalOptionFileNameRaw))
                    {
                        File.Copy(FileManager.LocalOptionFileNameRaw, FileManager.CurrentOptionFileName);
                    }
                    else if (File.Exists(FileManager.RootOptionFileName))
                    {
                        File.Copy(FileManager.RootOptionFileName, FileManager.CurrentOptionFileName);
                    }
                    break;
            }

            // A successful free-edition migration has already loaded and saved options, so the
            // default configuration is not applied on top of it.
            if (MigrateStandardOptions())
            {
                return;
            }

            // The default configuration seeds only an install that still has no option file after
            // the copies above. It is stamped with the default file's own MD5 hash and then saved.
            if (!File.Exists(FileManager.CurrentOptionFileName) && File.Exists(FileManager.DefaultConfigurationFileName))
            {
                LoadDefaultOption();
                Options.DefaultMD5Hash = FileManager.GetFileMD5Hash(FileManager.DefaultConfigurationFileName);
                SaveOptions();
            }
        }

        private static bool InitializeOptions(Option options)
        {
            // Default application tools are added on every load, before the checks below.
            ApplicationToolManager.AddDefaultApplicationTools();

            bool save = false;

            // An empty list gets either what OnInitializeOptions subscribers add or, with no
            // subscriber, a local SQLite database named Connections.db in the application
            // directory. save is set either way, even if a subscriber added nothing.
            if (options.DataSourceList.Count == 0)
            {
                if (OptionManager.OnInitializeOptions != null)
                {
                    OptionManager.OnInitializeOptions(options, EventArgs.Empty);
                }
                else
                {

                    options.DataSourceList.Add(new SQLiteConnectionDataSource()
                    {
                        Database = Path.Combine(FileManager.LocalApplicationDirectory, "Connections.db"),
                        Name = UIResources.gbLocalDataSource
                    });
                }
                save = true;
            }

            if (options.DeleteOnStartUp.Count > 0)
            {
                // Duplicates are removed and the list emptied before deleting, and each path whose
                // delete throws is put back to be retried on the next start. For example, [a, a,
                // b] with b locked leaves [b]. A path that no longer exists does not throw and is
                // dropped.
                var distinctDeleteOnstartupList = options.DeleteOnStartUp.Distinct().ToArray();
                options.DeleteOnStartUp.Clear();

                foreach (var file in distinctDeleteOnstartupList)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        options.DeleteOnStartUp.Add(file);
                    }
                }

                save = true;
            }

            return save;
        }

        private static void LoadBackupOption()
        {
            try
            {
                // A valid backup is loaded and migrated like the main file. An invalid or missing
                // backup, or any failure while loading it, yields a new default Option.
                if (FileUtils.FileIsValid(FileManager.BackupOptionFileName))
                {
                    Options = LoadOptionFromFile(FileManager.BackupOptionFileName);
                    MigrateOptions(Options);
                }
                else
                {
                    Options = new Option();
                    LogManager.LogSilentError("Backup option loaded", true);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                Options = new Option();
            }
        }

        private static void LoadBackupOptionExtension()
        {
            try
            {
                // Unlike the options backup, the extension backup is not migrated; any failure
                // ends in a new default instance.
                if (FileUtils.FileIsValid(FileManager.BackupOptionExtensionFileName))
                {
                    OptionExtension = (OptionExtension)SerializationManager.LoadObjectFromFile(FileManager.BackupOptionExtensionFileName, typeof(OptionExtension));
                }
                else
                {
                    OptionExtension = new OptionExtension();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                OptionExtension = new OptionExtension();
            }
        }

        private static Option LoadOptionFromFile(string fileName)
        {
            // Every option file read in this class, whether current, backup, default, standard or
            // imported, passes through this cast; a deserialized object of another type makes it
            // throw InvalidCastException.
            return (Option)SerializationManager.LoadObjectFromFile(fileName, typeof(Option));
        }

        private static void MigrateOptions(Option options)
        {
            if (options == null)
            {
                return;
            }

            // Migration runs at most once per application version: a stored 5.2.0 against a
            // running 5.1.3 skips it, while an empty stored version always migrates. A malformed
            // version string makes new Version throw, which the callers treat as a load failure.
            if (!string.IsNullOrEmpty(options.OptionMigrationVersion) &&
                new Version(options.OptionMigrationVersion) >= new Version(ApplicationManager.Version))
            {
                return;
            }

            //initialize visual state
            foreach (var tpl in options.Templates)
            {
                // Every template is reset to local and non-shared.
                tpl.SharedTemplate = false;
                tpl.LocalTemplate = true;
            }
            
            DataSourceManager.MigrateDataSources(options.DataSourceList);     

            if (Options.RegistrationName == "TRIAL" && RegistrationManager.IsEnterpriseEdition)
            {
                Options.RegistrationName = string.Empty;
            }

            if (!string.IsNullOrEmpty(Options.RegistrationSerial))
            {
                if (License.IsInvalid(Options.RegistrationSerial))
                {
                    Options.RegistrationSerial = string.Empty;
                }
            }

            options.IncludeOnlyFavoriteOnlyInFilter = false;

            // A wait interval above 120 is reset to 1; exactly 120 is kept.
            if (options.BatchOpenWaitInterval > 120)
            {
                options.BatchOpenWaitInterval = 1;
            }

            options.DataSourceList.ForEach(ds => ds.Migrate());

            // The version is stamped last, so a migration that throws partway is not marked done
            // in the file and is tried again on the next load.
            options.OptionMigrationVersion = ApplicationManager.Version;
        }

        private static void MigrateStandardDataSources()
        {
            // Iterates from the end so that removing an entry does not shift the indexes still to
            // be visited. Enterprise data sources are dropped and the rest are converted for the
            // standard edition.
            for (var i = Options.DataSourceList.Count - 1; i >= 0; i--)
            {
                var ds = Options.DataSourceList[i];
                if (ds.IsEnterpriseDataSource)
                {
                    Options.DataSourceList.Remove(ds);
                }
                else
                {
                    ds.MigrateStandardEdition();
                }
            }
        }

        private static bool MigrateStandardOptions()
        {
            // Applies only on the free edition, only when the current option file lies under the
            // local application directory, and only when the standard-options file exists.
            // Returning true tells EnsureOptionsExist to skip the default configuration.
            if (!RegistrationManager.IsFreeEdition)
            {
                return false;
            }

            if (!FileManager.CurrentOptionFileName.Contains(FileManager.LocalApplicationDirectory))
            {
                return false;
            }

            if (!File.Exists(StandardOptionsFileName))
            {
                return false;
            }

            // A failed load here is only logged, so the data sources migrated and saved next are
            // those of the options already in memory.
            LoadStandardOptions();
            MigrateStandardDataSources();
            SaveOptions();
            return true;
        }
    }
}
