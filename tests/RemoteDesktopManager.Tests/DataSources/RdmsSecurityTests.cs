using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Client.Views.Controls.Dashboard;
using Client.Views.Dashboard;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.DataSources
{
    /// <summary>Users and security, the connection log and DPS credentials, through the Remote Desktop Manager Server data source, against the stand-in (stubs/RDMSServer).</summary>
    [Collection("Program")]
    public class RdmsSecurityTests
    {
        private readonly ProgramState program;

        public RdmsSecurityTests(ProgramState program)
        {
            this.program = program;
        }

        [Fact]
        public void SecurityGroupSavedThroughTheRdmsDataSourceComesBack()
        {
            WithStandIn(port =>
            {
                // As the Users and Security window saves a new group: through the current data source's security.
                ConnectionManager.DataSource = Rdms(port);
                var group = new GroupInfoEntity { ID = Guid.NewGuid(), Name = "Operators", Description = "Night shift" };
                Assert.Equal(SaveDataRowResult.Inserted, SecurityManager.DefaultManager.SaveGroupInfo(group));

                GroupInfoEntity loaded = Rdms(port).Security.GetGroupInfos().Single();
                Assert.Equal(group.ID, loaded.ID);
                Assert.Equal("Operators", loaded.Name);
                Assert.Equal("Night shift", loaded.Description);
            });
        }

        [Fact]
        public void SessionOpenedAndClosedOnTheRdmsDataSourceIsListedWithItsEnd()
        {
            WithStandIn(port =>
            {
                // As a session in a tab is logged when it opens and when it closes, on the current data source.
                RDMSConnectionDataSource rdms = Rdms(port);
                OptionManager.Options.DataSourceList.Add(rdms);
                ConnectionManager.DataSource = rdms;
                try
                {
                    var entry = new Connection { ConnectionType = ConnectionType.NativeSshShell, Name = "ssh" };
                    var result = new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default);
                    LogManager.LogConnectionOpened(new LogConnectionOpenedInfo(entry, rdms.ID.ToString(), null, "Open session", string.Empty, result.ID));
                    OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(result, null, string.Empty));
                    result.Disconnect();

                    // As the entry's Logs tab lists them (ConnectionLogListView.RefreshData), read back from the server.
                    ConnectionLogEntity log = Assert.Single(Rdms(port).Log.GetLog(new LogFilter { ConnectionID = entry.ID }));
                    Assert.Equal(result.ID, log.ID);
                    Assert.NotNull(log.EndDateTime);
                }
                finally
                {
                    OptionManager.Options.DataSourceList.Remove(rdms);
                }
            });
        }

        [Fact]
        public void CredentialOfAServerVaultIsListedAndResolvedThroughADpsEntry()
        {
            WithStandIn(port =>
            {
                // A credential entry made on the RDMS data source (default vault), as the entry window saves it.
                var credential = new Connection { ConnectionType = ConnectionType.Credential, Name = "ops" };
                credential.Credentials.UserName = "rdmuser";
                credential.Credentials.Domain = "lab";
                credential.Credentials.Password = "rdmpass";
                Assert.True(Rdms(port).SaveConnection(credential));
                Assert.Equal("ops", Assert.Single(Rdms(port).GetCredentialTree(Guid.Empty).Children).Name);

                // A DPS credential entry pointed at it, resolved as a session resolves its credential entry.
                var dps = new Connection { ConnectionType = ConnectionType.Credential, Name = "DPS" };
                dps.Credentials.CredentialType = CredentialResolverConnectionType.DaldevelPasswordServer;
                dps.Credentials.DPSServer = "http://127.0.0.1:" + port;
                dps.Credentials.DPSUsername = "admin";
                dps.Credentials.DPSPassword = "S3cret!";
                dps.Credentials.DPSCredentialId = credential.ID.ToString();
                CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(dps, null, CredentialRepositoryDestination.Connection, CredentialResolveMode.Always, true);
                Assert.Equal(new[] { "rdmuser", "lab", "rdmpass" }, new[] { resolver?.UserName, resolver?.Domain, resolver?.Password });
            });
        }

        [Fact]
        public void VaultPickerShowsTheCurrentVaultSelected()
        {
            WithStandIn(port =>
            {
                // A server vault that the data source has open, as after a data source switch (its vault list not loaded yet).
                var vault = new RepositoryEntity { ID = Guid.NewGuid(), Name = "Ops" };
                Rdms(port).Security.SaveRepository(vault);
                RDMSConnectionDataSource rdms = Rdms(port);
                rdms.RepositoryID = vault.IDString;
                ConnectionManager.DataSource = rdms;
                RepositoryManager.ResetCache();

                // The dashboard's Vaults button: the Select Repository window opens on the current vault.
                RepositoryEntity selected = null;
                ProgramState.AnswerWindows(window =>
                {
                    selected = (window as SelectRepositoryWindow)?.Repository;
                    (window as Gtk.Dialog)?.Respond(Gtk.ResponseType.Cancel);
                }, ActionManager.ChangeCurrentRepository);
                Assert.Equal(vault.ID, selected?.ID);
            });
        }

        [Fact]
        public void RootDashboardOffersDataSourceSettingsUnderAdministrationOnTheServerOnly()
        {
            WithStandIn(port =>
            {
                Client.LayoutTests.Display.Ensure();
                Client.LayoutTests.GtkInit.Ensure();

                // The root dashboard's Administration section: the Data source settings button shows on the server, not on the local data source.
                BaseConnectionDataSource local = ConnectionManager.DataSource;
                ConnectionManager.DataSource = Rdms(port);
                var dashboard = new DashboardRootView();
                var admin = ProgramState.Field<Gtk.Bin>(dashboard, "adminContainer");
                Func<bool> settingsShown = () => (admin.Child as Gtk.Container)?.Children.OfType<DashboardActionItem>().Any(item => ((Gtk.Widget)item.ActionButton).Visible) == true;
                dashboard.SetControlState();
                Assert.True(settingsShown());

                ConnectionManager.DataSource = local;
                dashboard.SetControlState();
                Assert.False(settingsShown());
                dashboard.Destroy();
            });
        }

        /// <summary>Runs work with the stand-in started on a free port, and the current data source set back after it.</summary>
        private void WithStandIn(Action<int> work)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RDMSServer.exe");
            string arguments = string.Format("\"{0}\" {1} \"{2}\" admin S3cret!", server, port, Path.Combine(program.Folder, "rdms-" + port + ".json"));
            BaseConnectionDataSource current = ConnectionManager.DataSource;
            using (Process process = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    Assert.StartsWith("Remote Desktop Manager Server stand-in", process.StandardOutput.ReadLine());
                    work(port);
                }
                finally
                {
                    ConnectionManager.DataSource = current;
                    process.Kill();
                }
            }
        }

        /// <summary>An RDMS data source as the data source window adds it, signing in with its kept user name and password.</summary>
        private static RDMSConnectionDataSource Rdms(int port)
        {
            return new RDMSConnectionDataSource { Name = "RDMS", Server = "http://127.0.0.1:" + port, UserName = "admin", Password = "S3cret!" };
        }
    }
}
