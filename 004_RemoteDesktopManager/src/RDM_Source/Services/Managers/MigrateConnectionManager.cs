/*
 * Applies a fixed, ordered list of migration actions to connections. It either migrates one
 * connection tree or migrates a whole data source in stages tied to a stored data version. An
 * action's position in the list is the data version it produces, so MigrateDataSource runs actions
 * from one past the root's recorded version to the end and records each step. Both paths act only
 * for administrators.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Core;
using Daldevel.RemoteDesktopManager.Business.Credentials;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class MigrationConnectionManager
    {
        /// <summary>
        /// Order is significant: index i is the data version reached after actions[i] runs.
        /// </summary>
        private static readonly List<MigrateConnectionAction> actions;

        #region Constructors

        static MigrationConnectionManager()
        {
            actions = new List<MigrateConnectionAction>
            {
                new MigrateConnectionAction(),
                new MigrateLegacyConnectionAction(),
                new MigrateRtfSecureNoteAction(),
                new MigrateWalletAction(),
                new MigrateAlarmAndCustomAction()
            };
        }

        #endregion

        #region Properties

        public static MigrateConnectionAction[] Actions => actions.ToArray();

        #endregion

        #region Methods

        public static void MigrateConnection(BaseConnectionDataSource dataSource, Connection connection)
        {
            if (connection == null)
                return;

            if (!SecurityManager.IsAdministrator)
                return;

            bool hasChanged = DoMigrate(connection);

            // The non-short-circuit | makes every migration run on every child even after an
            // earlier one reported a change.
            connection.Children.ForEach(child =>
            {
                hasChanged = DoMigrate(child) | hasChanged;
                hasChanged = DoMigrateChild(child) | hasChanged;
            });

            if (hasChanged && dataSource != null)
                ConnectionManager.SaveConnection(dataSource, connection, null, ConnectionDataSourceDestination.OfflineCache, true);
        }

        public static bool MigrateDataSource(BaseConnectionDataSource dataSource, Connection root, Connection[] connections)
        {
            if (!SecurityManager.IsAdministrator || !ConnectionManager.IsReady || OfflineManager.IsOffline)
            {
                return false;
            }

            if (dataSource.IsReadOnly || !dataSource.CanMigrateDataSource())
            {
                return false;
            }

            // With five actions, a DataVersion of 4 gives 5 >= 5 and nothing runs, while a
            // DataVersion of 3 gives 4 and migration proceeds.
            if (DataSourceManager.DataVersion + 1 >= actions.Count)
            {
                return false;
            }

            var hasChanged = false;

            // Without a root, migration starts at index 1 and skips the first action.
            int dataVersion = 1;
            if (root != null)
            {
                dataVersion = root.Root.DataVersion + 1;
            }

            UIService.ShowWaitProgress("Migrating data content to version 1.", actions.Count - 1, progressWindow =>
            {
                try
                {
                    for (var i = dataVersion; i < actions.Count; i++)
                    {
                        progressWindow.SetProgress(i);

                        dataSource.BeginBatch();
                        try
                        {
                            hasChanged = actions[i].Migrate(connections) | hasChanged;
                            if (root != null)
                            {
                                // Recording the version after each step lets an interrupted run
                                // resume from the next action.
                                root.Root.DataVersion = i;
                                RootConnectionManager.Save(root);
                            }
                        }
                        finally
                        {
                            dataSource.EndBatch();
                        }
                    }
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    LogManager.LogDebug(ex, false, true);
                    hasChanged = false;
                }
                catch (System.IO.IOException ex)
                {
                    LogManager.LogDebug(ex, false, true);
                    hasChanged = false;
                }
            });

            return hasChanged;
        }

        private static bool DoMigrate(Connection connection)
        {
            var hasChanged = false;
            foreach (var action in actions)
            {
                if (action.Migrate(connection))
                    hasChanged = true;
            }

            return hasChanged;
        }

        /// <summary>
        /// Any Group other than the empty string, null included, is cleared and counted as a
        /// change.
        /// </summary>
        private static bool DoMigrateChild(Connection child)
        {
            if (child != null && child.Group != string.Empty)
            {
                child.Group = string.Empty;
                return true;
            }

            return false;
        }

        #endregion
    }
}
