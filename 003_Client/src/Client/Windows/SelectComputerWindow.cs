/*
 * Dialog that finds hosts on a local address range by pinging every address from .1 to .254 and
 * listing those that answer. A BackgroundWorker runs DiscoverHosts, which sends one asynchronous
 * ping per address and then waits on a CountdownEvent that each ping completion signals.
 * Successful replies are resolved to host names and added on the UI thread to both a DataTable and
 * the tree view's ListStore. SelectedHost reads the selected row back and returns its IP or host
 * name, according to the shared option chosen in the combo box.
 */
using System;
using System.ComponentModel;
using System.Net;
using Core;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Net.NetworkInformation;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Presenters;
using Daldevel.RemoteDesktopManager.RdpNativeSessions;
using System.Threading;

namespace Client.Windows
{
    public class SelectComputerWindow : BaseModalDialog
    {
        public SelectComputerWindow() : this(BuilderHelper.CreateBuilder("Windows.SelectComputerWindow")) { }

        SelectComputerWindow(Builder builder) : base(builder.GetObject("SelectComputerWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The four columns must exist before the first refresh, because AddHost adds
            // four-value rows in this order: host, address, IP, existing sessions.
            localHostsDataTable.Columns.Add("Host");
            localHostsDataTable.Columns.Add("Address");
            localHostsDataTable.Columns.Add("IP");
            localHostsDataTable.Columns.Add("ExistingSessions");
            // Scanning starts as soon as the dialog is built.
            OnRefresh(this, new EventArgs());
            LoadSettings();
        }

        #region Properties

        public string SelectedHost
        {
            get
            {
                tvHosts.Selection.GetSelected(out var iter);
                // Column 4 of the list store holds the DataRow that AddHost added.
                var row = tvHosts.Model.GetValue(iter, 4) as DataRow;
                switch (OptionService.SelectHostByOption)
                {
                    // IP and HostIP both return the IP column. Computer returns the resolved name,
                    // which is empty when the reverse lookup failed.
                    case HostValue.IP:
                        row.TryGetValue("IP", out object address);
                        return (string)address;

                    case HostValue.Computer:
                        row.TryGetValue("Host", out object host);
                        return (string)host;

                    case HostValue.HostIP:
                        row.TryGetValue("IP", out object ip);
                        return (string)ip;

                    default:
                        return string.Empty;
                   
                }
            }
        }

        private bool IsRefreshing
        {
            set
            {
                isRefreshing = value;
                // While a scan runs, Refresh is disabled, so the button cannot call RunWorkerAsync
                // on a busy worker.
                btnRefresh.Sensitive = !value;
            }
        }

        #endregion

        #region Private Methods

        private readonly DataTable localHostsDataTable = new DataTable("Hosts");
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };

        private void AddHost(object [] row)
        {
            // A host is skipped when any value of an existing row equals the new IP, so a second
            // scan does not add duplicate entries.
            var found = localHostsDataTable.Rows.Find(match =>CompareRows(match, row[2] as string));
            if (localHostsDataTable.Rows.Count == 0 || found == null)
            {
                localHostsDataTable.Rows.Add(row);
                // The row just added is the last one. This DataRow is stored in column 4 of the
                // list, where SelectedHost reads it.
                DataRow item = localHostsDataTable.Rows.GetRange(localHostsDataTable.Rows.Count - 1, 1)[0];
                (tvHosts.Model as ListStore).AppendValues(new object[] { row[0] as string, row[1] as string, row[2] as string, row[3] as string, item });
                Console.WriteLine("Added " + row[0] + " to the list");
            }
        }

        private bool CompareRows(DataRow left, string right)
        {
            return left.ContainsValue(right);
        }
        private void DiscoverHosts(object sender, DoWorkEventArgs args)
        {
            string ipPrefix = Environment.GetEnvironmentVariable("RDM_DISCOVERY_PREFIX") ?? "192.168.1.";
           

            // One count per address from 1 to 254, matching the loop; each ping completion
            // decrements it.
            countdown = new CountdownEvent(254);
            for (int i = 1; i < 255; i++)
            {
                try
                {
                    var ipaddr = IPAddress.Parse(ipPrefix + i.ToString());
                    // Each address gets a single ping with a 100 ms timeout.
                    ExecutePing(ipaddr, 100, 1);
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                }
            }
            // Blocks the worker thread until every sent ping has reported, so EndRefresh runs only
            // after the last reply.
            countdown.Wait();
        }

        private void EndRefresh(object sender, RunWorkerCompletedEventArgs args)
        {
            IsRefreshing = false;
            // OnOk and OnCancel pass a cancelled result here, which requests cancellation of the
            // worker.
            if (args.Cancelled)
                backgroundWorker.CancelAsync();

            LogManager.LogSilentError($"\n\nPings done", true);
        }

