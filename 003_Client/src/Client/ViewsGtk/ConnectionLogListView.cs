/*
 * Shows the connection log for one connection in a tree view, using a widget tree loaded from a
 * Builder layout. Rows come from RefreshData, which either asks the data source for the
 * connection's currently open sessions or builds a LogFilter from the time-frame combo, the start
 * and end date buttons and the time-zone combo. Both date buttons share one calendar popover, and
 * its RelativeTo tells OnDaySelected which date to set. A System.Timers timer reloads the rows
 * only while the live-session check box is on. RefreshData turns the timer off while it runs and
 * turns it back on in finally, using the interval from the options.
 */
using System;
using System.Timers;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views
{
    public class ConnectionLogListView : Gtk.Frame
    {
        /// <summary>
        /// Combo-box stores keep the enum value in column 1, which SelectedLogDateKind,
        /// SelectedDateFilter and OnDateChanged read back.
        /// </summary>
        private const int COMBO_BOX_STRING = 0;
        private const int COMBO_BOX_ENUM = 1;
        /// <summary>
        /// Index of the entity object in each row: counting the values RefreshData appends from
        /// Message at 0, the entity itself is the thirteenth value, so 12.
        /// </summary>
        private const int LOGS_TV_ENTITY = 12;

        [Builder.Object] private readonly Gtk.Label lblTo;
        [Builder.Object] private readonly Gtk.ComboBox cbTimeFrame;
        [Builder.Object] private readonly Gtk.ListStore storeTimeFrame;
        [Builder.Object] private readonly Gtk.Button butDateMin;
        [Builder.Object] private readonly Gtk.Button butDateMax;
        [Builder.Object] private readonly Gtk.ComboBox cbTimeZone;
        [Builder.Object] private readonly Gtk.ListStore storeTimeZone;
        [Builder.Object] private readonly Gtk.CheckButton chkShowLiveSession;
        [Builder.Object] private readonly Gtk.TreeView tvLogs;
        [Builder.Object] private readonly Gtk.TreeModelFilter filterLogs;
        [Builder.Object] private readonly Gtk.ListStore storeLogs;
        [Builder.Object] private readonly Gtk.Popover popOverDateSelection;
        [Builder.Object] private readonly Gtk.Calendar calDateSelection;
        [Builder.Object] private readonly Gtk.SizeGroup sgDate;

        private readonly Connection connection = null;

        private readonly Timer timerRefresh;

        private DateTime endDateTime;
        private DateTime startDateTime;
        
        /// <summary>
        /// Gives null when no row is selected or when column 12 does not hold a
        /// ConnectionLogEntity.
        /// </summary>
        private ConnectionLogEntity SelectedLogEntity
        {
            get
            {
                ITreeModel model;
                TreeIter iter;
                if (this.tvLogs.Selection.GetSelected(out model, out iter))
                {
                    return model.GetValue(iter, LOGS_TV_ENTITY) as ConnectionLogEntity;
                }
                return null;
            }
        }

        /// <summary>
        /// Falls back to Local when the combo has no active item.
        /// </summary>
        private ConnectionLogGridDateKind SelectedLogDateKind
        {
            get
            {
                TreeIter iter;
                if (this.cbTimeZone.GetActiveIter(out iter))
                {
                    return (ConnectionLogGridDateKind)this.storeTimeZone.GetValue(iter, COMBO_BOX_ENUM);
                }
                return ConnectionLogGridDateKind.Local;
            }
        }

        /// <summary>
        /// Falls back to DateFilter.None when no time frame is active.
        /// </summary>
        private DateFilter SelectedDateFilter
        {
            get
            {
                TreeIter iter;
                if (this.cbTimeFrame.GetActiveIter(out iter))
                {
                    return (DateFilter)this.storeTimeFrame.GetValue(iter, COMBO_BOX_ENUM);
                }
                return DateFilter.None;
            }
        }
        
        public ConnectionLogListView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.ConnectionLogListView")) { }
        
        /// <summary>
        /// Autoconnect has to run first because it fills the [Builder.Object] fields and wires the
        /// signal handlers that the rest of the constructor and later events use.
        /// </summary>
        private ConnectionLogListView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Each text cell is cut off with an ellipsis at the end and given a width of 25
            // characters, so long values do not widen the columns.
            foreach (TreeViewColumn column in this.tvLogs.Columns)
            {
                foreach (CellRenderer renderer in column.Cells)
                {
                    if (renderer is CellRendererText textRenderer)
                    {
                        textRenderer.Ellipsize = Pango.EllipsizeMode.End;
                        textRenderer.WidthChars = 25;
                    }
                }
            }

            ((Widget)this.butDateMax).Name = UIResources.gbEndDateOnly;
            ((Widget)this.butDateMin).Name = UIResources.gbStartDateOnly;
            ((Widget)this.chkShowLiveSession).Visible = this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded(this.connection.ConnectionType, this.connection.ConnectionSubType) != global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.None ||
                                                       !this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal(this.connection.ConnectionType, this.connection.ConnectionSubType) != global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.None;

            // The 2000 ms interval only covers the time before the first refresh, because
            // RefreshData's finally replaces it with the interval from the options.
            this.timerRefresh = new Timer(2000);
            // Elapsed fires on a thread-pool thread, so TimerRefresh_Tick hands RefreshData to
            // ThreadManager.Invoke instead of touching the Gtk store directly.
            this.timerRefresh.Elapsed += this.TimerRefresh_Tick;

            // This has to come after the timer is created, since LoadSettings ends in RefreshData,
            // which sets timerRefresh.
            this.LoadSettings();
        }

        private void LoadSettings()
        {
            // Both ends of the range start at the current day, so the date buttons show today
            // until the user picks a filter or a day.
            this.startDateTime = DateTime.Now;
            this.endDateTime = DateTime.Now;

            this.butDateMin.Label = this.startDateTime.ToShortDateString();
            this.butDateMax.Label = this.endDateTime.ToShortDateString();

            this.cbTimeFrame.PopulateLocalized<DateFilter>(value => value == DateFilter.Today, null);
            this.cbTimeZone.PopulateLocalized<ConnectionLogGridDateKind>(value => value == ConnectionLogGridDateKind.Both, new[] { ConnectionLogGridDateKind.None });
            

            this.RefreshData();
        }

        private void RefreshData()
        {
            // Stops the timer so that no tick starts another reload while this one is still
            // clearing and filling the store.
            this.timerRefresh.Enabled = false;
            try
            {
                this.storeLogs.Clear();

                if (this.connection == null)
                {
                    // Returning here still runs the finally block, so the store stays empty and
                    // the timer is still turned back on.
                    return;
                }

                ConnectionLogEntity[] entities;
                if (this.chkShowLiveSession.Active)
                {
                    entities = ConnectionService.DataSource.Log.GetOpenedConnectionInfo(this.connection.ID);
                }
                else
                {
                    // All four bounds start as null, and only the pair that matches the time-zone
                    // kind is filled below, so None sends no dates at all.
                    LogFilter criteria = new LogFilter();
                    criteria.ConnectionID = this.connection.ID;
                    criteria.StartDate = null;
                    criteria.EndDate = null;
                    criteria.StartDateUTC = null;
                    criteria.EndDateUTC = null;

                    switch (this.SelectedLogDateKind)
                    {
                        case ConnectionLogGridDateKind.Local:
                            criteria.StartDate = BusinessHelper.GetStartDate(this.SelectedDateFilter, this.startDateTime);
                            criteria.EndDate = BusinessHelper.GetEndDate(this.SelectedDateFilter, this.endDateTime);
                            break;

                        case ConnectionLogGridDateKind.Both:
                            // Both works from local dates: the computed local bounds are converted
                            // to UTC and stored in the UTC fields.
                            criteria.StartDateUTC = DateUtils.ConvertLocalTimeToUtc(BusinessHelper.GetStartDate(this.SelectedDateFilter, this.startDateTime));
                            criteria.EndDateUTC = DateUtils.ConvertLocalTimeToUtc(BusinessHelper.GetEndDate(this.SelectedDateFilter, this.endDateTime));
                            break;

                        case ConnectionLogGridDateKind.Utc:
                            // For Utc the computed dates are stored as UTC bounds without any
                            // conversion.
                            criteria.StartDateUTC = BusinessHelper.GetStartDate(this.SelectedDateFilter, this.startDateTime);
                            criteria.EndDateUTC = BusinessHelper.GetEndDate(this.SelectedDateFilter, this.endDateTime);
                            break;

                        case ConnectionLogGridDateKind.None:
                            break;
                    }

                    entities = ConnectionService.DataSource.Log.GetLog(criteria);
                }

                if (entities != null)
                {
                    entities.ForEach(entity =>
                    {
                        // The order of these values has to match the tree view's columns and
                        // LOGS_TV_ENTITY: the entity object goes at index 12, between
                        // ConnectionTypeName and TicketNumber.
                        this.storeLogs.AppendValues(new object[]
                        {
                            entity.Message,
                            entity.Prompt,
                            entity.StartDateTime.ToText(),
                            entity.EndDateTime.ToText(),
                            entity.RecordingID?.ToString() ?? string.Empty,
                            entity.ActiveTime,
                            entity.DurationText,
                            entity.ClosePrompt,
                            entity.LoggedUserName,
                            entity.Username,
                            entity.MachineName,
                            entity.ConnectionTypeName,
                            entity,
                            entity.TicketNumber,
                            entity.ConnectionUsername,
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure are removed, so the list never shows a partial
                // result, and the error is logged without being shown to the user.
                this.storeLogs.Clear();
                LogManager.LogSilentError(ex);
            }
            finally
            {
                // The timer is turned back on whether the load worked, failed or returned early.
                this.timerRefresh.Interval = OptionManager.Options.OpenedConnectionAutoRefreshInterval;
                this.timerRefresh.Enabled = true;
            }
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            this.RefreshData();
        }

        private void OnEditLogEntry(object sender, RowActivatedArgs args)
        {
            LogActions.ViewLogEntry(this.SelectedLogEntity);
        }

        private void OnButtonReleased(object sender, ButtonReleaseEventArgs arg)
        {
            // Only button 3, the right mouse button, opens the context menu.
            if (arg.Event.Button != 3)
            {
                return;
            }

            ITreeModel model;
            TreeIter iter;
            if (this.tvLogs.Selection.GetSelected(out model, out iter))
            {
                if (model.GetValue(iter, LOGS_TV_ENTITY) is ConnectionLogEntity entity)
                {
                    // Gives the menu RefreshData, so actions taken from the menu can reload the
                    // list.
                    var menu = new LogEntityMenu(entity, this.tvLogs)
                    {
                        Refresh = this.RefreshData
                    };
                    menu.Popup();
                }
            }
        }

        /// <summary>
        /// Does not reload the data itself; it only updates the date range and the button labels.
        /// </summary>
        private void OnDateChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbTimeFrame.GetActiveIter(out iter))
            {
                return;
            }

            var dateFilter = (DateFilter)this.storeTimeFrame.GetValue(iter, COMBO_BOX_ENUM);
            ((Widget)this.butDateMin).Sensitive = ((Widget)this.butDateMax).Sensitive = this.lblTo.Sensitive = dateFilter == DateFilter.DateRange;

            if (dateFilter == DateFilter.DateRange)
            {
                // With DateRange, the dates the user picked from the calendar stay as they are.
                return;
            }

            // When the filter gives no start date, the current time is used instead; the same
            // applies to the end date below. The date is converted to local time for display.
            this.startDateTime = BusinessHelper.GetStartDate(dateFilter)?.ToLocalTime() ?? DateTime.Now.ToLocalTime();
            this.butDateMin.Label = this.startDateTime.ToShortDateString();

            this.endDateTime = BusinessHelper.GetEndDate(dateFilter)?.ToLocalTime() ?? DateTime.Now.ToLocalTime();
            this.butDateMax.Label = this.endDateTime.ToShortDateString();
        }

        private void OnShowLiveSessionToggle(object sender, EventArgs args)
        {
            // Turning on live sessions disables every widget in the date size group, because open
            // sessions are fetched without date filters.
            this.sgDate.Widgets.ForEach(widget => widget.Sensitive = !this.chkShowLiveSession.Active);

            // When the time-frame combo is usable again, OnDateChanged reapplies its rule so that
            // the date buttons are only enabled for DateRange.
            if (((Widget)this.cbTimeFrame).Sensitive)
            {
                this.OnDateChanged(sender, EventArgs.Empty);
            }

            this.RefreshData();
        }
        
        private void OnStartDate(object sender, EventArgs args)
        {
            this.calDateSelection.Date = this.startDateTime;
            // RelativeTo records which button opened the shared popover, and OnDaySelected uses it
            // to decide which date to set.
            this.popOverDateSelection.RelativeTo = this.butDateMin;
            this.popOverDateSelection.Show();
        }

        private void OnEndDate(object sender, EventArgs args)
        {
            this.calDateSelection.Date = this.endDateTime;
            this.popOverDateSelection.RelativeTo = this.butDateMax;
            this.popOverDateSelection.Show();
        }


        private void OnDaySelected(object sender, EventArgs args)
        {
            // Any anchor other than the end button counts as the start date.
            if (this.popOverDateSelection.RelativeTo == this.butDateMax)
            {
                this.endDateTime = this.calDateSelection.Date;
                this.butDateMax.Label = this.endDateTime.ToShortDateString();
            }
            else
            {
                this.startDateTime = this.calDateSelection.Date;
                this.butDateMin.Label = this.startDateTime.ToShortDateString();
            }
            this.popOverDateSelection.Hide();
        }

        private void TimerRefresh_Tick(object sender, EventArgs args)
        {
            // Only live-session views refresh on a timer; the normal log view reloads only when
            // asked.
            if (this.chkShowLiveSession.Active)
            {
                ThreadManager.Invoke(this.RefreshData);
            }
        }
    }
}