        private void ExecutePing(IPAddress ipAddress, int pingTimeout, int pingCount)
        {
            try
            {
                IPAddress ip = ipAddress;
                int timeout = pingTimeout;
                PingOptions pingOptions = new PingOptions(128, false);
                Ping ping = new Ping();
                // The payload is 32 zero bytes, and PingOptions sets a TTL of 128 with
                // fragmentation allowed.
                byte[] buffer = new byte[32];

                for (int i = 0; i < pingCount; ++i)
                {
                    LogManager.LogSilentError("\n Pinging " + ip, true);                        

                    // A new Ping is created for each address, and with pingCount 1, as used here,
                    // the handler is attached once to it.
                    ping.PingCompleted += PingResultCallback;
                    ping.SendAsync(ip, timeout, buffer, pingOptions);
                }   
            }
            catch (Exception ex)
            {                
                LogManager.LogSilentError(ex);
            }
        }

        private void LoadSettings()
        {
            EnumHelper.PopulateLocalized<HostValue>(cbSelectBy, value => value == OptionService.SelectHostByOption);

            tvHosts.Columns[0].Title = Daldevel.RemoteDesktopManager.Properties.UIResources.gbHost;
            tvHosts.Columns[1].Title = Daldevel.RemoteDesktopManager.Properties.UIResources.gbAddress;
            tvHosts.Columns[2].Title = Daldevel.RemoteDesktopManager.Properties.UIResources.gbIP;
            tvHosts.Columns[3].Title = Daldevel.RemoteDesktopManager.Properties.UIResources.gbExistingSessions;
        }

        private void OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            if (args.Event.Type == EventType.TwoButtonPress)
            {
                // Only a double-click that lands on a row confirms; double-clicks on empty space
                // are ignored.
                if (tvHosts.GetPathAtPos((int)args.Event.X, (int)args.Event.Y, out var path))
                    OnOk(sender, args);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Clears the refreshing state, which re-enables Refresh, before the dialog answers.
            EndRefresh(this, new RunWorkerCompletedEventArgs(null, null, true));
            Hide();
            Respond(ResponseType.Cancel);
        }

        private void OnOk(object sender, EventArgs args)
        {
            EndRefresh(this, new RunWorkerCompletedEventArgs(null, null, true));
            Hide();
            Respond(ResponseType.Accept);
        }

        protected virtual void OnRefresh(object sender, EventArgs args)
        {
            IsRefreshing = true;
            RefreshHosts();
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            // OK is enabled only once a row is selected.
            btnOk.Sensitive = tvHosts.Selection.CountSelectedRows() > 0;
        }

        protected virtual void OnSelectByChanged(object sender, EventArgs args)
        {
            if (cbSelectBy.GetActiveIter(out TreeIter iter))
                OptionService.SelectHostByOption = (HostValue)cbSelectBy.Model.GetValue(iter, 1);
        }

        private void PingResultCallback(object sender, PingCompletedEventArgs args)
        {
            try
            {
                // The signal comes first so that every completed ping counts toward the countdown,
                // including null replies, failures and any exception thrown below.
                countdown.Signal();

                if (args.Reply == null)
                    return;

                if (args.Reply.Status == IPStatus.Success)
                {
                    Console.WriteLine("Ping Successful for " + args.Reply.Address);
                    string hostName;
                    try
                    {
                        hostName = Dns.GetHostEntry(args.Reply.Address).HostName;
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        // Hosts without a reverse DNS entry are still listed, with an empty name.
                        hostName = string.Empty;
                    }
                    // The replies come on pool threads; the list is GTK's, changed on the user interface thread only.
                    ThreadManager.Invoke(() => AddHost(new object[] { hostName ?? string.Empty, string.Empty, args.Reply.Address.ToString() , string.Empty}));
                   
                    return;
                }
                if (args.Reply.Status == IPStatus.TimedOut)
                {

                    Console.WriteLine("Ping Timed out for " + args.Reply.Address);
                    return;
                }

                Console.WriteLine("Ping Failed for " + args.Reply.Address);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void RefreshHosts()
        {
            LogManager.LogSilentError("\n\nPing started", true);
            // Removing the handlers before adding them stops each refresh from attaching them
            // again, which would run DiscoverHosts and EndRefresh more than once per run.
            backgroundWorker.DoWork -= DiscoverHosts;
            backgroundWorker.RunWorkerCompleted -= EndRefresh;
            backgroundWorker.DoWork += DiscoverHosts;
            backgroundWorker.RunWorkerCompleted += EndRefresh;            

            backgroundWorker.RunWorkerAsync();
        }

        [Builder.Object] readonly Button btnOk;
        [Builder.Object] readonly Button btnRefresh;
        [Builder.Object] readonly ComboBox cbSelectBy;
        [Builder.Object] readonly TreeView tvHosts;
        bool isRefreshing;

        #endregion

        /// <summary>
        /// Replaced at the start of each scan and shared between the worker thread and the ping
        /// callbacks.
        /// </summary>
        private CountdownEvent countdown;
       
    }
}
